/*
 * Behavior Designer action that, on start, turns both input under the "Dialog" key and the player
 * on or off, following enable.
 */
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCB;

namespace SCBInput {
    public class BDEnableInput : Action
    {
        public BehaviorDesigner.Runtime.SharedBool enable;

        public override void OnStart()
        {
            SCBUtility.UnitUtility.EnableInput(enable.Value, "Dialog");
            SCBUtility.UnitUtility.EnablePlayer(enable.Value);
        }
    }
}
