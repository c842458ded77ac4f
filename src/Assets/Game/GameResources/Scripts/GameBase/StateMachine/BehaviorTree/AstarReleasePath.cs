/*
 * Clears the waypoint list of the agent's current path when the agent has one, so movement has no
 * waypoints left to follow. All work happens in OnStart.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    ///<summary>
    ///清除路径
    ///</summary>
    [TaskCategory("LORVIRA/Move")]
    public class AstarReleasePath : global::BehaviorDesigner.Runtime.Tasks.Action
    {       
        public override void OnStart()
        {
            AstarPathAgent agent = this.gameObject.GetComponent<AstarPathAgent>();
            if (agent && agent.hasPath)
            {
                agent.path.vectorPath.Clear();
            }            
        }
    }
}
