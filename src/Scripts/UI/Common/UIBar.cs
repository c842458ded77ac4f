/*
 * Draws a monitored value as a row of segment items, each holding one unit. A front fill shows the
 * current value, and a trailing back fill catches up after a drop. The Start coroutine waits for
 * the network connection and the local player's unit, then calls the subclass Init; Update does
 * nothing until then. Subclasses supply Value, Max and LerpSpeed: UIBarHp counts in 20-HP segments
 * and UIBarRoll counts roll charges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mivador;
using SCBUtility;
using SeldaVan;
using UnitSpawn;

namespace SCBUI
{
    /// <summary>
    /// Display all the fill bars that monitor a values
    /// </summary>
    public abstract class UIBar : MonoBehaviour
    {
        [SerializeField]
        private UIBarItem prefab;

        protected UnitController uc;

        private List<UIBarItem> items;
        private bool initialized;

        /// <summary>
        /// The value you want to monitor.
        /// In Hp, It should be the current HP value.
        /// In rool, the remain rool count.
        /// </summary>
        protected abstract float Value { get; }
        /// <summary>
        /// The Max Value.
        /// </summary>
        protected abstract float Max { get; }

        /// <summary>
        /// Units per second at which the back fill drains toward the current value.
        /// </summary>
        protected virtual float LerpSpeed { get { return 1f; } }

        private float lastValue;
        /// <summary>
        /// Displayed back-fill level; it holds the pre-drop value and then drains.
        /// </summary>
        private float backValue;
        /// <summary>
        /// Time after which the back fill may start draining.
        /// </summary>
        private float lerpStartTime;

        private IEnumerator Start()
        {
            items = new List<UIBarItem>();

            var gnw = GameNetWorkMgr.shared;
            // Polls once per frame until connected, then until the unit for this client's index
            // exists.
            while (!gnw.IsConnected)
            {
                yield return null;
            }

            while (!uc)
            {
                var go = UnitMgr.shared.GetUnit(gnw.ClientIndex);
                if (go != null)
                {
                    uc = go.GetComponent<UnitController>();
                }
                yield return null;
            }

            if (!uc) { yield break; }
            Init();
            initialized = true;
        }

        private void Update()
        {
            if (!initialized) { return; }

            var max = Mathf.CeilToInt(Max);
            // At most one item is added per frame, so a larger max fills in over several frames.
            if (max > items.Count)
            {
                CreateItem(transform);
            }

            var vFloat = Value;
            var vInt = Mathf.FloorToInt(vFloat);
            // For example, Value 2.5 gives vInt 2 and vDeci 0.5: items 0 and 1 are full, item 2 is
            // half full and the rest are empty.
            var vDeci = vFloat - vInt;
            var frameDiff = vFloat - lastValue;
            // When the value rises, the back fill snaps up if the value has passed it, and
            // otherwise keeps draining. When it falls, the back fill holds last frame's value and
            // the 0.5 s delay restarts. When it is unchanged, draining continues.
            if (frameDiff > 0)
            {
                if (backValue < vFloat)
                {
                    //Have increased above next value, so needs to reset lerp value
                    backValue = vFloat;
                }
                else
                {
                    LerpBackValue();
                }
            } else if (frameDiff < 0)
            {
                backValue = lastValue;
                SetLerpTime();
            } else
            {
                LerpBackValue();
            }
            var backInt = Mathf.FloorToInt(backValue);
            var backDeci = backValue - backInt;
            for (int i = 0; i < items.Count; i++)
            {
                items[i].gameObject.SetActive(i < max);

                if (i < vInt)
                {
                    items[i].Front.fillAmount = 1f;
                }
                else if (i == vInt)
                {
                    items[i].Front.fillAmount = vDeci;
                }
                else
                {
                    items[i].Front.fillAmount = 0;
                }

                if (i < backInt) { 
                    items[i].Back.fillAmount = 1f;
                }
                else if(i == backInt)
                {
                    items[i].Back.fillAmount = backDeci;
                }
                else
                {
                    items[i].Back.fillAmount = 0;
                }
            }
            lastValue = vFloat;
        }

        void LerpBackValue()
        {
            
            // Once within 0.05 of the tracked value, the back fill snaps to it. For example, after
            // HP drops from 3.0 to 2.0 segments at speed 0.7, it waits 0.5 s, then drains for
            // about 1.4 s before snapping.
            if(Mathf.Abs(backValue - lastValue) < 0.05f)
            {
                backValue = lastValue;
                return;
            }
            if (Time.time > lerpStartTime)
            {
                backValue -= Time.deltaTime * LerpSpeed;
            }
        }

        void SetLerpTime()
        {
            lerpStartTime = Time.time + 0.5f;
        }

        /// <summary>
        /// Find value from uc and init max;
        /// </summary>
        protected abstract void Init();

        void CreateItem(Transform parent)
        {
            var obj = Instantiate<UIBarItem>(prefab);
            obj.transform.SetParent(parent);
            // Scale and position are reset after reparenting, so the item takes the bar's space
            // without inheriting its own transform.
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            items.Add(obj);
        }
    }

    public class UIBarHp : UIBar
    {
        /// <summary>
        /// Each segment stands for 20 HP, so 50 of 100 HP shows 2.5 of 5 segments.
        /// </summary>
        const float threshold = 20f;

        [SerializeField]
        private GameObject lowHpFx;

        protected override float Value
        {
            get { return uc.CurrentHP / threshold; }
        }

        protected override float Max
        {
            get { return uc.HPMAX / threshold; }
        }

        protected override float LerpSpeed { get { return 0.7f; } }

        protected override void Init()
        { }

        private void LateUpdate()
        {
            if (!uc) { return; }
            // The low-HP effect shows while less than one segment remains, which means below 20
            // HP.
            lowHpFx.SetActive(Value < 1);
        }
    }
    public class UIBarRoll : UIBar
    {
        PlayerRollController roll;


        protected override float Value
        {
            get { return roll.CurRollCount; }
        }

        protected override float Max
        {
            get { return roll.RollMax; }
        }

        /// <summary>
        /// A fast drain, so a spent roll charge empties almost at once.
        /// </summary>
        protected override float LerpSpeed { get { return 10f; } }

        protected override void Init()
        {
            // roll is read only after Init, because Update waits for initialization.
            roll = uc.GetComponent<PlayerRollController>();
        }
    }
}
