/*
 * Boss action group that updates its spine animation immediately after each action and clears the
 * main and associated spine states before each new animation. A north/south reversal during "walk"
 * pauses movement, plays "turn" in the old facing, and resumes walking in the unit's current
 * orientation once the turn completes.
 */
using UnityEngine;

namespace SeldaVan
{
    public class TestBossDefaultActionGroup : UnitActionGroupBase
    {
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop,
            Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            var re = base.DoAction(actionName, orientation, loop, theEvent);
            SpineAnim.Update(0f);
            return re;
        }

        public override void BeforeSpineAnim(string actionName, string spineAnimationName, UnitOrientation orientation)
        {
            SpineAnim.ClearState();
            foreach (var s in ListSpineAnimAssociated) {
                s.ClearState();
            }
        }

        public override bool ChangeOrientation(UnitOrientation orientation)
        {
            // Tests the combined previous and new orientation flags against NORTH | SOUTH; when
            // that holds it returns true without the base orientation change, turning only while
            // walking.
            if ((_lastOrientation | orientation).BothHaveIt(UnitOrientation.NORTH | UnitOrientation.SOUTH))
            {

                if(_lastActionName == "walk")
                {
                    Owner.GetComponentInChildren<UnitMoveController>().Pause = true;
                    DoAction("turn", _lastOrientation, false);
                    OnCompleteEvent += OnTurnComplete;
                }
                return true;
            }
            return base.ChangeOrientation(orientation);
        }

        /// <summary>
        /// Unsubscribes itself after resuming the walk, so it runs once per turn.
        /// </summary>
        private void OnTurnComplete(string name)
        {
            Owner.GetComponentInChildren<UnitMoveController>().Pause = false;
            DoAction("walk", Owner.GetComponentInChildren<UnitController>().Orientation, true);
            OnCompleteEvent -= OnTurnComplete;
        }
    }
}
