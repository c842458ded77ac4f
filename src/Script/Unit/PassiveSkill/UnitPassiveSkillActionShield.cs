/*
 * The AddShield task builds a ShieldBase with the given ID and DP points, initializes it and hands
 * it to the unit's shield manager. The shield is timed for a positive duration and permanent
 * otherwise. The RemoveShield task removes a shield by ID from the same manager.
 */
using SeldaVan;
using NorviLor;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;


namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    public class AddShield : BaseAction
    {
        public SharedString Id;
        public SharedInt Amount;
        public SharedFloat Duration;

        public override void OnStart()
        {
            base.OnStart();
            AddShield.Create(this.uc, this.Id.Value, this.Amount.Value, this.Duration.Value);
        }

        /// <summary>
        /// Static, so other code can add a shield to any unit without running the task; amount
        /// defaults to 1, and duration defaults to 0, which makes the shield permanent.
        /// </summary>
        public static void Create(UnitController unit, string id, int amount = 1, float duration = 0f)
        {
            var shield = new ShieldBase();
            shield.ID = id;
            // Duration 5 gives a shield lasting 5; a duration of 0 or below sets Permanent and
            // leaves Duration at its default.
            if (duration > 0f)
            {
                shield.Duration = duration;
                shield.Permanent = false;
            }
            else
            {
                shield.Permanent = true;
            }
            shield.DP = amount;
            shield.Init();
            unit.TheShieldMgr.AddShield(shield);
        }
    }


    public class RemoveShield : BaseAction
    {
        public SharedString Id;
        public override void OnStart()
        {
            base.OnStart();
            this.uc.TheShieldMgr.RemoveShield(Id.Value, true);
        }
    }
}
