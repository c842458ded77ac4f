/*
 * Shows one player property on a status slot. Configure reads the local player's boost value for
 * the property's code and writes it as a percent or whole number, green when boosted. It stores
 * the value in Value for the backpack details and shows boost icons in the Image slots.
 */
using SeldaVan;
using NorviLor;
using UnitSpawn;
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivador;

namespace SCBUI
{
    public class UIPlayerStatus : MonoBehaviour
    {
        public enum Property
        {
            Hp, Roll, Atk, AtkSpeed, MoveSpeed, RollRecover
        }

        [SerializeField] private Property playerProperty;
        [SerializeField] private Text value;
        [SerializeField] private GridLayoutGroup layout;
        [SerializeField] private int minSize = 10, maxSize = 20;

        private List<Image> boosts;
        public float Value { get; set; }

        private void OnEnable()
        {
            // Images are cached once, inactive ones included. They are all hidden on each enable
            // so Configure shows only the current boosts.
            if (boosts == null)
                boosts = new List<Image>(layout.GetComponentsInChildren<Image>(true));
            foreach (var i in boosts) i.gameObject.SetActive(false);

            Configure();
        }

        public void Configure()
        {
            var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            // With no player, the text and Value keep their previous state.
            if (!player)
                return;

            var uc = player.GetComponent<SeldaVan.UnitController>();

            string t = string.Empty;
            string code = string.Empty;

            bool percent = true;
            float bonusByRelicBuff = 0f;

            switch (playerProperty)
            {
                case Property.Hp:
                    percent = false;
                    code = "IncreaseHpMax";
                    break;

                case Property.Roll:
                    percent = false;
                    code = "IncreaseRollMax";
                    break;

                case Property.Atk:
                    code = "IncreaseBaseDamage";
                    break;

                case Property.AtkSpeed:
                    code = "IncreaseAttackSpeed";
                    // Attack speed adds the relic ratio sum. Example: a raw value of 0.1 plus 0.15
                    // from relics shows as 25 percent.
                    bonusByRelicBuff = GetAtkIncreaseByRelics(uc);
                    break;

                case Property.MoveSpeed:
                    code = "IncreaseMoveSpeed";
                    break;

                case Property.RollRecover:
                    code = "IncreaseRollIncSpeed";
                    break;
            }

            // t is still empty here, so this runs for every property, since each one sets a code.
            if (string.IsNullOrEmpty(t) && !string.IsNullOrEmpty(code))
            {
                bool isBoosted;
                var raw = uc.GetBoostProperty(code, out isBoosted);
                raw += bonusByRelicBuff;

                if (isBoosted)
                {
                    // Hp and Roll use F0, so 2 prints as +2.
                    t = percent ? $"<color=#00FF00FF>+{raw:P0}</color>" : $"<color=#00FF00FF>+{raw:F0}</color>";
				}
                else
                {
                    t = string.Format(percent ? "{0:P0}" : "{0:F0}", raw);
                }
                this.Value = raw;
            }

            value.text = t;

            if (string.IsNullOrEmpty(code))
                return;

            var icons = uc.GetBoostIcons(code);
            // With no icons, every slot stays hidden.
            if (!icons.Any())
                return;
            UpdateBoost(icons);
        }

        private void UpdateBoost(IEnumerable<Sprite> icons)
        {
            if (boosts == null)
                return;
            // Stops at whichever runs out first, icons or slots, so extra icons are not shown.
            for (int i = 0; i < icons.Count() && i < boosts.Count; i++)
            {
                boosts[i].sprite = icons.ElementAt(i);
                boosts[i].gameObject.SetActive(true);
            }
        }

        private float GetAtkIncreaseByRelics(SeldaVan.UnitController uc)
        {
            // Sums GetRatio over each IncreaseDamages entry; an empty list gives 0.
            return uc.ThePassiveSkillMgr.IncreaseDamages.Sum(m => m.GetRatio(uc));
        }
    }
}
