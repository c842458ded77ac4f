/*
 * Two actions that turn player input into a camera-relative movement direction and an orientation
 * on the UnitController. Input axes inside a dead zone count as zero, and the rest are combined
 * with the main camera's up and right directions. BDUpdatePlayerOrientation keeps the last
 * direction when there is no input. BDUpdatePlayerOrientationNormalize uses a wider dead zone and,
 * with no input, snaps the direction to an axis matching the current orientation. Both fail while
 * the Rigidbody2D is not simulated and otherwise succeed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;
using SCBUtility;

namespace SeldaVan
{
    [TaskCategory("SCB/PlayerOrientation")]
    [TaskDescription("update player's orientation according to input")]
    public class BDUpdatePlayerOrientation : Action
    {
        UnitController _uc;
        Rigidbody2D _body;

        public override void OnStart()
        {
            _uc = GetComponent<UnitController>();
            _body = GetComponent<Rigidbody2D>();
        }

        public override TaskStatus OnUpdate()
        {
            // Camera.main is required because GetMovement reads its transform.
            if (_uc != null && Camera.main)
            {
                // While the body is not simulated, the task fails without changing direction or
                // orientation.
                if (_body && !_body.simulated) return TaskStatus.Failure;
                Vector3 movement = Vector3.zero;
                if (GetMovement(out movement))
                {
                    _uc.UnitMovementDirection = movement.normalized;
                    // Orientation comes from the unnormalised vector through the active category's
                    // D2O mapping.
                    _uc.Orientation = UnitUtility.Direction2UnitOrientation(movement, _uc.ActionMgr.ActiveActionCategory.D2O);
                }                
            }
            return TaskStatus.Success;

        }

        /// <summary>
        /// Dead zone of 0.1 per axis: horizontal 0.05 with vertical 0.5 counts only the vertical.
        /// Returns false with a zero vector when both axes fall in the dead zone.
        /// </summary>
        public static bool GetMovement(out Vector3 movement)
        {
            var vertical = InputMgr.shared.Vertical;
            var horizontal = InputMgr.shared.Horizontal;
            vertical = Mathf.Abs(vertical) <= 0.1f ? 0 : vertical;
            horizontal = Mathf.Abs(horizontal) <= 0.1f ? 0 : horizontal;
            movement = Vector3.zero;
            if (horizontal != 0 || vertical != 0)
            {
                // TransformDirection applies the camera's rotation, so with an unrotated camera
                // the result is simply (horizontal, vertical, 0).
                movement +=
                    vertical * Camera.main.transform.TransformDirection(Vector3.up);
                movement +=
                    horizontal * Camera.main.transform.TransformDirection(Vector3.right);
                return true;
            }
            return false;
        }
        public override void OnReset()
        {
        }
    }

    [TaskCategory("SCB/PlayerOrientation")]
    [TaskDescription("update player's orientation according to input")]
    public class BDUpdatePlayerOrientationNormalize : Action
    {
        UnitController _us;
        Rigidbody2D _body;

        public override void OnStart()
        {
            _us = GetComponent<UnitController>();
            _body = GetComponent<Rigidbody2D>();
        }

        public override TaskStatus OnUpdate()
        {
            if (_us != null)
            {
                if (_body && !_body.simulated) return TaskStatus.Failure;

                var vertical = InputMgr.shared.Vertical;
                var horizontal = InputMgr.shared.Horizontal;
                // Wider dead zone than GetMovement: an axis value of 0.25 is dropped here.
                vertical = Mathf.Abs(vertical) <= 0.3f ? 0 : vertical;
                horizontal = Mathf.Abs(horizontal) <= 0.3f ? 0 : horizontal;
                if (horizontal != 0 || vertical != 0)
                {
                    Vector3 res = Vector3.zero;
                    res +=
                        vertical * Camera.main.transform.TransformDirection(Vector3.up);
                    res +=
                        horizontal * Camera.main.transform.TransformDirection(Vector3.right);
                    _us.Orientation = UnitUtility.Direction2UnitOrientation(res, _us.ActionMgr.ActiveActionCategory.D2O);
                    // The stored direction is normalised, while the orientation was computed from
                    // the raw vector.
                    _us.UnitMovementDirection = res.normalized;
                }

                // With no input, the direction snaps to an axis: DOWN and UP give vertical
                // directions, LEFT, UPLEFT and DOWNLEFT give left, and every other orientation
                // gives right.
                if (horizontal == 0 && vertical == 0)
                {
                    switch(_us.Orientation)
                    {
                        case UnitOrientation.DOWN:
                            _us.UnitMovementDirection = new Vector3(0, -1, 0);
                            break;
                        case UnitOrientation.UP:
                            _us.UnitMovementDirection = new Vector3(0, 1, 0);
                            break;
                        case UnitOrientation.LEFT:
                        case UnitOrientation.UPLEFT:
                        case UnitOrientation.DOWNLEFT:
                            _us.UnitMovementDirection = new Vector3(-1, 0, 0);
                            break;
                        default:
                            _us.UnitMovementDirection = new Vector3(1, 0, 0);
                            break;
                    }
                }
            }
            
            return TaskStatus.Success;

        }

        public override void OnReset()
        {
        }
    }
}
