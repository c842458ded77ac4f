/*
 * Aims and throws boomerangs. Pressing with a nonzero Count shows the aim line and freezes the
 * owner; releasing hides the line, spawns PrefabGameObject with the aim-assisted direction and
 * records its Boomerang in a list. The item never reports UsedUp, so it stays while boomerangs are
 * in flight. OnBoomerangBreak drops a broken boomerang and removes the item from its manager once
 * Count is zero and no live boomerang remains.
 */
using UnityEngine;
using System.Collections.Generic;
using SeldaVan;
using System.Linq;

namespace NorviLor
{
    public class PickupBoomerang : ItemBase
    {
        /// <summary>
        /// 捡起时 进度条最大时间
        /// </summary>
        public float ShowTimeMax = 1.0f;
        public GameObject PrefabGameObject;
        private PlayerAimGuideLine _guideLine;

        /// <summary>
        /// Created in OnPickUp, so the consume and break methods need the item to have been picked
        /// up first.
        /// </summary>
        private List<Boomerang> boomerangs;
        public override void OnPickUp()
        {
            base.OnPickUp();
            boomerangs = new List<Boomerang>();
            this._guideLine = TriggerUnitController.GetComponentInChildren<PlayerAimGuideLine>(true);
        }

        public override bool OnConsumeBtnDown()
        {
            if (Count > 0)
            {
                _guideLine.Show(true, 0f, 0f, 20f);
                TriggerUnitController.UnitMoveSpeedScale = 0f;
            }

            return false;
        }

        public override bool OnConsumeBtnUp()
        {
            // With a Count of zero, release does nothing; the press did not freeze the unit in
            // that case, so no speed restore is needed.
            if (Count == 0)
            {
                return false;
            }

            if (this._guideLine != null)
            {
                _guideLine.Show(false, 0f, 0f, 20f);
                this.OnInstantiatePrefab();
            }
            TriggerUnitController.UnitMoveSpeedScale = 1f;
            return true;
        }

        public override bool OnConsumeBtnCancel()
        {
            // Restores speed and also clears the sustained action, although pressing only changed
            // speed.
            if (Mgr != null && Mgr.UC != null)
            {
                Mgr.UC.UnitMoveSpeedScale = 1f;
                Mgr.UC.SustainedActionName = string.Empty;
                Mgr.UC.SustainedActionLoop = false;
            }
            if (this._guideLine != null)
            {
                _guideLine.Show(false, 0f, 0f, 20f);
                _guideLine.ShowAccum(false, 1f);
            }
            return base.OnConsumeBtnCancel();
        }

        private void OnInstantiatePrefab()
        {
            GameObject topObj = GameObject.Instantiate(PrefabGameObject) as GameObject;
            topObj.transform.position = TriggerUnitController.transform.position;
            // The spawned object receives its owner and direction through IPickupCommon as in
            // PickUpCommonItems; only a prefab with a Boomerang component is tracked in the list.
            IPickupCommon pickupC = topObj.GetComponent<IPickupCommon>();
            if (pickupC != null)
            {
                pickupC.UC = TriggerUnitController;
                pickupC.UnitDirection = this._guideLine.AimAssistantDirection;
            }

            Boomerang thrown = topObj.GetComponent<Boomerang>();
            if (thrown != null)
            {
                thrown.Thrower = TriggerUnitController;
                thrown.ThrowItemDirection = this._guideLine.AimAssistantDirection;
                thrown.TheItem = this;

                boomerangs.Add(thrown);
            }
        }

        public override bool UsedUp => false;

        public void OnBoomerangBreak(Boomerang boomerang)
        {
            this.boomerangs.Remove(boomerang);
            if (Count == 0)
            {
                // Unity's null check treats destroyed boomerangs as gone, so a list that holds
                // only destroyed entries allows the item to be removed.
                if (!boomerangs.Any((m) => m != null))
                {
                    this.Mgr.RemoveITem(this);
                }
            }
        }
    }
}
