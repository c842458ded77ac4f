/*
 * Three actions pick a point and store it in StorePos, and two conditions compare a target's
 * distance with limits. BDRandomPosition samples random offsets in a box and keeps the first spot
 * free of solid colliders. Type2 picks one of four diagonal corners around a target, and Type3
 * rotates this unit's side of the target onto a ring. Each action works in OnStart and succeeds on
 * its first update.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks.Movement;
using UnityEngine.Tilemaps;

namespace SeldaVan
{
    [TaskCategory("SCB/Position"), TaskDescription("Get Player position ")]

    public class BDRandomPosition : Action
    {
        public bool CheckCollision = true;
        public SharedTransform Target;
        public SharedVector3 StorePos;        //存储获取到的位置
        public SharedFloat X;
        public SharedFloat Y;
        public override void OnStart()
        {
            GameObject go = null;

            if (Target.Value == null)
            {
                go = this.gameObject;
            }
            else
            {
                go = Target.Value.gameObject;
            }

            // Only colliders on these layers can block a candidate; with no Target the search
            // centres on this unit.
            int mask = LayerMask.GetMask("Default", "Obstacle", "ProgrammableObstacle", "Destructible");
            if (go != null)
            {
                Vector3 position = go.transform.position;
                Vector3 direction = Vector3.zero;

                int i = 0;
                int count = 20;
                // Up to 20 candidates are tried, each offset uniformly within ±X and ±Y of the
                // centre; a candidate is accepted when a 0.1-radius circle there touches nothing,
                // or touches only triggers or disabled colliders.
                for(i = 0; i < count; ++i)
                {
                    direction.x = Random.Range(-X.Value, X.Value);
                    direction.y = Random.Range(-Y.Value, Y.Value);
                    position = go.transform.position + direction;
                    
                    var hits = Physics2D.OverlapCircleAll(position, 0.1f, mask);
                    if (hits == null || hits.Length == 0)
                    {
                        break;
                    }

                    bool valid = true;
                    foreach(var coll in hits)
                    {
                        if (!coll.isTrigger && coll.enabled)
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (valid)
                    {
                        break;
                    }
                }
                
                // A loop that ends without an accepted candidate leaves i at 20, so the centre
                // itself is stored; an accepted candidate goes to MovementUtility.GetTargetPos as
                // a direction and distance from the centre.
                if (i >= count)
                {
                    //不能确定， 直接返回为当前位置
                    position = go.transform.position;
                }
                else
                {
                    position = MovementUtility.GetTargetPos(mask, go.transform.position, position - go.transform.position, (position - go.transform.position).magnitude, 0.05f);
                }

                if (StorePos != null) StorePos.Value = position;
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }


    [TaskCategory("SCB/Position"), TaskDescription("Get Player position ")]

    public class BDRandomPosition_Type2 : Action
    {
        public SharedTransform TargetUnit;
        public SharedVector3 StorePos;        //存储获取到的位置
        public SharedFloat RangeMin;
        public SharedFloat RangeMax;

        public override void OnStart()
        {
            var target = TargetUnit.Value != null ? TargetUnit.Value.gameObject : null;
            var me = this.gameObject;
            if (target != null)
            {
                // The corners of a square with half-size range around the target are compared, and
                // the kept corner is the one whose direction from this unit has the smallest dot
                // product with the direction to the target. With this unit at the origin, the
                // target at (10,0) and range 2, (8,2) and (8,-2) score about 0.970, the far
                // corners score 0.986, and the strict comparison keeps (8,2).
                float range = Random.Range(RangeMin.Value, RangeMax.Value);
                Vector3 p1 = target.transform.position + new Vector3(-range, range, 0);
                Vector3 p2 = target.transform.position + new Vector3(range, range, 0);
                Vector3 p3 = target.transform.position + new Vector3(-range, -range, 0);
                Vector3 p4 = target.transform.position + new Vector3(range, -range, 0);
                Vector3[] ps = new Vector3[] { p1, p2, p3, p4 };
                Vector3 targetDir = target.transform.position - me.transform.position;
                targetDir = targetDir.normalized;
                // Starting at 2, above any dot product of unit vectors, makes the first corner
                // always accepted.
                float dot = 2;

                if (StorePos != null) StorePos.Value = p1;
                for (int i = 0; i < ps.Length; i++)
                {
                    Vector3 dir = (ps[i] - me.transform.position);
                    float d = Vector3.Dot(dir.normalized, targetDir);                    
                    if (d < dot)
                    { 
                        StorePos.Value = ps[i];
                        dot = d;
                    }
                    
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }

    [TaskCategory("SCB/Position"), TaskDescription("Get Player position ")]

    public class BDRandomPosition_Type3 : Action
    {
        public SharedTransform TargetUnit;
        public SharedVector3 StorePos;        //存储获取到的位置
        public SharedFloat RangeMin;
        public SharedFloat RangeMax;
        public SharedBool End;

        /// <summary>
        /// This field is static, so every Type3 instance shares the rotation side; it is re-rolled
        /// only when End is true, after the current position has been computed.
        /// </summary>
        static float _Direction = 1;
        public override void OnStart()
        {
            var target = TargetUnit.Value != null ? TargetUnit.Value.gameObject : null;
            //模拟瞬移
            var me = this.gameObject;
            if (target == null)
            {
                return;
            }
            float range = Random.Range(RangeMin.Value, RangeMax.Value);
            // The unit's offset from the target is normalised, rotated about z by 45 to 90 degrees
            // in the current direction and scaled by range; with the target at the origin, the
            // unit at (3,0), 60 degrees and range 2, the result is about (1, 1.73). A unit sitting
            // on the target normalises to zero and stores the target's position.
            Vector3 offset = me.transform.position - target.transform.position;
            StorePos.Value = target.transform.position + Quaternion.Euler(new Vector3(0, 0, _Direction * Random.Range(45f, 90f))) * offset.normalized * range;

            if(End.Value)
            {
                // Integer Random.Range returns 0 to 99, so values 51 to 99 select 1 and the rest
                // select -1.
                _Direction = Random.Range(0, 100) > 50 ? 1 : -1;
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }

    [TaskCategory("SCB/Position"), TaskDescription("Within Range")]
    public class BDWithinRange : Conditional
    {
        public SharedTransform Target;
        public SharedFloat Distance;
        public override void OnStart()
        {
        }

        public override TaskStatus OnUpdate()
        {
            if(Target.Value == null)
            {
                return TaskStatus.Failure;
            }

            float dis = Vector3.Distance(Target.Value.position, this.gameObject.transform.position);
            // The check uses full 3D distance and is inclusive, so a target exactly Distance away
            // succeeds.
            if (dis <= Distance.Value)
            {             
                return TaskStatus.Success;
            }
            else
            {
                return TaskStatus.Failure;
            }
        }
    }


    [TaskCategory("SCB/Position"), TaskDescription("Within Range")]
    public class BDWithinRangeXY : Conditional
    {
        public SharedTransform Target;
        public SharedFloat DistanceX;
        public SharedFloat DistanceY;
        /// <summary>
        /// Passes only when each axis gap is within its own limit, a box test that ignores z; gaps
        /// of 3 and 1 against limits of 4 and 1 succeed.
        /// </summary>
        public override TaskStatus OnUpdate()
        {
            if (Target.Value == null)
            {
                return TaskStatus.Failure;
            }

            //千万不要用 Vector3.Distance,距离分别在x或y方向上， 甚至与.z有关
            if (Mathf.Abs(Target.Value.position.x - this.gameObject.transform.position.x) <= DistanceX.Value
                && Mathf.Abs(Target.Value.position.y - this.gameObject.transform.position.y) <= DistanceY.Value)
                return TaskStatus.Success;
            else
                return TaskStatus.Failure;
        }
    }
}
