/*
 * Shows a weapon on a display object and trades it with the local player's weapon. SetWeapon
 * spawns a copy of the given prefab and plays an effect at the anchor. ChangePlayerWeapon swaps
 * the stored weapon for the player's and spawns light at the player. Both copy the stored weapon's
 * sprite onto this object's renderer and hide that weapon one frame later through CoDisableWeapon.
 */
using System.Collections;
using UnitSpawn;
using UnityEngine;
using Mivador;
using SeldaVan;
using NorviLor;

namespace LordeTo
{
    public class SwapWeapon : MonoBehaviour
    {
        [SerializeField] Animation anchor;
        [SerializeField] GameObject fx;
        [SerializeField] GameObject holylight;

        WeaponBase prefab;
        WeaponBase weapon;

        public void SetWeapon(WeaponBase prefab)
        {
            weapon = Instantiate(prefab);
            UpdatePrefab(prefab);
            StartCoroutine(CoDisableWeapon());

            var item = Instantiate(fx, anchor.transform);
            item.transform.localPosition = Vector3.zero;
            anchor.Play();
        }

        IEnumerator CoDisableWeapon()
        {
            yield return null;
            weapon.gameObject.SetActive(false);
        }

        public void ChangePlayerWeapon()
        {
            var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            // Does nothing when no unit exists for the local client index.
            if (!player) return;

            var control = player.GetComponent<UnitController>();
            // Exchange hands back the player's previous weapon, which is then parented here and
            // shown as the new display weapon.
            var item = control.Weapons.Exchange(weapon) as WeaponBase;
            item.transform.SetParent(transform);
            UpdatePrefab(item);
            weapon = item;
            weapon.transform.parent = transform;
            StartCoroutine(CoDisableWeapon());

            Instantiate(holylight, player.transform.position, Quaternion.identity);
        }

        void UpdatePrefab(WeaponBase weapon)
        {
            // Only the sprite is copied, and only when both renderers exist; the prefab field is
            // updated either way.
            var render = GetComponentInChildren<SpriteRenderer>();
            var next = weapon.GetComponentInChildren<SpriteRenderer>();
            if (render && next)
            {
                render.sprite = next.sprite;
            }
            this.prefab = weapon;
        }
    }
}
