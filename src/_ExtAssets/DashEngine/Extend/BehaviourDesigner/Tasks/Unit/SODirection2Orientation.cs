/*
 * Stores a default unit orientation and a list of angle ranges, each paired with an orientation,
 * as a ScriptableObject asset.
 */
using System.Collections.Generic;
using Mivador;
using UnityEngine;

namespace SeldaVan
{
    public class SODirection2Orientation : ScriptableObjectUtil<SODirection2Orientation>
    {
        [Header("the default orientation ")] public UnitOrientation DefaultOrientation;
        public List<SODirection2OrientationItem> ListOrientation = new List<SODirection2OrientationItem>();
    }

    [System.Serializable]
    public class SODirection2OrientationItem
    {
        [Header("orientation & angle range ")] public float AngleStartInclude;
        public float AngleEndExclude;
        public UnitOrientation Orientation;
    }
}
