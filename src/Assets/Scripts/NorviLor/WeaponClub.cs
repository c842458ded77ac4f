/*
 * Club weapon whose special skill spawns its prefab at a chosen ground point. The point is the
 * cursor while the right mouse button is held. Otherwise it is an enemy found within 3 units of
 * the caster, falling back to one unit to the caster's right.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponClub : WeaponBase
    {
        public override void CastSpecialSkill(UnitController caster)
        {
            Vector3 groundPosition = caster.transform.position + Vector3.right;

            if (Input.GetMouseButton(1))
            {
                var mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                mousePosition.z = 0;
                groundPosition = mousePosition;
            }
            else
            {
                // Builds a mask that covers both enemy layers.
                int layerMask = 1 << LayerMask.NameToLayer("EnemyUnit");
                layerMask |= 1 << LayerMask.NameToLayer("EnemyUnitDefence");

                // A zero direction makes this an overlap test at the caster's position, and it
                // returns the first collider found.
                var hit = Physics2D.CircleCast(caster.transform.position, 3f, Vector2.zero, Mathf.Infinity, layerMask);
                if (hit.collider != null)
                {
                    groundPosition = hit.collider.transform.position;
                }
            }
            var attack = Instantiate(PrefabSpecialSkill);
            attack.transform.position = groundPosition;
        }
    }

}
