/*
 * Requests a path to TargetPosition on start and keeps running until the agent raises
 * newPathFound. The handler is removed again in OnEnd, so it does not stay attached to the agent
 * after the task finishes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;

namespace SeldaVan
{
    ///<summary>
    ///获取一条新的当前路径
    ///</summary>
    [TaskCategory("A* Pathfinding")]
    public class AstarNewPath : global::BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedVector3 TargetPosition;
        AstarPathAgent agent;
        bool hasPath;

        public override void OnStart()
        {
            hasPath = false;
            agent = gameObject.GetComponent<AstarPathAgent>();
            // The subscription must happen before SetDestination, in case the path is reported
            // during that call.
            agent.newPathFound += OnPathFound;
            agent.SetDestination(TargetPosition.Value);
        }


        public override TaskStatus OnUpdate()
        {
            return hasPath ? TaskStatus.Success : TaskStatus.Running;
        }

        public override void OnEnd()
        {
            // Unsubscribing keeps a finished task from still being flagged by later path results.
            agent.newPathFound -= OnPathFound;
        }

        void OnPathFound()
        {
            hasPath = true;
        }
    }
}
