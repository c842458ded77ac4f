/*
 * Lets several sources reduce one unit property while only the strongest reduction applies. Per
 * unit, it keeps a source-to-reduction map and the one UnitPropBoost it installed. Every change
 * goes through Apply, which removes that boost and installs a new one holding the negated largest
 * reduction. Removal by collider can wait Delay seconds on a shared coroutine runner, while
 * removing a whole source applies at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 多个来源共同影响的单位属性 (如多滩油同时减速)
    /// 同一单位只受最强的一个来源影响, 所有来源离开后 (经过 Delay 秒) 才恢复
    /// </summary>
    public class SharedUnitProp
    {
        private readonly string _key;
        private readonly float _defaultValue;
        private readonly Dictionary<UnitController, Dictionary<Object, float>> _sources = new Dictionary<UnitController, Dictionary<Object, float>>();
        private readonly Dictionary<UnitController, UnitPropBoost> _boosts = new Dictionary<UnitController, UnitPropBoost>();

        /// <summary>
        /// 来源离开后效果的延续时间
        /// </summary>
        public float Delay { get; set; }

        public SharedUnitProp(string key, float defaultValue)
        {
            _key = key;
            _defaultValue = defaultValue;
        }

        /// <summary>
        /// source 对 other 所属单位降低 reduction
        /// </summary>
        public void Add(Collider2D other, Object source, float reduction)
        {
            // Entries are keyed by the unit found in the collider's parents, so several colliders
            // of one unit share one map, and adding the same source again replaces its reduction.
            var uc = other ? other.GetComponentInParent<UnitController>() : null;
            if (!uc)
            {
                return;
            }
            if (!_sources.TryGetValue(uc, out var set))
            {
                set = new Dictionary<Object, float>();
                _sources.Add(uc, set);
            }
            set[source] = reduction;
            Apply(uc);
        }

        public void Remove(Collider2D other, Object source)
        {
            var uc = other ? other.GetComponentInParent<UnitController>() : null;
            if (!uc || !_sources.TryGetValue(uc, out var set) || !set.Remove(source))
            {
                return;
            }
            if (Delay > 0f)
            {
                // The unit keeps its old value until the coroutine runs Apply, which then
                // recomputes from whatever the map holds at that moment.
                Singleton<CoroutineUtil>.shared.StartCoroutine(CoApply(uc, Delay));
            }
            else
            {
                Apply(uc);
            }
        }

        /// <summary>
        /// 移除 source 对所有单位的影响 (来源被销毁)
        /// </summary>
        public void Remove(Object source)
        {
            // Keys are copied first because Apply may remove a destroyed unit from the dictionary
            // during the loop.
            foreach (var uc in _sources.Keys.ToList())
            {
                if (_sources[uc].Remove(source))
                {
                    Apply(uc);
                }
            }
        }

        private IEnumerator CoApply(UnitController uc, float delay)
        {
            yield return new WaitForSeconds(delay);
            Apply(uc);
        }

        private void Apply(UnitController uc)
        {
            _sources.TryGetValue(uc, out var set);
            // Sources that Unity has destroyed compare equal to null and are dropped before the
            // maximum is taken.
            set?.Keys.Where(m => m == null).ToList().ForEach(m => set.Remove(m));
            // Example: reductions 0.2 and 0.5 give -0.5, and no sources give the default value.
            var value = set != null && set.Count > 0 ? -set.Values.Max() : _defaultValue;

            if (_boosts.TryGetValue(uc, out var boost))
            {
                if (uc)
                {
                    uc.RemoveProperty(_key, boost.Id);
                }
                _boosts.Remove(uc);
            }
            // A destroyed unit loses its source entry here, after its boost record was dropped.
            if (!uc)
            {
                _sources.Remove(uc);
                return;
            }
            // A value of about zero installs no boost, so a default of 0 simply clears the effect.
            if (!Mathf.Approximately(value, 0f))
            {
                boost = UnitPropBoost.Create(uc, value, true);
                uc.AddProperty(_key, boost);
                _boosts[uc] = boost;
            }
        }
    }
}
