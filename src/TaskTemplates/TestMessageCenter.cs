/*
 * Test task that logs every Test_Behavior_Tree message it receives together with its two
 * arguments, and also logs when the task ends and when the behaviour completes.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace PassiveSkill
{
    [TaskCategory("Test Only")]
    public class TestMessageCenter : BehaviorDesigner.Runtime.Tasks.Action
    {
        /// <summary>
        /// Must be const because attribute arguments must be compile-time constants.
        /// </summary>
        const string MsgId = "Test_Behavior_Tree";

        public override void OnAwake()
        {
            // Registers in OnAwake rather than OnStart, so messages are received even before the
            // task first starts.
            Mivador.Share<Mivador.MessageCenter>.shared.Register(this);
        }

        public override void OnEnd()
        {
            Debug.Log("END");
        }

        public override void OnBehaviorComplete()
        {
            Debug.Log("Complete");
        }

        [Mivador.OnMessage(MsgId)]
        void OnMessage(object w, object l)
        {
            Debug.LogFormat("{0}: {1}", w, l);
        }
    }
}
