/*
 * Adds gap-closing movement to the fist attacks of the inherited karate group. After the base
 * action runs, an attack either pulls the player toward a found target (or one AttackRadius ahead)
 * or, for other hits, slides briefly in the stick direction. Attack hit offsets are given per
 * orientation, and cancelling clears every buffered Atk state first.
 */
namespace SeldaVan
{
    using Mivador;
    using SCBInput;
    using System;
    using System.Collections;
    using UnityEngine;

    public class PlayerFistActionGroup : PlayerKarateActionGroup
    {
        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate ev = null)
        {
            // The base runs first, so attackIndex is the value it left for this action.
            bool result = base.DoAction(actionName, orientation, loop, ev);
            if (actionName.Equals("attack"))
            {
                Vector2 selfPos = this._uc.transform.position;
                if (this.attackIndex == 1)
                {
                    Vector2 targetPos;
                    // With no target found, the move goes one AttackRadius (1 unit) along the
                    // current facing.
                    if (!this.FindTarget(orientation, out targetPos))
                    {
                        Vector2 facing = SCBUtility.UnitUtility.Oritation2Direction(this._uc.Orientation);
                        targetPos = selfPos + facing * this.AttackRadius;
                    }
                    this._uc.StartCoroutine(this.CoMoveTo(targetPos, true));
                    AkSoundEngine.PostEvent("Play_Character_Gloves_adsorb", base.Owner);
                }
                else
                {
                    float horizontal = Singleton<InputMgr>.shared.Horizontal;
                    float vertical = Singleton<InputMgr>.shared.Vertical;
                    Vector2 direction = new Vector2(horizontal, vertical);
                    // Squared magnitude above 0.01 means stick length above 0.1.
                    if (Vector2.SqrMagnitude(direction) > 0.01f)
                    {
                        this._uc.StartCoroutine(this.CoMove(direction));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Speed drops linearly from 5 to 0 over about 0.15 seconds, covering roughly 5 * 0.15 / 2
        /// = 0.375 units.
        /// </summary>
        private IEnumerator CoMove(Vector2 direction)
        {
            float duration = 0.15f;
            float speed = 5f;
            float accel = speed / duration;
            Vector2 dir = direction.normalized;
            while (speed > 0f)
            {
                this._uc.RigidBodyMove((speed * Time.deltaTime) * dir, true);
                speed -= accel * Time.deltaTime;
                yield return null;
            }
        }

        /// <summary>
        /// UP is tested first, so combined flags resolve in the order UP, DOWN, LEFT, RIGHT. For
        /// example, LEFT gives (0.72, -0.15), and NONE keeps (1, 1) * 0.3.
        /// </summary>
        protected override Vector2 GetAttackOffset(UnitOrientation orientation)
        {
            Vector2 offset = Vector2.one;
            if ((orientation & UnitOrientation.UP) != UnitOrientation.NONE)
            {
                offset = new Vector2(0f, -3f);
            }
            else if ((orientation & UnitOrientation.DOWN) != UnitOrientation.NONE)
            {
                offset = new Vector2(0f, 1.1f);
            }
            else if ((orientation & UnitOrientation.LEFT) != UnitOrientation.NONE)
            {
                offset = new Vector2(2.4f, -0.5f);
            }
            else if ((orientation & UnitOrientation.RIGHT) != UnitOrientation.NONE)
            {
                offset = new Vector2(-2.4f, -0.5f);
            }
            return (offset * 0.3f);
        }

        /// <summary>
        /// Clearing every Atk state keeps a buffered press from starting a new attack after the
        /// cancel.
        /// </summary>
        public override bool CancelAction()
        {
            Singleton<InputMgr>.shared.ClearButton("Atk");
            Singleton<InputMgr>.shared.ClearButtonUp("Atk");
            Singleton<InputMgr>.shared.ClearButtonDown("Atk");
            Singleton<InputMgr>.shared.ClearButtonHold("Atk");
            return base.CancelAction();
        }

        protected override float AttackRadius =>
            1f;

        public override bool CanTriggerDuel =>
            (this.Accumulation > 0f);
    }
}
