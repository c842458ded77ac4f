/*
 * Action that turns a target's SCBTreeLeavesSim component on or off, and does nothing when the
 * target lacks one.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace LordeTo
{
    public class BDEnableTreeLeafSim : Action
    {
        public SharedGameObject target;
        public SharedBool enable;

        public override void OnStart()
        {
            var leaf = GetDefaultGameObject(target.Value).GetComponent<SCBTreeLeavesSim>();
            if (leaf)
            {
                leaf.enabled = enable.Value;
            }
        }
    }
}
