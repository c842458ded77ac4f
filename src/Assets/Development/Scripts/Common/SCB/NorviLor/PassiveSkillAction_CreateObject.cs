/*
 * On activation, spawns prefab at the owner's position plus Offset and shows the skill there. The
 * copy is not parented, so it stays where it was spawned.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_CreateObject : PassiveSkillActionBase
    {
        public GameObject prefab;
        public Vector3 Offset;
        public float Delay;
        protected override void OnActive(UnitController uc)
        {
            var obj = Instantiate(prefab);
            var targetPos = (uc.gameObject.transform.position + Offset);
            obj.transform.position = targetPos;
            _skill?.Show(targetPos);
        }
    }
}
