/*
 * While active, each PLAYER_PICKUP message whose first argument is a WeaponBase makes that weapon
 * recast its buff with this skill's ID. An optional sfxPrefab instance is spawned at this object's
 * position for three seconds.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_WeaponRandomBuff : PassiveSkillActionBase
    {
        [SerializeField]
        GameObject sfxPrefab;

        protected override void OnActive(UnitController uc)
        {
            Mivador.Share<Mivador.MessageCenter>.shared.Register("PLAYER_PICKUP", OnWeaponPickup);
        }
        protected override void OnDeactive(UnitController uc)
        {
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PLAYER_PICKUP", OnWeaponPickup);
        }

        void OnWeaponPickup(object w, object l)
        {
            if (w == null) { return; }
            if (w is WeaponBase)
            {
                PassiveSkillBase psb = GetComponent<PassiveSkillBase>();
                (w as WeaponBase).RecastBuff(psb.ID);

                if (sfxPrefab)
                {
                    var sfx = GameObject.Instantiate(sfxPrefab, transform.position, Quaternion.identity);
                    GameObject.Destroy(sfx, 3);
                }
            }

            // The icon flashes for any non-null pickup message, whether or not it is a weapon.
            _skill?.Show(Vector3.zero);
        }
    }
}
