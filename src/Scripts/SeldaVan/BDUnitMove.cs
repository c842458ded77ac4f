/*
 * Two movement actions that move a UnitController each frame by speed times direction times frame
 * time. BDUnitMove takes its direction from input or the unit's stored direction, can ramp speed
 * up with Acceleration, scales it by move-speed properties and buffs, and succeeds after Duration.
 * Other code can call SlowDownAndMoveAgain or Sprint mid-run, and a slowdown ends in the
 * OnSlowDownFinished event rather than in success. BDUnitMoveSlowDownToZero slows linearly from
 * Speed to zero over Duration, and starts at zero while the static OnPlatform flag is set.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;

namespace SeldaVan
{
    [TaskCategory("SCB/Movement")]
    [TaskDescription("unit move")]
    public class BDUnitMove : Action
    {
        public SharedFloat Speed = null;
        public SharedFloat Duration = null;
        public SharedBool UpdateDirectionOnStart = false;
        public SharedFloat Acceleration = null;
        public bool SpeedAffectedByBuff = true;

        private Vector3 _direction = Vector3.zero;

        private UnitController _uc;
        private float _timer;
        private float _speed;
        private float _accel;

        public event System.Action OnSlowDownFinished;

        /// <summary>
        /// True once more than 80% of Duration has passed with no slowdown running: for a Duration
        /// of 1, after 0.8 seconds.
        /// </summary>
        public bool ReadyToMoveAgain { get { return _timer > 0.8f * Duration.Value && Mathf.Approximately(_accel, 0f); } }
        public override void OnStart()
        {
            _uc = GetComponent<UnitController>();
            if (UpdateDirectionOnStart.Value)
            {
                var dir = new Vector2(InputMgr.shared.Horizontal, InputMgr.shared.Vertical);
                if (dir.magnitude > 0f)
                {
                    // The raw input vector is stored without normalising, so its length scales the
                    // move.
                    _direction = dir;
                }
                else
                {
                    _direction = _uc.UnitMovementDirection;
                }
            }
            else
            {
                _direction = _uc.UnitMovementDirection;
            }
            // With a positive Acceleration, movement starts from zero and ramps up to Speed in
            // OnUpdate.
            _speed = Acceleration.Value > 0f ? 0f : Speed.Value;
            _timer = 0f;
            _accel = 0f;
        }

        public override TaskStatus OnUpdate()
        {
            var dt = Time.deltaTime;
            _timer += dt;
            // A slowdown from SlowDownAndMoveAgain takes priority over the normal ramp-up.
            if (!Mathf.Approximately(_accel, 0f))
            {
                _speed += dt * _accel;
            }
            else if (_speed < Speed.Value && Acceleration.Value > 0f)
            {
                _speed += dt * Acceleration.Value;
            }
            // Keeps speed between zero and Speed, so a slowdown cannot reverse the unit and Sprint
            // cannot exceed Speed.
            _speed = Mathf.Clamp(_speed, 0f, Speed.Value);
            var curSpeed = _speed;
            if (_uc != null && SpeedAffectedByBuff)
            {
                // Example: IncreaseMoveSpeed 0.2, FireSlowMovement -0.1 and SlowDownRatio 0.3 give
                // a ratio of 0.8; the floor of zero keeps heavy slows from reversing movement.
                var ratio = Mathf.Max(1f + _uc.GetUnitProperty("IncreaseMoveSpeed") + _uc.GetUnitProperty("FireSlowMovement") - _uc.TheBuffMgr.SlowDownRatio(), 0f);
                curSpeed *= ratio;
            }
            _uc.UnitMove(curSpeed * _direction * dt, true);

            var status = TaskStatus.Running;
            // A negative Duration makes the move run until the task is interrupted.
            if (Duration.Value >= 0 && _timer >= Duration.Value)
            {
                if (!Mathf.Approximately(_accel,0))
                {
                    // When a slowdown was running, the timer and slowdown are cleared, speed
                    // returns to full, listeners are told, and the task keeps running for another
                    // Duration.
                    OnReset();
                    _speed = Speed.Value;
                    OnSlowDownFinished?.Invoke();
                }
                else
                {
                    status = TaskStatus.Success;
                }
            }
            if (status == TaskStatus.Success)
            {
                OnReset();
            }
            return status;
        }

        public override void OnReset()
        {
            _timer = 0f;
            _accel = 0f;
        }

        /// <summary>
        /// The deceleration takes speed from Speed down to a quarter of it over one Duration: Speed
        /// 4 and Duration 2 give -1.5 per second, reaching 1 after 2 seconds, when OnUpdate
        /// restores full speed. The return value is always zero.
        /// </summary>
        public float SlowDownAndMoveAgain()
        {
            _timer = 0f;
            _speed = Speed.Value;
            _accel = -_speed * 0.75f / Duration.Value;
            return _timer;
        }

        /// <summary>
        /// The new speed is still clamped to Speed.Value on the next update.
        /// </summary>
        public void Sprint(Vector3 dir, float speed)
        {
            _speed = speed;
            _direction = dir;
        }
    }

    [TaskCategory("SCB/Movement")]
    [TaskDescription("unit move")]
    public class BDUnitMoveSlowDownToZero : Action
    {
        public SharedFloat Speed = null;
        public SharedFloat Duration = null;
        private Vector3 _direction = Vector3.zero;
        /// <summary>
        /// Static, so one flag is shared by every instance of this task.
        /// </summary>
        public static bool OnPlatform { get; set; }

        private float _timer;
        private float _speed;
        private float _acce;
        private UnitController _uc;

        public override void OnStart()
        {
            _uc = GetComponent<UnitController>();
            _direction = _uc.UnitMovementDirection;
            // On a platform the starting speed is zero, so the first update succeeds without
            // moving.
            _speed = Speed.Value * (OnPlatform ? 0 : 1);
            _timer = 0f;
            // Deceleration chosen so speed reaches zero at Duration: Speed 6 and Duration 0.5 give
            // 12 per second.
            _acce = _speed / Duration.Value;
        }

        public override TaskStatus OnUpdate()
        {
            // Succeeds as soon as speed is about zero, even before Duration has passed.
            if (Mathf.Approximately(_speed,0f))
            {
                return TaskStatus.Success;
            }
            var dt = Time.deltaTime;
            _timer += dt;
            _speed = Mathf.Max(0, _speed - _acce * dt);
            _uc.UnitMove(_speed * _direction * dt,true);
            if (Duration.Value >= 0)
            {
                if (_timer >= Duration.Value)
                {
                    return TaskStatus.Success;
                }
                else
                {
                    return TaskStatus.Running;
                }
            }
            else
            {
                return TaskStatus.Running;
            }
        }

        public override void OnReset()
        {
            _timer = 0f;
        }

        /// <summary>
        /// Only speed and direction change; the deceleration rate set in OnStart stays, so the new
        /// speed decays at the same rate.
        /// </summary>
        public void Sprint(Vector3 dir, float speed)
        {
            _speed = speed;
            _direction = dir;
        }
    }
}
