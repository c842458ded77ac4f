/*
 * Base for passive-skill tasks. OnStart finds the UnitController on or above the GameObject that
 * GetDefaultGameObject returns for the Unit variable, and caches it. The helpers instantiate
 * effect prefabs as children of that unit, at its local origin.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using SeldaVan;

namespace PassiveSkill
{
    public abstract class BaseAction : Action
    {
        public SharedGameObject Unit;
        protected UnitController uc;
        /// <summary>
        /// Subclasses call base.OnStart first, because uc is null until it runs and every helper
        /// dereferences it.
        /// </summary>
        public override void OnStart()
        {
            if (this.uc == null)
            {
                var go = GetDefaultGameObject(this.Unit.Value);
                // GetComponentInParent checks the GameObject itself and then its ancestors.
                this.uc = go.GetComponentInParent<UnitController>();
            }
        }
        /// <summary>
        /// This overload drops the instance and does nothing if the path loads nothing or loads
        /// something that is not a GameObject.
        /// </summary>
        protected void CreateVisualEffect(string path)
        {
            var prefab = Resources.Load(path) as GameObject;
            if (prefab != null)
            {
                var go = GameObject.Instantiate(prefab);
                go.transform.SetParent(this.uc.gameObject.transform);
                go.transform.localPosition = Vector3.zero;
            }
        }
        /// <summary>
        /// 创建特效
        /// </summary>
        public GameObject CreateVisualEffect(GameObject prefab)
        {
            // Returns null when prefab is null; otherwise returns the new child instance.
            GameObject go = null;
            if (prefab != null)
            {
                go = GameObject.Instantiate(prefab);
                go.transform.SetParent(this.uc.gameObject.transform);
                go.transform.localPosition = Vector3.zero;
            }
            return go;
        }
    }
}
