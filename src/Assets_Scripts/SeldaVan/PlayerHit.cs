/*
 * Handles the player being struck. Each incoming hit trigger can be held for RollCancelTime, and
 * it is dropped if a "BeginRoll" message arrives during that wait; otherwise the base UnitHit flow
 * runs. OnHit first looks for overlapping enemy offence colliders that can start a duel, and
 * returns without damage if one is found. SetBTHitVariable picks a hit tier from the damage,
 * writes hit, hitindex and hit_time into the behaviour tree, and may start a push-back coroutine.
 * It also sets freezeDuration, which FlashWhite and InvincibleDuration read afterwards.
 */
using UnityEngine;
using System.Collections;
using BehaviorDesigner.Runtime;
using Mivador;

namespace SeldaVan
{
    public class PlayerHit : UnitHit
    {
        public PlayerDuelSystem Duel;
        public ParticleSystem CutFxSmall, CutFxHuge;

        public float RollCancelTime { get; set; }
        /// <summary>
        /// Adds the base ProtectDuration to the freeze time from the latest SetBTHitVariable call,
        /// so a heavier hit gives a longer invincible window.
        /// </summary>
        public override float InvincibleDuration
        {
            get
            {
                return base.ProtectDuration + freezeDuration;
            }
        }

        private Vector3 hitDirection; //被击飞的方向
        private PlayerFrameFreeze pff; //受击顿帧
        /// <summary>
        /// Hit tier: 0 below 20 damage, 1 for 20 to 39, 2 for 40 and above. It changes only when a
        /// new hit animation is started, so it keeps its old value when a hit lands while "hit" is
        /// still true.
        /// </summary>
        private int hitIndex = 0; 
        private bool playerRolled;
        private float freezeDuration;

        protected override float FirstDamageDelay
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Looks up the Duel object's collider once and caches it. Unity's null check runs the
        /// lookup again if the cached component has been destroyed.
        /// </summary>
        private Collider2D DuelCollider
        {
            get
            {
                if (!duelCollider)
                {
                    duelCollider = Duel.GetComponent<Collider2D>();
                }
                return duelCollider;
            }
        }
        private Collider2D duelCollider;

        private Collider2D PlayerCollider
        {
            get
            {
                if (!playerCollider)
                {
                    playerCollider = GetComponent<Collider2D>();
                }
                return playerCollider;
            }
        }
        private Collider2D playerCollider;

        protected override void Awake()
        {
            base.Awake();
            pff = GetComponentInParent<PlayerFrameFreeze>();
        }

        /// <summary>
        /// Polls once per frame until a BuffMgr exists under the unit, always yielding at least one
        /// frame. It then subscribes a handler that removes any STUN buff added while the behaviour
        /// tree's hitindex is 2.
        /// </summary>
        private IEnumerator Start()
        {
            BuffMgr mgr = null;
            while (mgr == null)
            {
                mgr = _uc.GetComponentInChildren<BuffMgr>();
                yield return new WaitForEndOfFrame();
            }

            BehaviorTree bt = _uc.GetComponent<BehaviorTree>();
            mgr.OnBuffAdded += delegate (BuffMgr.BuffEnum buff)
            {
                if (buff == BuffMgr.BuffEnum.STUN && bt.GetVariable("hitindex").GetValue().Equals(2))
                {
                    mgr.RemoveBuff(buff);
                }
            };
        }

        #region Helper overloads

        public override void FlashWhite()
        {
            base.FlashWhite();
            // The second argument is true only for tier 1 or 2 hits.
            pff.FreezeGame(freezeDuration, hitIndex > 0, true);
        }

        /// <summary>
        /// Ping-pongs brightness between 1 and 3 in 0.1 s legs. The loop count is duration / 0.1
        /// rounded, so the default 1 s gives 10 loops. The object sits on the "Ground" layer while
        /// the tween runs and returns to "PlayerUnitDefence" when it completes.
        /// </summary>
        public void ProtectAfterDamage(float duration = 1f)
        {
            var descr = LeanTween.value(1f, 3f, 0.1f);
            descr.setEaseInOutSine();
            descr.setLoopPingPong(Mathf.RoundToInt(duration / 0.1f));
            descr.setOnUpdate(_uc.ActionMgr.SpineAnim.SetBrightness);
            descr.setOnStart(() =>{
                gameObject.layer = LayerMask.NameToLayer("Ground");
            });
            descr.setOnComplete(() =>{
                gameObject.layer = LayerMask.NameToLayer("PlayerUnitDefence");
            });
        }

		#endregion 

		#region Event Handler

		public override void OnTriggerEnter2DGameObject (GameObject otherGo)
		{
			StartCoroutine (CoTriggerEnter2D(otherGo));
		}

        IEnumerator CoTriggerEnter2D(GameObject other)
        {
            // Cleared before each wait. OnPlayerRoll sets it only while the handler is registered.
            playerRolled = false;
            if (RollCancelTime > 0)
            {
                //角色翻滚的一段时间内不会产生任何伤害
                string msgId = "BeginRoll";
                // The handler listens only during the wait and is unregistered afterwards, so
                // later rolls have no effect. If RollCancelTime is 0 or less, the hit passes
                // through in the same frame.
                Share<MessageCenter>.shared.Register(msgId, OnPlayerRoll);
                yield return new WaitForSeconds(RollCancelTime);
                Share<MessageCenter>.shared.UnRegister(msgId, OnPlayerRoll);
            }

            if (!playerRolled)
            {
                base.OnTriggerEnter2DGameObject(other);
            }
        }

        void OnPlayerRoll(object w, object l)
        {
            playerRolled = true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// 40 or more damage spawns CutFxHuge at scale 3, 20 to 39 spawns CutFxSmall at scale 2,
        /// and below 20 spawns nothing. The effect is placed at the unit position plus the
        /// inherited Offset.
        /// </summary>
        void ShowCutFx(int damage)
        {
            //显示碰撞特效
            float scale = 1;
            ParticleSystem fxPrefab = null;
            if (damage >= 40)
            {
                scale = 3;
                fxPrefab = CutFxHuge;
            }
            else if (damage >= 20)
            {
                scale = 2;
                fxPrefab = CutFxSmall;
            }

            if (fxPrefab)
            {
                var fx = Instantiate(fxPrefab);
                fx.transform.localScale = Vector3.one * scale;
                fx.transform.position = _uc.transform.position + Offset;
            }
        }

        /// <summary>
        /// For example, 0.8 / 5 = 0.16 s and 1.5 / 5 = 0.3 s.
        /// </summary>
        float CalcPushBackDuration(float distance)
        {
            return distance / PushBackSpeed;
        }

        /// <summary>
        /// Returns true if the tree has a "hit" variable or _hc is set. When "hit" is already true,
        /// no tier, push-back or freeze is applied, so freezeDuration stays 0. Cut effects are
        /// shown on every call with a non-null tree.
        /// </summary>
        protected override bool SetBTHitVariable(BehaviorTree bt, int hpDelta)
        {
            if (bt == null)
                return false;

            bool setHitVariable = false;
            freezeDuration = 0;

            //bt中存在hit变量
            if (bt.GetVariable("hit") != null)
            {
                //第一种情况,受击动画已经被触发
                try
                {
                    // A value that is not a bool throws here. The throw is swallowed and treated
                    // as "not yet triggered".
                    if ((bool)bt.GetVariable("hit").GetValue())
                        setHitVariable = true;
                }
                catch { }

                if (!setHitVariable)
                {
                    //根据伤害值判断动画类型
                    float? pushBackDist = null;
                    if (hpDelta < 20)
                    {
                        hitIndex = 0;
                    }
                    else if (hpDelta >= 20 && hpDelta < 40)
                    {
                        //受击动画1
                        hitIndex = 1;
                        pushBackDist = 0.8f;
                    }
                    else
                    {
                        //受击动画
                        if (_uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN) != 0)
                        {
                            _uc.TheBuffMgr.RemoveBuff(BuffMgr.BuffEnum.STUN);
                        }

                        hitIndex = 2;
                        pushBackDist = 1.5f;

                        // Broadcast with null arguments to any listener of the knock-down.
                        Share<MessageCenter>.shared.SendMessage("PLAYER_FALL_DOWN", null, null);
                    }

                    if (pushBackDist.HasValue)
                    {
                        StartCoroutine(CoPushBack(CalcPushBackDuration(pushBackDist.Value)));
                    }
                    bt.GetVariable("hit").SetValue(true);
                    bt.GetVariable("hitindex").SetValue(hitIndex);
                    var bvTime = bt.GetVariable("hit_time");
                    if (bvTime != null)
                    {
                        bvTime.SetValue(Time.time);
                    }

                    // The freeze length comes from the damage through PlayerFrameFreeze.
                    // FlashWhite and InvincibleDuration read it later.
                    freezeDuration = pff.CalcDurationByDamage(hpDelta);
                }
                setHitVariable = true;
            }
            //计数hitCounter变量
            if (_hc != null)
            {
                // Adds one to the inherited hit counter for each call.
                int hitCounter = (int)_hc.GetValue();
                _hc.SetValue(++hitCounter);
                setHitVariable = true;
            }

            ShowCutFx(hpDelta);

            return setHitVariable;
        }

        protected override void OnHit(GameObject otherGo)
        {
            // Unit vector from the attacker toward the player. CoPushBack moves the player along
            // it.
            Vector3 dir = (transform.position - otherGo.transform.position).normalized;
            hitDirection = Vector3.Normalize(dir);

            // Checked only when the duel collider is on or the current action allows a duel. The
            // first overlapping EnemyUnitOffence trigger accepted by CanTriggerDuelSystem ends the
            // method before base damage is applied. A duel is started, and the action cancelled,
            // only while the duel collider is off.
            if (DuelCollider.enabled || _uc.ActionMgr.ActiveActionCategory.CanTriggerDuel)
            {
                ContactFilter2D contactFilter = new ContactFilter2D();
                contactFilter.useTriggers = true;
                contactFilter.SetLayerMask(LayerMask.GetMask("EnemyUnitOffence"));

                int count = Physics2D.OverlapCollider(PlayerCollider, contactFilter, _results);
                // OverlapCollider can report more hits than the buffer holds, so the loop is
                // capped at 100.
                count = Mathf.Min(count, _results.Length);
                for (int i = 0; i < count; i++)
                {
                    UnitController otherUC; UnitHit otherUH;
                    if (Duel.CanTriggerDuelSystem(_results[i], out otherUC, out otherUH))
                    {
                        //尝试触发决斗系统
                        if (!DuelCollider.enabled)
                        {
                            //触发决斗
                            Duel.TriggerDuel(_results[i], otherUC, otherUH);

                            //决斗过程中取消当前的action
                            _uc.ActionMgr.ActiveActionCategory.CancelAction();
                        }

                        return;
                    }
                }
            }

            base.OnHit(otherGo);

            // Taking a hit removes any ICE buff.
            if (_uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) > 0)
            {
                _uc.TheBuffMgr.RemoveBuff(BuffMgr.BuffEnum.ICE);
            }

            //贴着敌人的近身动作造成伤害后，玩家的决斗系统不可用；防止干扰正在进行的动画
            Duel.DisableDuelSystemForAWhile(0.2f);
        }

        //根据动画持续时间，击飞玩家
        const float PushBackSpeed = 5;
        /// <summary>
        /// Each frame it moves hitDirection * deltaTime * 5 until the summed deltaTime reaches the
        /// duration, so the total travel is close to the requested distance. For example, 1.5 units
        /// take 0.3 s.
        /// </summary>
        IEnumerator CoPushBack(float duration)
        {
            float t = 0;
            while (t < duration)
            {
                //简单实现
                _uc.UnitMove(hitDirection * Time.deltaTime * PushBackSpeed, false, true);
                t += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Reused buffer for OverlapCollider, so no array is allocated per hit.
        /// </summary>
        Collider2D[] _results = new Collider2D[100];

        #endregion
    }
}
