/*
 * Drives the player's default combat and movement animations. DoAction is the entry point: it
 * cancels pending input watchers, publishes the attack index, sets the playback speed, runs the
 * base action, then drops a charge state or a looping weapon sound if the new action does not keep
 * them. Spine events arriving in OnEvent start short coroutines that poll the input manager and
 * set the inherited _IsComplete flag when the player presses a button or pushes the stick. All of
 * these coroutines run on the cached unit controller, and _lastCoroutine and _lastCancelCoroutine
 * track the ones that DoAction and the event handlers stop again.
 */
namespace SeldaVan
{
    using BehaviorDesigner.Runtime;
    using Mivador;
    using SCBInput;
    using NorviLor;
    using Spine;
    using System;
    using System.Collections;
    using UnityEngine;

    public class PlayerDefaultActionGroup : UnitActionGroupBase
    {
        /// <summary>
        /// Stick input sampled by WaitCancel and UpdateAttackIndex; never read here.
        /// </summary>
        private Vector2 _lastDirection = Vector2.zero;
        private Coroutine _lastCancelCoroutine;
        private Coroutine _lastCoroutine;
        /// <summary>
        /// Last index published under PLAYER_ATTACK_INDEX, where -1 means a non-attack action; it
        /// lets DoAction skip sending a value that is already published.
        /// </summary>
        private int _lastAttackIndex = -1;
        /// <summary>
        /// Static, so one looping weapon sound flag is shared by every player action group
        /// instance.
        /// </summary>
        protected static bool weaponSoundLooping = false;

        /// <summary>
        /// Keeps at most one cancel watcher alive: the old one is stopped before a new 3 second
        /// WaitCancel starts.
        /// </summary>
        private void RestartCancelCoroutine()
        {
            if (this._lastCancelCoroutine != null)
            {
                this._uc.StopCoroutine(this._lastCancelCoroutine);
            }
            this._lastCancelCoroutine = this._uc.StartCoroutine(this.WaitCancel(3f));
        }

        /// <summary>
        /// Runs only when BDPlayerCanCharge_PlayerCharging is above 0.1, so an absent property
        /// (read as 0) leaves the colliders untouched.
        /// </summary>
        public void ResetCharge()
        {
            if (this._uc.GetUnitProperty("BDPlayerCanCharge_PlayerCharging", 0f) > 0.1f)
            {
                this._uc.GetComponent<CircleCollider2D>().enabled = true;
                // Turns the child obstacle collider off and back to its previous enabled state.
                // The empty catch absorbs the null reference thrown when no
                // PlayerProgrammableObstacle child exists, so the property is still removed.
                try
                {
                    Collider2D component = this._uc.GetComponentInChildren<PlayerProgrammableObstacle>().GetComponent<Collider2D>();
                    bool enabled = component.enabled;
                    component.enabled = false;
                    component.enabled = enabled;
                }
                catch
                {
                }
                this._uc.RemoveUnitProperty("BDPlayerCanCharge_PlayerCharging");
            }
        }

        /// <summary>
        /// Stops both tracked coroutines but leaves the fields set, so a later stop call targets
        /// the same handles.
        /// </summary>
        private void StopCoroutine()
        {
            if (this._lastCoroutine != null)
            {
                this._uc.StopCoroutine(this._lastCoroutine);
            }
            if (this._lastCancelCoroutine != null)
            {
                this._uc.StopCoroutine(this._lastCancelCoroutine);
            }
        }

        /// <summary>
        /// Watches for up to duration seconds for a fresh Atk or Roll press within a 0.15 second
        /// window and sets _IsComplete on the first one. Time is added after the yield, so the
        /// first check happens in the frame that starts the coroutine.
        /// </summary>
        private IEnumerator WaitBtnInput1(float duration)
        {
            float timer = 0f;
            while (timer < duration)
            {
                if (Singleton<InputMgr>.shared.GetButtonDown("Atk", 0.15f))
                {
                    this._IsComplete = true;
                }
                if (Singleton<InputMgr>.shared.GetButtonDown("Roll", 0.15f))
                {
                    this._IsComplete = true;
                }
                if (this._IsComplete)
                {
                    break;
                }
                yield return null;
                timer += Time.deltaTime;
            }
        }

        /// <summary>
        /// Like WaitBtnInput1, but it completes on a Roll press or on stick deflection above 0.5 on
        /// either axis, and it exits at once if _IsComplete is already set.
        /// </summary>
        private IEnumerator WaitBtnInput2(float duration)
        {
            for (float timer = 0f; (timer < duration) && !this._IsComplete; timer += Time.deltaTime)
            {
                if (Singleton<InputMgr>.shared.GetButtonDown("Roll", 0.15f))
                {
                    this._IsComplete = true;
                }
                float joystickDeadZone = 0.5f;
                if ((Mathf.Abs(Singleton<InputMgr>.shared.Vertical) > joystickDeadZone) || (Mathf.Abs(Singleton<InputMgr>.shared.Horizontal) > joystickDeadZone))
                {
                    this._IsComplete = true;
                }
                if (this._IsComplete)
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Records the stick into _lastDirection every frame and completes as soon as either axis
        /// reaches 0.01. For example, Horizontal 0.02 ends the wait, while 0.005 on both axes keeps
        /// it running until 3 seconds pass.
        /// </summary>
        private IEnumerator WaitCancel(float duration)
        {
            float timer = 0f;
            while (timer < duration)
            {
                if ((timer > 0.016f) && this._IsComplete)
                {
                    break;
                }
                float joystickDeadZone = 0.01f;
                bool directionDetected = false;
                this._lastDirection.x = Singleton<InputMgr>.shared.Horizontal;
                this._lastDirection.y = Singleton<InputMgr>.shared.Vertical;
                if (Mathf.Abs(this._lastDirection.x) >= joystickDeadZone)
                {
                    directionDetected = true;
                }
                if (Mathf.Abs(this._lastDirection.y) >= joystickDeadZone)
                {
                    directionDetected = true;
                }
                if (directionDetected)
                {
                    this._IsComplete = directionDetected;
                }
                if (this._IsComplete)
                {
                    break;
                }
                yield return null;
                timer += Time.deltaTime;
            }
        }

        public override float BuffPercent
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Seconds written to the behavior tree's atkRecoilDuration; subclasses override the
        /// default of 0.
        /// </summary>
        protected virtual float AtkRecoilDuration
        {
            get
            {
                return 0f;
            }
        }

        protected override void OnActivate(bool active)
        {
            this.UpdateAttackWaitTime();
        }

        /// <summary>
        /// Does nothing if the owner has no BehaviorTree or the tree has no atkRecoilDuration
        /// variable.
        /// </summary>
        protected void UpdateAttackWaitTime()
        {
            UnitController unitController = this.GetUnitController();
            BehaviorTree component = unitController.GetComponent<BehaviorTree>();
            if (component)
            {
                SharedVariable variable = component.GetVariable("atkRecoilDuration");
                if (variable != null)
                {
                    variable.SetValue(this.AtkRecoilDuration);
                }
            }
        }

        /// <summary>
        /// Lazily caches the first UnitController under the owner; later calls reuse it.
        /// </summary>
        protected UnitController GetUnitController()
        {
            if (this._uc == null)
            {
                this._uc = base.Owner.GetComponentInChildren<UnitController>();
            }
            return this._uc;
        }

        public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
        {
            // Any watcher left from the previous action is stopped so it cannot set _IsComplete
            // for the new one.
            this.StopCoroutine();
            string theAnimSpeedProp = string.Empty;
            int attackIndex = -1;
            UnitController uc = this.GetUnitController();
            // attack1 to attack5 publish their index at once through UpdateAttackIndex and scale
            // by IncreaseAttackSpeed; run scales by IncreaseMoveSpeed.
            switch (actionName)
            {
                case "attack1":
                    attackIndex = 1;
                    theAnimSpeedProp = this.UpdateAttackIndex(attackIndex);
                    break;

                case "attack2":
                    attackIndex = 2;
                    theAnimSpeedProp = this.UpdateAttackIndex(attackIndex);
                    break;

                case "attack3":
                    attackIndex = 3;
                    theAnimSpeedProp = this.UpdateAttackIndex(attackIndex);
                    break;

                case "attack4":
                    attackIndex = 4;
                    theAnimSpeedProp = this.UpdateAttackIndex(attackIndex);
                    break;

                case "attack5":
                    attackIndex = 5;
                    theAnimSpeedProp = this.UpdateAttackIndex(attackIndex);
                    break;

                case "run":
                    theAnimSpeedProp = "IncreaseMoveSpeed";
                    // With a movement speed scale of 0, run is replaced by an empty action name
                    // before base.DoAction is called.
                    if (uc && Mathf.Approximately(uc.UnitMoveSpeedScale, 0f))
                    {
                        actionName = string.Empty;
                    }
                    break;
            }
            // Attacks have already set _lastAttackIndex in UpdateAttackIndex, so this branch only
            // fires on the first non-attack action after an attack, which publishes -1 once.
            if (attackIndex != this._lastAttackIndex)
            {
                this._uc.SetUnitProperty("PLAYER_ATTACK_INDEX", attackIndex);
                Share<MessageCenter>.shared.SendMessage("PLAYER_ATTACK_INDEX", attackIndex, this._uc.UnitInstanceID);
                this._lastAttackIndex = attackIndex;
            }
            float scale = this.CalcAnimSpeed(uc, actionName, theAnimSpeedProp);
            this.TimeScale = scale;
            if (this.SpineAnim != null)
            {
                this.SpineAnim.timeScale = scale;
            }
            bool ret = base.DoAction(actionName, orientation, loop, theEvent);
            // movefast and attack5 keep the charging state; every other action clears it.
            if (!actionName.Equals("movefast") && !actionName.Equals("attack5"))
            {
                this.ResetCharge();
            }
            // The looping sword sound belongs to attack4; any other action stops it and clears the
            // shared flag.
            if (weaponSoundLooping && !actionName.Equals("attack4"))
            {
                weaponSoundLooping = false;
                AkSoundEngine.PostEvent("Stop_Weapon_Bsword_loop", base.Owner);
            }
            return ret;
        }

        /// <summary>
        /// roll, pick and throw play at a fixed 1.5; otherwise speed is 1 plus the named property,
        /// e.g. IncreaseAttackSpeed 0.25 gives 1.25. An active ICE buff overrides every case with
        /// 0, freezing the animation.
        /// </summary>
        protected virtual float CalcAnimSpeed(UnitController uc, string actionName, string speedKeyword)
        {
            float scale = 1f;
            if ((actionName != null) && (actionName == "roll"))
            {
                scale = 1.5f;
            }
            else if (((actionName != null) && (actionName == "pick")) || ((actionName != null) && (actionName == "throw")))
            {
                scale = 1.5f;
            }
            else if (uc != null)
            {
                scale = 1f + uc.GetUnitProperty(speedKeyword, 0f);
            }
            if (uc && (uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) > 0))
            {
                scale = 0f;
            }
            return scale;
        }

        /// <summary>
        /// Clears the buffered Atk press so the press that started this attack cannot trigger the
        /// next one, then publishes the index and samples the stick.
        /// </summary>
        private string UpdateAttackIndex(int idx)
        {
            Singleton<InputMgr>.shared.ClearButtonDown("Atk");
            this._uc.SetUnitProperty("PLAYER_ATTACK_INDEX", idx);
            Share<MessageCenter>.shared.SendMessage("PLAYER_ATTACK_INDEX", idx, this._uc.UnitInstanceID);
            this._lastAttackIndex = idx;
            this._lastDirection.x = Singleton<InputMgr>.shared.Horizontal;
            this._lastDirection.y = Singleton<InputMgr>.shared.Vertical;
            return "IncreaseAttackSpeed";
        }

        protected override void OnEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.OnEvent(trackEntry, e);
            if (this._uc == null)
            {
                this._uc = base.Owner.GetComponent<UnitController>();
            }
            // Input-driven handling runs only for the unit whose instance ID matches the local
            // client index; other players' units only get the base handling.
            if ((this._uc != null) && (Singleton<GameNetWorkMgr>.shared.ClientIndex != this._uc.UnitInstanceID))
            {
                return;
            }
            // At the end of an attack, the player has 0.5 seconds to chain with Atk or Roll unless
            // the action is already complete.
            if (!string.IsNullOrEmpty(e.Data.Name) && (e.Data.Name == "end"))
            {
                if (!this._IsComplete)
                {
                    this.StopCoroutine();
                    this._lastCoroutine = this._uc.StartCoroutine(this.WaitBtnInput1(0.5f));
                }
            }
            if (!string.IsNullOrEmpty(e.Data.Name) && (e.Data.Name == "end_remove"))
            {
                this.RestartCancelCoroutine();
            }
            // att_move steps only while the stick is off centre. The event's float is read as
            // hundredths of the movement direction, so a value of 20 moves 0.2 times that vector.
            if (!string.IsNullOrEmpty(e.Data.Name) && (e.Data.Name == "att_move"))
            {
                UnitController component = base.Owner.GetComponentInChildren<UnitController>();
                if (!Mathf.Approximately(Singleton<InputMgr>.shared.Horizontal, 0f) || !Mathf.Approximately(Singleton<InputMgr>.shared.Vertical, 0f))
                {
                    if (e.Data != null)
                    {
                        component.UnitMove((Vector2)(component.UnitMovementDirection * e.Float / 100f), true, true);
                    }
                    else
                    {
                        component.UnitMove((Vector2)(component.UnitMovementDirection * 0.1f), true, true);
                    }
                }
            }
            // Presses within the last 0.3 seconds complete the roll at once; otherwise Roll or a
            // firm stick push is awaited for 0.5 seconds.
            if (!string.IsNullOrEmpty(e.Data.Name) && (e.Data.Name == "roll_end"))
            {
                if (Singleton<InputMgr>.shared.GetButtonDown("Atk", 0.3f))
                {
                    this._IsComplete = true;
                }
                if (Singleton<InputMgr>.shared.GetButtonDown("Roll", 0.3f))
                {
                    this._IsComplete = true;
                }
                if (!this._IsComplete)
                {
                    this.StopCoroutine();
                    this._lastCoroutine = this._uc.StartCoroutine(this.WaitBtnInput2(0.5f));
                }
            }
        }

        /// <summary>
        /// Fixes a target point distance units along the normalized stick direction, or along the
        /// current movement direction if the stick is centred. For duration seconds each frame
        /// moves speed * deltaTime toward that point; the tween value itself is ignored.
        /// </summary>
        protected void MoveOnAttack(float distance, float speed, float duration)
        {
            Vector3 dir;
            float horizontal = Singleton<InputMgr>.shared.Horizontal;
            float vertical = Singleton<InputMgr>.shared.Vertical;
            dir = new Vector3(horizontal, vertical);
            if (dir == Vector3.zero)
            {
                dir = this._uc.UnitMovementDirection;
            }
            else
            {
                dir = Vector3.Normalize(dir);
            }
            Vector3 target = this._uc.transform.position + distance * dir.normalized;
            LeanTween.value(0f, duration, duration).setOnUpdate(delegate (float t) {
                Vector3 vector = target - this._uc.transform.position;
                this._uc.RigidBodyMove((speed * Time.deltaTime) * vector.normalized, true);
            });
        }
    }
}
