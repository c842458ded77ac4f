/*
 * Sword pair built from two single weapons: it keeps both icons, averages their damage ranges and
 * draws a random subset of their extra buffs. The buff boost and the extra-buff count are static,
 * so every dual-wielding instance shares them. On hit, it can knock the target back during a duel
 * pursuit and always posts its hit sound.
 */
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponDualWielding : WeaponBase
    {
        /// <summary>
        /// Must hold a value before CombineSingleSwords2DualWielding runs. Reading .Value on a null
        /// int? throws InvalidOperationException.
        /// </summary>
        public static int? ExtraBuffCount { get; set; }
        public static float Percent { get; set; } 
        public override float BuffBoost { get { return Percent;  } }

        Sprite icon1;
        Sprite icon2;
        public override Sprite Icon { get { return icon1;  } }
        public override Sprite Icon2 { get { return icon2; } }

        protected override void Awake() { }

        public void CombineSingleSwords2DualWielding(WeaponBase w1, WeaponBase w2)
        {
            if (w1 == null || w2 == null) { return; }

            icon1 = w1.Icon;
            icon2 = w2.Icon;

            // Integer division rounds down, so damage minimums of 3 and 6 become 4.
            DamageMin = (w1.DamageMin + w2.DamageMin) / 2;
            DamageMax = (w1.DamageMax + w2.DamageMax) / 2;
            // Removes any earlier buffs so that combining again does not stack them.
            _weaponBuffs.Clear();

            CombineExtraBuffs(w1.ExtraBuffs, w2.ExtraBuffs, ExtraBuffCount.Value);
        }
        private void CombineExtraBuffs(IList<IBuff> w1, IList<IBuff> w2, int count)
        {
            if (count <= 0) { return; }
            // Union drops buffs that are equal in both lists before the random pick. A count of
            // zero or less adds nothing.
            _weaponBuffs.AddRange(w1.Union(w2).TakeRandom(count));
        }

        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            base.OnHitTarget(targetUC, source);

            if (UC.GetUnitProperty("PLAYER_DUEL_PURSUE", 0) > 0.5f)
            {
                KnockBackUnit.KnockBack(source, targetUC, 0.5f, 0.1f, false);
            }

            PostHitEvent("Play_Weapon_HandSword_hit", source);
        }
    }

}
