/*
 * Default action group that adds no behaviour of its own: DoAction passes the name, orientation,
 * loop flag and optional track-entry callback straight to UnitActionGroupBase.
 */
using UnityEngine;
using Spine.Unity;
using Mivador;
using Spine;

namespace SeldaVan
{
    public class UnitDefaultActionGroup : UnitActionGroupBase
    {
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            return base.DoAction(actionName, orientation, loop, theEvent);
        }
    }
}
