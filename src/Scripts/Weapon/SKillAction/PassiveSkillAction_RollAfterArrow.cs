/*
 * Refunds half a roll's cost when the player rolls away from the facing of a recent bow attack.
 * OnShootArrow records the time and facing of each PLAYER_ATTACK made with a Bow. OnPlayerRoll
 * then checks that the roll starts within Duration seconds and that the current facing points away
 * from the recorded one.
 */
using UnityEngine;
using SeldaVan;
using Mivador;
using LORVIRAUtility;
using SCBUtility;

namespace NorviLor
{
    public class PassiveSkillAction_RollAfterArrow : PassiveSkillActionBase
    {
        [Header("技能持续时间")]
        public float Duration = 0.5f;

        UnitController owner;
        PlayerRollController roll;
        float attackTime;
        UnitOrientation attackOrientation;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            roll = uc.GetComponent<PlayerRollController>();
            MessageCenter.shared.Register("BeginRoll", OnPlayerRoll);
            MessageCenter.shared.Register("PLAYER_ATTACK", OnShootArrow);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("BeginRoll", OnPlayerRoll);
            MessageCenter.shared.UnRegister("PLAYER_ATTACK", OnShootArrow);
        }

        void OnPlayerRoll(object w, object l)
        {
            // attackTime starts at 0, so before any bow shot this holds only during the first
            // Duration seconds of play.
            if (Time.time - attackTime < Duration)
            {
                Vector2 curOrientation = UnitUtility.Oritation2Direction(owner.Orientation);
                Vector2 attOrientation = UnitUtility.Oritation2Direction(attackOrientation);

                // A negative dot product means the facings are more than 90 degrees apart. If they
                // map to (1,0) and (-1,0), the product is -1 and qualifies; perpendicular facings
                // give 0 and do not.
                if (Vector2.Dot(curOrientation,attOrientation)<0)
                {
                    // Example: a roll cost of 1 refunds 0.5, capped at RollMax.
                    roll.CurRollCount = Mathf.Min(roll.CurRollCount + roll.RollCost * 0.5f, roll.RollMax);
                }        
            }
        }
        void OnShootArrow(object w, object l)
        {
            if (owner.Weapons.CurWeapon().CategoryName.Equals("Bow"))
            {
                attackTime = Time.time;
                attackOrientation = owner.Orientation;
            }
        }
    }
}
