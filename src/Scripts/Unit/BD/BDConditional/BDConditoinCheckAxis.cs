/*
 * Input condition that succeeds when either InputMgr axis is non-zero, unless the unit has a
 * Rigidbody2D that is not simulated.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCBInput;
using Mivador;


namespace SeldaVan
{
    [TaskCategory("SCB/Input")]
    [TaskDescription("Returns success when the any axis is pressed.")]
    public class BDConditoinCheckAxis : Conditional 
    {
        public override TaskStatus OnUpdate()
        {
            var rb2d = GetComponent<Rigidbody2D>();
            // A unit whose physics simulation is switched off reports no movement input, whatever
            // the axes say.
            if( rb2d && rb2d.simulated == false )
                return TaskStatus.Failure;

            if (InputMgr.shared.Horizontal == 0 && InputMgr.shared.Vertical == 0) {
                return TaskStatus.Failure;
            }
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
        }
    }
}
