/*
 * Shared list of Transforms; a List<Transform> converts implicitly into a new instance holding the
 * given list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedTransformList : SharedVariable<List<Transform>>
    {
        public static implicit operator SharedTransformList(List<Transform> value)
        {
            return new SharedTransformList { mValue = value };
        }
    }
}
