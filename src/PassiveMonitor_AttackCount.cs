/*
 * Counts the triggers from Msg and runs the actions only on every Count-th one. Only triggers
 * whose current weapon category is contained in WeaponCategoryName are counted.
 */
namespace NorviLor
{
    public class PassiveSkillMonitor_DamageCount : PassiveSkillMsgMonitorBase
    {
        public string WeaponCategoryName;
        public int Count;

        int _count;

        protected override void TriggerActions()
        {
            bool isSameName = string.IsNullOrEmpty(WeaponCategoryName);
            try
            {
                if (!isSameName)
                    isSameName = WeaponCategoryName.Contains(_UC.Weapons.CurWeapon().CategoryName);
            }
            catch
            {
            }

            if (!isSameName)
                return;

            // With Count 3, the first two matching triggers return, and the third resets the
            // counter and runs the actions; a Count of 1 or less runs them every time.
            if (++_count < Count)
                return;

            _count = 0;
            base.TriggerActions();
        }
    }
}
