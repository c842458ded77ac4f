/*
 * Condition that succeeds only while the agent holds a path with at least one entry and has not
 * yet reached its target. Otherwise it fails.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    ///<summary>
    ///判断当前所处寻路是否有路径
    ///</summary>
    [TaskCategory("A* Pathfinding")]
    public class AstarHasPath : Conditional
    {
        AstarPathAgent agent;
        public override void OnStart()
        {
            this.agent = gameObject.GetComponent<AstarPathAgent>();
        }

        public override TaskStatus OnUpdate()
        {
            if (this.agent.path != null && this.agent.path.path.Count > 0&&!this.agent.targetReached)
                return TaskStatus.Success;

            return TaskStatus.Failure;
        }
    }
}
