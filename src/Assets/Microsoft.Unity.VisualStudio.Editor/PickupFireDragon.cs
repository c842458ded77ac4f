/*
 * Held flamethrower item. Pressing shows the aim guide line, spawns a flame under the holder and
 * starts a coroutine that drains Count and turns the flame toward the aim. Releasing, cancelling
 * or disabled input tears this down. The drain rate makes the starting count last
 * fullAmountDuration seconds of holding, and _lastCo, _PrefabInstance, consumeSum and doUpdate
 * carry state between press, release and the coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mivador;
using UnityEngine;
using SeldaVan;
using SCBInput;
using LORVIRAUtility;
using SCBUtility;
namespace NorviLor {
    public class PickupFireDragon : PickUpCommonItems
    {
        public float fullAmountDuration = 4f;
        private float consumePerSec;
        private float consumeSum;
        private bool doUpdate = true;
        private Coroutine _lastCo;
        private void Start()
        {
            // With an original count of 20 and 4 s, 5 units drain per second.
            consumePerSec = ItemCountOrg / fullAmountDuration;
            consumeSum = 0;
        }

        public override bool OnConsumeBtnDown()
        {
            // Sets the rate here if it is still zero when the button is pressed.
            if (Mathf.Approximately(consumePerSec, 0))
            {
                consumePerSec = ItemCountOrg / fullAmountDuration;
            }

            Mgr.UC.UnitMoveSpeedScale = UnitCanMove ? 1.0f : 0.0f;
            Mgr.UC.SustainedActionName = SustainedAction;
            Mgr.UC.SustainedActionLoop = SustainedActionLoop;

            _guideLine = Mgr.UC.GetComponentInChildren<PlayerAimGuideLine>(true);
            _guideLine.Show (true, 0.0f, 0.0f);
            _guideLine.ShowAccum (false, 1.0f);

            // Reuses the instance if it survives from an earlier press, placing it 0.1 above the
            // holder's origin.
            if (!_PrefabInstance)
            {
                var obj = GameObject.Instantiate(PrefabGameObject);
                if (ChildOfCastingUnit)
                    obj.transform.SetParent(Mgr.UC.transform);

                obj.transform.SetParent(Mgr.UC.transform);
                obj.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);
                _PrefabInstance = obj;
            }
            doUpdate = true;
           // The coroutine runs on the shared CoroutineUtil rather than on this item, so it is
           // stopped explicitly through _lastCo.
           _lastCo =  CoroutineUtil.shared.StartCoroutine(CoUpdate());
            return false;
        }

        public override bool OnConsumeBtnCancel()
        {
            return OnConsumeBtnUp();
        }

        public override bool OnConsumeBtnUp()
        {

            Mgr.UC.UnitMoveSpeedScale = 1.0f;
            Mgr.UC.SustainedActionName = String.Empty;
            Mgr.UC.SustainedActionLoop = false;
            if(_lastCo != null){
                                CoroutineUtil.shared.StopCoroutine(_lastCo);
                                _lastCo = null;
                }

            consumeSum = 0;
            if (_guideLine != null)
            {
                _guideLine.Show (false, 0.0f, 0.0f);
                _guideLine.ShowAccum (false, 1.0f);
            }
            if (_PrefabInstance != null)
            {
                // Break link between particle system and prefeb
                // Wait until particle system's gone then destroy the link
                foreach(var system in _PrefabInstance.GetComponentsInChildren<ParticleSystem>()){
                    system.transform.SetParent(null);
                    system.Stop();
                    // The particles get 3 s to fade, while the instance itself is destroyed just
                    // below.
                    Destroy(system.gameObject, 3.0f);
                }
            }
            GameObject.Destroy(_PrefabInstance);
            return true;
        }

        /// <summary>
        /// Each frame adds deltaTime × rate to consumeSum. Once the sum passes 1, its whole part is
        /// taken from Count and the fraction is discarded. At 5 per second and 60 fps a frame adds
        /// about 0.083, so the 13th frame reaches about 1.08 and removes 1.
        /// </summary>
        IEnumerator CoUpdate()
        {
            if (_guideLine == null)
                yield break;
            while(doUpdate)
            {
                consumeSum += Time.deltaTime * consumePerSec;
                if(consumeSum > 1)
                {
                    this.Count -= (int)consumeSum;
                    consumeSum = 0;
                    // Emptying stops the flames and the loop, but movement, sustained action and
                    // the guide line stay as they are until OnConsumeBtnUp runs.
                    if(this.Count <= 0){
                        this.Count = 0;
                        // Break link between particle system and prefeb
                        // Wait until particle system's gone then destroy the link
                        foreach(var system in _PrefabInstance.GetComponentsInChildren<ParticleSystem>()){
                            system.transform.SetParent(null);
                            system.Stop();
                            Destroy(system.gameObject, 3.0f);
                        }
                        doUpdate = false;
                    }

                }

                // Ends the loop if the flame instance was destroyed, for example by a release or
                // by OnDestroy.
                if(!_PrefabInstance)
                    yield break;
                // Turns the flame to follow the guide line's aim, offset by 90 degrees.
                _PrefabInstance.transform.localEulerAngles = new Vector3(0.0f, 0.0f, -MathUtility.AngleBetween(_guideLine.AimDirection, Vector3.right, MathUtility.AngleSignFlag.Angle360) + 90.0f);
                yield return null;

                //关闭输入的时候关闭喷火
                if(!InputMgr.shared.bEnable)
                {
                    OnConsumeBtnUp();
                }

            }
        }

        /// <summary>
        /// Destroys the flame instance along with the item so it doesn't outlive it under the
        /// holder.
        /// </summary>
        protected override void OnDestroy() {
            GameObject.Destroy (_PrefabInstance);
            base.OnDestroy();
        }
    }
}
