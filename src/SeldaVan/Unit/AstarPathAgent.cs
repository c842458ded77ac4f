/*
 * Moves a unit along A* paths that the Seeker computes asynchronously, using one of two modes.
 * SetDestination requests a path, and OnPathComplete claims it and replaces the previous one.
 * ConfigureNewPath then prepares either the interpolator (Animation mode) or the waypoint index
 * (RVO mode). In Animation mode, spine animation events advance along the interpolated path and
 * write the transform directly. In RVO mode, a caller polls CalculateNextPosition, which lazily
 * registers a simulator agent, steers it toward a look-ahead point and returns the next position
 * without moving the transform. All path maths is in the XY plane, because FeetPosition zeroes z.
 */
using System;
using Pathfinding;
using Pathfinding.RVO;
using System.Linq;
using UnityEngine;
using NorviLor;
using Mivador;
using SCBUtility;

namespace SeldaVan
{
    [RequireComponent(typeof(Seeker))]
    public class AstarPathAgent : MonoBehaviour
    {
        /// <summary>
        /// Each movement entry point returns early unless the serialized mode matches: Update and
        /// CalculateNextPosition serve RVO, and NextPositionBySpineAnimation serves Animation.
        /// </summary>
        public enum Mode
        {
            Animation,
            RVO,
        }

        //This script requires the Seeker component to work.
        //The Seeker component is used to calculate paths.
        //You can add it by clicking Add Component in the Inspector and then select Pathfinding/Seeker.
        //It should be added automatically since this script has a RequireComponent attribute which
        //makes Unity add the Seeker automatically when this script is attached.

        public float moveNextDist = 1;
        /// <summary>
        /// Preferred speed given to the RVO agent, scaled down by slowdownDistance near the end of
        /// the path.
        /// </summary>
        public float speed = 3;
        public float maxSpeed = 3;
        /// <summary>
        /// Used as the RVO agent radius, as the remaining-distance threshold that counts as
        /// arrival, and for the gizmo.
        /// </summary>
        public float radius = 0.1f;
        /// <summary>
        /// Below this remaining path length, speed scales linearly; for example, 0.25 remaining
        /// with 0.5 here gives half of speed.
        /// </summary>
        public float slowdownDistance = 0.5f;


        [SerializeField]
        Mode mode;
        Seeker seeker;
        Transform tr;
        UnitController unitCtrl;
        /// <summary>
        /// Created lazily on the first CalculateNextPosition call that has a path; stays null while
        /// no RVOSimulator is active.
        /// </summary>
        IAgent simAgent;

        //The calculated path
        public Path path { get; private set; }
        //The interpolator can be used to get a smooth position along the path. Very useful for
        //curvy paths.
        protected PathInterpolator interpolator = new PathInterpolator();
        /// <summary>
        /// Set by ConfigureNewPath, and cleared when a new destination is requested or when RVO
        /// movement arrives.
        /// </summary>
        public bool hasPath { get; private set; }
        public bool targetReached { get; private set; }
        

        //Current index in the path which is the current target
        int wp;

        /// <summary>
        /// Only updated in Animation mode.
        /// </summary>
        public Vector3 NextPosition { get; private set; }

        /// <summary>
        /// Raised after the new path is stored, before single-point padding and mode configuration.
        /// </summary>
        public event Action newPathFound;

        private Vector3 lastDestination;

        public Vector3 FeetPosition
        {
            get
            {
                var pos = tr.position;
                pos.z = 0;
                return pos;
            }
        }

        /// <summary>
        /// Static, so one InvalidatePath call reaches every instance that has run Start and not
        /// been destroyed.
        /// </summary>
        private static event Action onPathInvalidated;

        void Start()
        {
            tr = GetComponent<Transform>();
            //Get a reference to the Seeker component we added earlier
            seeker = GetComponent<Seeker>();

            //Setup a callback for when the path has been calculated
            //Path calculation is done asynchronously
            //The function OnPathComplete will be called when the path has been calculated
            seeker.pathCallback += OnPathComplete;
            seeker.startEndModifier.addPoints = true;
            seeker.startEndModifier.exactStartPoint = StartEndModifier.Exactness.Original;

            unitCtrl = GetComponent<UnitController>();

            // Infinity guarantees that the first SetDestination never equals the last destination
            // and is never skipped.
            lastDestination = Vector3.one * float.PositiveInfinity;

            // Paired with the removal in OnDestroy, so the static event does not keep calling
            // destroyed agents.
            onPathInvalidated += CancelCurrentPath;
        }

        void Update()
        {
            // A zero time scale on the active action category pauses the unit, so the simulator
            // position is left untouched.
            if (unitCtrl != null && unitCtrl.ActionMgr != null && unitCtrl.ActionMgr.ActiveActionCategory != null && Mathf.Approximately( unitCtrl.ActionMgr.ActiveActionCategory.TimeScale, 0))
            {
                return;
            }

            if (mode != Mode.RVO)
            {
                return;
            }

            if (simAgent != null)
            {
                // Pushes the unit's actual XY position into the simulator so that other agents
                // avoid where it really stands.
                simAgent.Position = FeetPosition;
            }

        }

        private void OnDestroy()
        {
            if (seeker)
            {
                seeker.pathCallback -= OnPathComplete;
            }

            onPathInvalidated -= CancelCurrentPath;

            UnitController.OnUnitDead -= RemoveAgent;
        }

        
        private void OnDrawGizmos()
        {
            Gizmos.DrawWireSphere(transform.position, this.radius);
        }

        private void RemoveAgent(GameObject unit)
        {
            // Every agent hears every unit death; the equality check removes only this unit's own
            // simulator agent, and failures are ignored.
            if (RVOSimulator.active && unit == this.gameObject)
            {
                try
                {
                    RVOSimulator.active.GetSimulator().RemoveAgent(this.simAgent);
                }
                catch (Exception)
                {

                }
            }
        }

        private void AddAgent()
        {
            if (!RVOSimulator.active)
                return;
            // The agent is created at the feet position with elevation zero.
            simAgent = RVOSimulator.active.GetSimulator().AddAgent((Vector2)FeetPosition, 0f);
            simAgent.Radius = this.radius;

            UnitController.OnUnitDead += RemoveAgent;
        }

        void CancelCurrentPath()
        {
            // Empties the waypoint list in place. Because the node path is kept,
            // CalculateNextPosition passes its first check, then finds no waypoints and takes the
            // branch that holds position.
            if (path == null || path.vectorPath.Count == 0)
                return;

            wp = 0;
            path.vectorPath.Clear();
        }

        private void OnPathComplete(Path p)
        {
            // Claiming first keeps the path from being recycled. An errored path is released at
            // once and the previous path stays in use.
            p.Claim(this);
            if (p.error)
            {
                p.Release(this);
                return;
            }

            //Release the previous path
            try
            {
                // Releases the previous path; any exception from releasing it is ignored.
                if (path != null) path.Release(this);
            }
            catch (Exception)
            {
            }

            // Reset the waypoint counter so that we start to move towards the first point in the path
            wp = 0;
            path = p;
            if (newPathFound != null) newPathFound();

            // A one-point path gets the current feet position prepended, so a path [D] becomes
            // [feet, D] and the wp-1/wp pair always exists.
            if (path!=null && path.vectorPath != null && path.vectorPath.Count == 1) {
                // Duplicate first point to avoid index out of bounds errors
                path.vectorPath.Insert(0, FeetPosition);
            }

            ConfigureNewPath();
        }


        public void SetDestination(Vector3 destination)
        {
            // Repeated calls with the same destination, such as once per frame, do not restart the
            // search.
            if (lastDestination == destination)
                return;
            hasPath = false;
            targetReached = false;

            lastDestination = destination;

            // Alter the current path
            // Cut off the previous part of the path

            Vector3 start = FeetPosition;
            // Probes the end of the current segment to use as the new start, then restores the
            // distance so the unit's progress along the old path is unchanged.
            if (interpolator.valid)
            {
                var dist = interpolator.distance;
                interpolator.MoveToSegment(interpolator.segmentIndex, 1);
                start = interpolator.position;
                interpolator.distance = dist;
            }

            //Call a new path to the updated target position
            seeker.StartPath(start, destination);
        }

        public void ReleasePath()
        {
            if (path != null) path.Release(this, true);
            interpolator.ClearPath();
            // Later requests to the unit's current position are ignored as duplicates.
            lastDestination = this.tr.position;
        }

        public virtual Vector3 CalculateNextPosition( out Vector3 direction)
        {
            Vector2 _nextPosition = FeetPosition;
            direction = Vector3.zero;

            #region original code
            // Tests the node path, not vectorPath; an emptied vectorPath is handled further down.
            if (path == null || path.path == null || path.path.Count == 0)
            {
                direction = Vector3.zero;
                return _nextPosition;
            }

            if (simAgent == null)
            {
                AddAgent();
            }

            var vp = path.vectorPath;
            if (simAgent != null && vp != null && vp.Count != 0)
            {
                // Skips waypoints within moveNextDist of the unit, and `wp == 0` forces at least
                // index 1. For example, with [A,B,C], moveNextDist 1 and the unit 0.5 from B, wp
                // goes 0→1→2 and stops at Count-1.
                while ((wp < vp.Count - 1 && (_nextPosition - (Vector2)vp[wp]).sqrMagnitude < moveNextDist * moveNextDist) || wp == 0)
                {
                    wp++;
                }

                wp = Mathf.Clamp(wp, 1, vp.Count - 1);

                Vector2 p1 = _nextPosition, p2 = _nextPosition;

                try
                {
                    p1 = vp[wp - 1];
                    p2 = vp[wp];
                }
                catch (Exception ex)
                {
                    Debug.LogError(string.Format("AstarPathAgent: wp={0} length={1}\n{2}", wp, vp.Count, ex.Message), this);
                }

                // Finds where a circle of radius moveNextDist around the unit crosses segment
                // p1–p2; the factor is clamped to the segment, giving a look-ahead point.
                var factor = VectorMath.LineCircleIntersectionFactor(transform.position, p1, p2, moveNextDist);
                factor = Mathf.Clamp01(factor);
                Vector2 pnextwp = Vector2.Lerp(p1, p2, factor);


                // Approximates the remaining path length: unit to look-ahead point, then
                // look-ahead point to p2, then each later segment.
                var distance = (pnextwp - _nextPosition).magnitude + (pnextwp - p2).magnitude;
                for (int i = wp; i < vp.Count - 1; i++)
                {
                    distance += (vp[i + 1] - vp[i]).magnitude;
                }
                // Projects the target along the look-ahead direction by the full remaining length,
                // so the simulator steers toward the look-ahead point while seeing the true
                // distance left.
                var pNextTarget = (pnextwp - _nextPosition).normalized * distance + _nextPosition;
                var _speed = Mathf.Clamp01(distance/this.slowdownDistance)*this.speed;
                direction = pnextwp - (Vector2)transform.position;
                Debug.DrawLine(transform.position, pnextwp, Color.red);

                simAgent.SetTarget(pNextTarget, _speed, maxSpeed);

                // Arrival happens at the last waypoint index or when the remaining length drops
                // below radius. The path is released and nulled, so later calls return the feet
                // position early.
                if ((wp == vp.Count - 1 || distance < radius) && !targetReached)
                {
                    targetReached = true;
                    wp = 0;
                    try
                    {
                        this.path.Release(this);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("failed to release path: " + e.Message, this);
                    }

                    this.path = null;
                    hasPath = false;
                }
            }
            else
            {
                // With no agent or no waypoints, movement counts as finished and the agent is told
                // to hold its current position.
                wp = 0;
                targetReached = true;
                direction = Vector3.zero;

                if (simAgent != null)
                {
                    simAgent.SetTarget(_nextPosition, speed, maxSpeed);
                }
            }
            #endregion

            if(simAgent != null)
                _nextPosition += Vector2.ClampMagnitude(simAgent.CalculatedTargetPoint - _nextPosition, simAgent.CalculatedSpeed * Time.deltaTime);
            return _nextPosition;
        }
        
        /// <summary>Called by spine animation events</summary>
        public void NextPositionBySpineAnimation(float deltaDistance)
        {
            // Same pause rule as in Update: a zero action time scale ignores animation-driven
            // movement.
            if ( unitCtrl != null && unitCtrl.ActionMgr != null && unitCtrl.ActionMgr.ActiveActionCategory != null && Mathf.Approximately(unitCtrl.ActionMgr.ActiveActionCategory.TimeScale, 0))
            {
                return;
            }

            if (mode != Mode.Animation)
            {
                return;
            }

            // Without a usable interpolated path, NextPosition is set to the feet and the
            // transform is not moved.
            if (!interpolator.valid || path.path.Count == 0)
            {
                NextPosition = FeetPosition;
                return;
            }

            // The animation event's distance advances that far along the path's arc length.
            interpolator.distance += deltaDistance;
            if (interpolator.remainingDistance < 0.0001f && !targetReached)
            {
                targetReached = true;
            }
            NextPosition = interpolator.position;
            if (unitCtrl)
            {
                Vector2 dir = NextPosition - FeetPosition;
                // Orientation changes only when the unit actually moves, so it keeps its facing
                // when stationary.
                if (dir != Vector2.zero)
                {
                    unitCtrl.Orientation = UnitUtility.Direction2UnitOrientation(dir, null, 0f);
                }
            }
            // Apply position
            tr.position = NextPosition;
        }
        
        protected virtual void ConfigureNewPath()
        {
            // In Animation mode, the interpolator snaps to the point nearest the feet, so a
            // replacement path continues from where the unit stands.
            var switchMode = this.mode;
            switch (switchMode)
            {
                case Mode.Animation:
                    this.interpolator.SetPath(path.vectorPath);
                    this.interpolator.MoveToClosestPoint(this.FeetPosition);
                    break;
                case Mode.RVO:
                    var vp = path.vectorPath;
                    // Assumes the path is an ABPath. The original start gets the current y, so the
                    // sampled line from it to the unit is horizontal.
                    Vector2 startPoint = (path as Pathfinding.ABPath).originalStartPoint;
                    var t = new Vector2(transform.position.x, transform.position.y);
                    startPoint.y = t.y;
                    var dir = t - startPoint;
                    var pos = dir.magnitude;
                    // The guard matters because with zero the step below never grows dt and the
                    // loop would not end.
                    if (this.moveNextDist > 0f)
                    {
                        float dt = 0;
                        // Samples points from the start toward the unit in steps of 0.6 ×
                        // moveNextDist. The decrement before the do-while re-tests the current
                        // waypoint, and wp advances while the sample lies within moveNextDist of
                        // it, stopping at the last index.
                        while (dt <= pos)
                        {
                            wp--;
                            var p = startPoint + (t - startPoint) * dt;
                            do
                            {
                                wp++;
                                dir = p - (Vector2)vp[wp];
                            } while (dir.sqrMagnitude < this.moveNextDist * this.moveNextDist && wp != vp.Count - 1);
                            dt += this.moveNextDist * 0.6f;
                        }
                    }
                    break;
            }
            hasPath = true;
            targetReached = false;
        }

        /// <summary>
        /// Clears the waypoint lists of all subscribed agents, which then hold position on their
        /// next CalculateNextPosition call.
        /// </summary>
        public static void InvalidatePath()
        {
            onPathInvalidated?.Invoke();
        }
    }
}
