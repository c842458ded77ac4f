/*
 * Implements a hold-and-release item. Pressing starts the unit's sustained action, can freeze its
 * movement and shows an aim guide line; releasing restores the unit and spawns PrefabGameObject,
 * and cancelling restores the unit without spawning. Without a guide line the prefab appears at
 * once in the facing direction. With one, OnInstantiatePrefab either spawns it with the aim
 * direction or, when playThrowAnimation is set, posts a Throw message whose confirmation later
 * completes the item's use.
 */
using UnityEngine;
using NorviLor;
using SeldaVan;
using SCBUtility;

namespace NorviLor
{
    public class PickUpCommonItems : ItemBase
    {
        /// <summary>
        /// 单位在持续动作
        /// </summary>
        [Header("单位执行持续性动作")]
        public string SustainedAction;
        public bool SustainedActionLoop;
        [Header("单位时候可以移动")]
        public bool UnitCanMove = true;
        /// <summary>
        /// 释放的技能预制体
        /// </summary>
        [Header("释放的技能预制体")]
        public GameObject PrefabGameObject;
        /// <summary>
        /// 旋转物体
        /// </summary>
        [Header("是否旋转技能预制体")]
        public bool RotateGameObjct = false;
        /// <summary>
        /// 设置为施法单位的子单位
        /// </summary>
        [Header("设置为施法单位的子单位")]
        public bool ChildOfCastingUnit;
        /// <summary>
        /// 是否显示瞄准线
        /// </summary>
        [Header("是否显示瞄准线")]
        public bool ShowGuideLine;
        /// <summary>
        /// 是否显示蓄力进度条
        /// </summary>
        [Header("是否显示蓄力进度条")]
        public bool ShowAccum = false;
        /// <summary>
        /// Distance along the unit's facing direction at which the release path without a guide
        /// line places the prefab; e.g. 0.5 puts it half a unit ahead of the unit.
        /// </summary>
        [Header("创建Prefab时根据朝向的偏移")]
        public float OrientatioOffset = 0;
        /// <summary>
        /// 捡起时 进度条最大时间
        /// </summary>
        [Header("进度条最大时间")]
        public float ShowTimeMax = 1.0f;

        /// <summary>
        /// When set, the guide-line release posts a throw instead of spawning, and the press is
        /// handled differently as shown below.
        /// </summary>
        [SerializeField]
        private bool playThrowAnimation;

        protected GameObject _PrefabInstance;
        protected PlayerAimGuideLine _guideLine;

        public override bool OnConsumeBtnDown()
        {
            if (this.Mgr != null && this.Mgr.UC != null)
            {
                // Returns false without changing the unit while its current action name contains
                // "throw".
                if (playThrowAnimation && UC.ActionMgr.ActiveActionCategory.CurAction.Contains("throw"))
                {
                    return false;
                }

                this.Mgr.UC.SustainedActionName = this.SustainedAction;
                this.Mgr.UC.SustainedActionLoop = this.SustainedActionLoop;
                // A movement scale of 0 freezes the unit for the hold; release and cancel set it
                // back to 1.
                this.Mgr.UC.UnitMoveSpeedScale = this.UnitCanMove ? 1 : 0;
                if (this._guideLine == null)
                {
                    // Found once, including inactive children, and cached for later presses.
                    this._guideLine = this.Mgr.UC.GetComponentInChildren<PlayerAimGuideLine>(true);
                }
            }
            if (this._guideLine != null && this.ShowGuideLine)
            {
                float length, radius;
                // A prefab carrying NormalBomb shows a damage circle sized by its MaxDistance and
                // Radius; any other prefab gets the plain line.
                if(GuideLineLength(out length, out radius))
                {
                    _guideLine.ShowDamageCircle(true, length, radius);
                }
                else
                {
                    _guideLine.Show(true, 0f, 0f, 20f);
                }
                if (ShowAccum)
                {
                    _guideLine.ShowAccum(true, ShowTimeMax);
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the prefab was spawned directly or the guide-line spawn needs no throw
        /// animation. Returns false when the throw path leaves completion to OnThrowConsume.
        /// </summary>
        public override bool OnConsumeBtnUp()
        {
            if (this.Mgr != null && this.Mgr.UC != null)
            {
                this.Mgr.UC.SustainedActionName = string.Empty;
                this.Mgr.UC.SustainedActionLoop = false;
                this.Mgr.UC.UnitMoveSpeedScale = 1f;
            }
            if (!this.ShowGuideLine)
            {
                // PrefabGameObject must be assigned, because it is instantiated here without a
                // check.
                GameObject topObj = GameObject.Instantiate(this.PrefabGameObject) as GameObject;
                if (ChildOfCastingUnit)
                {
                    topObj.transform.SetParent(this.Mgr.UC.transform);
                }
                Vector3 dir = (Vector3)UnitUtility.Oritation2Direction(this.Mgr.UC.Orientation);

                // The world position is set after SetParent, so the prefab starts at the unit plus
                // OrientatioOffset along the facing direction even when it is parented.
                topObj.transform.position = this.Mgr.UC.transform.position + dir * OrientatioOffset;
                this._PrefabInstance = topObj;
                return true;
            }
            // 如果是显示瞄准线的话，表示有操作
            else
            {
                if (this._guideLine != null)
                {
                    this.OnInstantiatePrefab();
                    _guideLine.Show(false, 0f, 0f, 20f);
                    _guideLine.ShowAccum(false, 1f);
                    if (this.playThrowAnimation)
                    {
                        return false;
                    }
                }
            }
            // Also reached when a guide line was requested but none was found; in that case it
            // returns true with nothing spawned.
            return true;
        }

        /// <summary>
        /// Undoes the unit changes made on press and hides the line and the charge bar; nothing is
        /// spawned.
        /// </summary>
        public override bool OnConsumeBtnCancel()
        {
            if (this.Mgr != null && this.Mgr.UC != null)
            {
                this.Mgr.UC.UnitMoveSpeedScale = 1f;
                this.Mgr.UC.SustainedActionName = string.Empty;
                this.Mgr.UC.SustainedActionLoop = false;
            }
            if (this._guideLine != null)
            {
                _guideLine.Show(false, 0f, 0f, 20f);
                _guideLine.ShowAccum(false, 1f);
            }
            return base.OnConsumeBtnCancel();
        }

        /// <summary>
        /// 真正创建预制体对象
        /// </summary>
        protected virtual void OnInstantiatePrefab()
        {
            // Throw path: OnThrowConsume is registered before the post so that the confirmation is
            // caught. The prefab and the line's target position are passed along instead of being
            // instantiated here.
            if (playThrowAnimation)
            {
                var pos = this._guideLine.TargetPos;
                Mivador.Share<Mivador.MessageCenter>.shared.Register("SYSTEM_PLAYER_THROW_ITEM_CONFIRM", OnThrowConsume);
                this.PostThrowEvent(pos, this.PrefabGameObject);
                return;
            }

            GameObject topObj = GameObject.Instantiate(this.PrefabGameObject) as GameObject;
            if (ChildOfCastingUnit)
            {
                topObj.transform.SetParent(this.Mgr.UC.transform);
            }
            topObj.transform.position = this.Mgr.UC.transform.position;
            // Components on the spawned object receive the owner and the aim-assisted direction
            // through IPickupCommon and IThrowItem; IThrowItem also receives this item.
            IPickupCommon pickupC = topObj.GetComponent<IPickupCommon>();
            if (pickupC != null)
            {
                pickupC.UC = this.Mgr.UC;
                pickupC.UnitDirection = this._guideLine.AimAssistantDirection;
            }

            IThrowItem thrown = topObj.GetComponent<IThrowItem>();
            if (thrown != null)
            {
                thrown.Thrower = this.Mgr.UC;
                thrown.ThrowItemDirection = this._guideLine.AimAssistantDirection;
                thrown.TheItem = this;
            }

            if (RotateGameObjct)
            {
                // Angle from the x axis to the raw aim direction, in the range 0..360 degrees;
                // e.g. aiming straight up gives 90. The components above use the aim-assisted
                // direction instead.
                float angle = MathUtility.AngleBetween(Vector2.right, this._guideLine.AimDirection, MathUtility.AngleSignFlag.Angle360);
                topObj.transform.localEulerAngles = new Vector3(0f, 0f, angle);
            }
        }


        /// <summary>
        /// 获取长度
        /// </summary>
        /// <param name="length"></param>
        /// <param name="radius"></param>
        /// <returns></returns>
        private bool GuideLineLength(out float length, out float radius)
        {
            // Zeroed first because out parameters must be set even when the prefab has no
            // NormalBomb.
            length = 0;
            radius = 0;
            var guideLine = this.PrefabGameObject.GetComponent<NormalBomb>();
            if(guideLine)
            {
                radius = guideLine.Radius;
                length = guideLine.MaxDistance;
                return true;
            }
            return false;
        }
    }
}
