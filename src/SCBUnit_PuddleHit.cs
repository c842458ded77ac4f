/*
 * Puddle whose state changes with the element of whatever hits it. UnderAttack reads the
 * attacker's current weapon buffs, using its reference unit when there is one, and any
 * Utility_BuffBase on the hitting object. Ice freezes the puddle; while frozen, only fire melts
 * it. Poison and electricity swap the water for their own visual and damage children. Update turns
 * off visuals whose damage child has gone inactive and brings the water back when no state is
 * showing. SetupVariables can bind those children by name.
 */
using LordeTo;
using SCBUtility;
using NorviLor;
using System;
using System.Linq;
using UnityEngine;

namespace SeldaVan
{

    public class PuddleHit : UnitHit
    {
        [SerializeField]
        private GameObject water, ice, iceDamage, electric, electricDamage, poison, poisonDamage;

        /// <summary>
        /// True between Freeze and Melt; it stops either one from running twice in a row.
        /// </summary>
        private bool frozen;

        protected override void Awake()
        {
            
            // water layer means initially enabled
            if (water)
                water.layer = 0;

            // Sets only the unit controller here instead of calling base Awake.
            _uc = GetComponentInParent<UnitController>();
        }
        public override void UnderAttack(GameObject otherGo)
        {
            UnitController ouc = null; //other unit controller
            if (otherGo != null)
                ouc = otherGo.GetComponentInParent<UnitController>();

            // When the hitter has a reference unit, that unit's current weapon supplies the buffs.
            if (ouc != null && ouc.ReferenceUnitController != null)
                ouc = ouc.ReferenceUnitController;

            // Null when there is no unit or no current weapon. Every buff test below checks it for
            // null first.
            var buffs = ((ouc != null && ouc.Weapons.CurWeapon() != null) ? (ouc.Weapons.CurWeapon() as WeaponBase).WeaponBuffs : null);

            if (frozen)
            {
                if (otherGo.GetComponent<IFireRaiser>() != null)
                {
                    // Melting does not return, so the same hit still goes through the ice, poison
                    // and electricity checks below.
                    Melt();
                }
                else if (buffs != null && buffs.Any(m => m.BuffType == BuffMgr.BuffEnum.FIRE))
                {
                    Melt();
                }
                else
                {
                    return;//如果被冰凍，又不是被Fire，就沒有後續反會
                }
            }

            // Ice has priority: an ice hit freezes the puddle even when the weapon also carries
            // poison or electricity.
            if(buffs != null && buffs.Any(m => m.BuffType == BuffMgr.BuffEnum.ICE))
            {
                Freeze();
            }
            else if (otherGo.GetComponent<IFreezing>() != null)
            {
                Freeze();
            }
            else
			{
				Utility_BuffBase buff = otherGo.GetComponent<Utility_BuffBase>();
				if (buff != null && buff.BuffType == BuffMgr.BuffEnum.ICE)
				{
					Freeze();
				}
				else
				{   //毒
					// Poison and electricity are tested independently, so a hit carrying both
					// turns on both.
					if((buffs != null && buffs.Any(m => m.BuffType == BuffMgr.BuffEnum.POISON)) ||
						(buff != null && buff.BuffType == BuffMgr.BuffEnum.POISON))
					{
                        EnableWater(false);
						poison.SetActive(true);
						poisonDamage.SetActive(true);
                        // The sound started here is stopped by Stop_IN_ZD, both in Update after
                        // the poison damage child goes inactive and in OnDestroy.
                        AkSoundEngine.PostEvent("Play_IN_ZD", gameObject);
                    }

                    //電
                    if ((buffs != null && buffs.Any(m => m.BuffType == BuffMgr.BuffEnum.ELECTRICITY)) ||
						(buff != null && buff.BuffType == BuffMgr.BuffEnum.ELECTRICITY))
					{
                        EnableWater(false);
						electric.SetActive(true);
						electricDamage.SetActive(true);
                    }
				}
			}
        }

        private void Freeze()
        {
            if (frozen)
                return;

            frozen = true;
            
            var snow = ice.GetComponent<LordeTo.ElementParticles>();
            // This state swap runs after the ice flash when the ice has ElementParticles,
            // otherwise at once. It clears poison and electricity so that ice replaces them.
            Action postAction = () => {
                EnableWater(false);
                iceDamage.SetActive(true);
                poison.SetActive(false);
                poisonDamage.SetActive(false);
                electric.SetActive(false);
                electricDamage.SetActive(false);
            };

            if (snow != null)
                snow.FlashWhite(postAction);
            else
                postAction();

            // The ice object is activated here however long the flash takes before postAction
            // runs.
            ice.SetActive(true);
        }

        private void Melt()
        {
            if (!frozen)
                return;

            frozen = false;

            var snow = ice.GetComponent<LordeTo.ElementParticles>();
            Action postAction = () => {
                EnableWater(true); ice.SetActive(false);
            };

            if (snow != null)
                snow.FlashWhite(postAction);
            else
                postAction();

            // Ice damage stops at once, while the water returning and the ice hiding wait for the
            // flash.
            iceDamage.SetActive(false);
        }

        private void EnableWater(bool enable)
        {
            water.SetActive(enable);
        }

        /// <summary>
        /// Binds the seven state children by exact name. Children with other names are ignored, and
        /// a child that is not found leaves its field unchanged. It also makes the puddle immune to
        /// poison and fixes its hit offset far to the right.
        /// </summary>
        public void SetupVariables()
        {
 
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = transform.GetChild(i);
                switch (child.name)
                {
                    case "puddle_water": water = child.gameObject; break;
                    case "puddle_frozen": ice = child.gameObject; break;
                    case "ice_Damage": iceDamage = child.gameObject; break;
                    case "puddle_poison": poison = child.gameObject; break;
                    case "poison_Damage": poisonDamage = child.gameObject; break;
                    case "spark": electric = child.gameObject; break;
                    case "electric_Damage": electricDamage = child.gameObject; break;
                }
            }

            BuffMgr buffMgr = GetComponent<BuffMgr>();
            if (buffMgr && !buffMgr.Immune.Contains(BuffMgr.BuffEnum.POISON))
                buffMgr.Immune.Add(BuffMgr.BuffEnum.POISON);

            CustomOffset = true; // always place at the same spot
            Offset = Vector3.right * 999999;
        }

        void Update() {
            // turn off unused prefab
            if (!electricDamage.activeSelf && electric.activeSelf)
                electric.SetActive(false);
            
            // The fade and stop-sound calls repeat every frame while the poison visual stays
            // active after its damage child has turned off.
            if (!poisonDamage.activeSelf && poison.activeSelf) {
                ElementParticles pp = poison.GetComponent<ElementParticles>();
                if (pp)
                    pp.FadeOut();

                // on update sound
                AkSoundEngine.PostEvent("Stop_IN_ZD", gameObject);
            }

            // enable water if anything off
            if (ice.activeSelf == false && poison.activeSelf == false && electric.activeSelf == false && water.activeSelf == false) {
                // Water returns only when ice, poison, electricity and water are all inactive, for
                // example after the electricity visual is turned off above with no other state
                // showing.
                EnableWater(true);
            }
        }

        void OnDestroy()
        {
            AkSoundEngine.PostEvent("Stop_IN_ZD", gameObject);
        }
    }
}
