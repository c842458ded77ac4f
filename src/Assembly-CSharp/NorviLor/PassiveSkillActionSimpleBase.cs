/*
 * Gives subclasses a minimal action lifecycle: Active records the unit and forwards to OnActive,
 * and Deactive forwards to OnDeactive. There is no duration or repeat guard, so subclasses keep
 * their own state. Helpers build property boosts for the stored unit and attach a Resources prefab
 * to a unit.
 */
using UnityEngine;
using SCB;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillActionSimpleBase : MonoBehaviour, IPassiveSkillAction
    {
        protected IPassiveSkill _skill;

        protected UnitController _uc;

        public virtual object Param { get { return null; } }

        private void Awake()
        {
            _skill = GetComponent<IPassiveSkill>();
        }

        public void Active(UnitController uc)
        {
            _uc = uc;

            OnActive(uc);
        }

        public void Deactive(UnitController uc)
        {
            OnDeactive(uc);
        }

        protected virtual void OnActive(UnitController uc) { }
        protected virtual void OnDeactive(UnitController uc) { }

        protected UnitPropBoost Create(float value)
        {
            // Reads _uc, so it must run after Active; the first child SpriteRenderer, if one
            // exists, supplies the boost icon.
            var boost = UnitPropBoost.Create(_uc, value, false);
            var sp = GetComponentInChildren<SpriteRenderer>();
            if (sp)
            {
                boost.Icon = sp.sprite;
            }
            return boost;
        }

        public GameObject CreateVisualEffect(string path, UnitController uc)
        {
            GameObject go = null;
            GameObject prefab = Resources.Load(path) as GameObject;
            // Returns null when the path loads nothing or loads something that is not a
            // GameObject.
            if (prefab != null)
            {
                go = Object.Instantiate(prefab);
                go.transform.SetParent(uc.gameObject.transform);
                go.transform.localPosition = Vector3.zero;
            }

            return go;
        }
    }
}
