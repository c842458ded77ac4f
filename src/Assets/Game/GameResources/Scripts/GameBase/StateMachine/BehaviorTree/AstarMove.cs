/*
 * Moves the unit along its A* agent's path each tick by writing the agent's computed next position
 * straight into the transform. OnStart sets the agent's speeds and destination and starts the move
 * animation. OnUpdate scales speed by unit properties and buffs, faces the unit along horizontal
 * movement, matches animation speed to actual travel, and detours sideways when stuck. The task
 * succeeds when the target is reached, Duration elapses or the action category is frozen. It fails
 * when no agent or graph exists or no path appears within about one second.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    ///<summary>
    ///朝当前路径的方向走，路径有问题返回fail；
    ///当正常走直接走当前路径，判断是否到达终点
    ///当绕行时，转而方向判断，避障时方向切换
    ///当前节点走完，返回true 
    ///</summary>
    [TaskCategory("A* Pathfinding")]
    public class AstarMove : global::BehaviorDesigner.Runtime.Tasks.Action
    {
        public BehaviorDesigner.Runtime.SharedVector3 TargetPosition;
        public BehaviorDesigner.Runtime.SharedString Animation;
        public BehaviorDesigner.Runtime.SharedFloat Duration;
        public BehaviorDesigner.Runtime.SharedFloat Speed;
        public BehaviorDesigner.Runtime.SharedFloat MaxSpeed;

        /// <summary>
        /// Time accumulated toward Duration. It is only counted when Duration is above zero.
        /// </summary>
        float duration = 0.0f;
        AstarPathAgent agent;
        UnitController unitCtrl;

        /// <summary>
        /// Seconds of near-zero movement in a row. Once past 0.5 it triggers AvoidOthers.
        /// </summary>
        float stuckTime = 0;
        /// <summary>
        /// Seconds spent waiting for a path. It is reset only in OnStart.
        /// </summary>
        float noPathTime = 0;
        bool hasPath;          

        public override void OnStart()
        {
            duration = 0;
            agent = gameObject.GetComponent<AstarPathAgent>();
            if (agent != null && AstarPath.active != null && AstarPath.active.graphs.Length > 0)
            {
                agent.speed = Speed.Value;
                agent.maxSpeed = MaxSpeed.Value;
                agent.SetDestination(TargetPosition.Value);
            }

            unitCtrl = GetComponent<UnitController>();
            if (unitCtrl)
            {
                // Starts the move animation looping, using the unit's current orientation.
                unitCtrl.ActionMgr.ActiveActionCategory.DoAction(this.Animation.Value, unitCtrl.Orientation, true);
            }
            stuckTime = 0;
            noPathTime = 0;
        }

        public override TaskStatus OnUpdate()
        {
            if (agent == null || AstarPath.active == null || AstarPath.active.graphs.Length == 0)
            {            
                return TaskStatus.Failure;
            }
            if (this.agent.path == null)
            {
                // Tolerates about one second of accumulated frame time without a path before
                // giving up.
                if(noPathTime<1)
                {
                    noPathTime += Time.deltaTime;
                    return TaskStatus.Running;
                }
                return TaskStatus.Failure;
            }
            else
            {
                // A zero TimeScale on the active action category means the unit is frozen. The
                // move then ends as Success without taking a step.
                if(unitCtrl != null && unitCtrl.ActionMgr != null && unitCtrl.ActionMgr.ActiveActionCategory != null 
                    && Mathf.Approximately(unitCtrl.ActionMgr.ActiveActionCategory.TimeScale, 0f))
                {
                    return TaskStatus.Success;
                }
                if(unitCtrl != null)
                {                    
                    // Example: Speed 2, FireSlowMovement 0, IncreaseMoveSpeed 0.2 and
                    // SlowDownRatio 0.5 give 2 × max(0.7, 0) = 1.4. The Max keeps speed from going
                    // negative.
                    agent.speed = Speed.Value * Mathf.Max(1f + unitCtrl.GetUnitProperty("FireSlowMovement", 0) + unitCtrl.GetUnitProperty("IncreaseMoveSpeed")
                    - unitCtrl.TheBuffMgr.SlowDownRatio(), 0);
                }

                Vector3 faceDirection;
                Vector3 nextPosition = agent.CalculateNextPosition(out faceDirection);
        
                // Only x and y count toward the step; z is dropped by the cast.
                Vector2 offset2D = (Vector2)(nextPosition - transform.position);                

                float distanceOffsetSqr = offset2D.sqrMagnitude;
                // A squared step under 0.00001 means less than about 0.003 units moved this frame.
                if (distanceOffsetSqr < 0.00001f)
                {
                    stuckTime += Time.deltaTime;
                }
                else
                {
                    stuckTime = 0;
                }

                if (unitCtrl)
                {
                    if (Mathf.Abs(offset2D.x) > 0f && distanceOffsetSqr > 0)
                    {
                        //上下行走动作保持不变
                        Vector2 offsetXDimension = offset2D;
                        // Zeroing y makes facing depend only on the horizontal sign. For example,
                        // an offset of (0.1, 0.5) is judged as (0.1, 0).
                        offsetXDimension.y = 0;
                        var orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(offsetXDimension);

                        if (orientation != UnitOrientation.None)
                        {
                            unitCtrl.Orientation = orientation;
                        }                            
                    }

                    if (!string.IsNullOrEmpty(Animation.Value))
                    {
                        // Passes the actual speed in units per second (step length over frame
                        // time), so the animation's playback rate follows real travel.
                        unitCtrl.ActionMgr.ActiveActionCategory.UpdateActionSpeed(Animation.Value, offset2D.magnitude / Time.deltaTime);
                    }
                }

                // The transform is set directly from the agent's result; no physics step is
                // involved.
                this.transform.position = nextPosition;

                var durationEnd = false;
                // A Duration of zero or less means no time limit.
                if (Duration.Value > 0)
                {
                    this.duration += Time.deltaTime;
                    durationEnd = this.duration >= Duration.Value;
                }
                // Resetting stuckTime means another 0.5 s of being stuck is needed before the next
                // detour.
                if(stuckTime > 0.5f)
                {
                    stuckTime = 0;
                    this.AvoidOthers();
                }
                // On success the path is released so the next run of this task starts without the
                // old path.
                var status = agent.targetReached || durationEnd ? TaskStatus.Success : TaskStatus.Running;
                if(status == TaskStatus.Success)
                {
                    //到达终点后重置数据
                    agent.ReleasePath();
                }
                return status;
            }
        }

        private void AvoidOthers()
        {
            // Crossing the target direction with Vector3.back gives a perpendicular in the XY
            // plane. For example, a direction of (1, 0, 0) yields (0, 1, 0).
            Vector3 faceDirection = Vector3.Cross(TargetPosition.Value - transform.position, Vector3.back);
            if(Random.value > 0.5f)
            {
                faceDirection *= -1;
            }
            faceDirection.z =0;
            // Replaces the agent's destination with a point 2 to 3 units to one side. The move
            // then continues toward that detour point rather than the original target.
            this.agent.SetDestination(transform.position+  faceDirection.normalized * Random.Range(2f,3));
            Debug.DrawRay(transform.position, faceDirection, Color.yellow);
         
        }
    }
}
