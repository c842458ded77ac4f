/*
 * Before the default action, an "attack3" request calls MoveOnAttack with fixed arguments, pushing
 * the unit during the third sword hit.
 */
using LORVIRAUtility;
using Spine;

namespace SeldaVan
{
    public class PlayerSwordActionGroup : PlayerDefaultActionGroup
    {
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop,
            Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            if(actionName.Equals("attack3"))
            {
                MoveOnAttack(0.5f,4f,0.05f);
            }
            return base.DoAction(actionName, orientation, loop, theEvent);
        }
    }
}
