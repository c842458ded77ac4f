/*
 * Caches buff data components per buff type and weapon grade, with their values filled in from the
 * weapon data manager's loaded buff configs. GetValue builds a throwaway GameObject and adds the
 * requested component to it. It then either refreshes that component on every call (dynamic buffs)
 * or returns the instance cached for that grade. AddValue registers components that were already
 * built under a key the caller gives, and GetBuffs flattens the whole cache by grade. Both
 * AddValue and the static branch of GetValue go through UpdateBuffValue, so values come from
 * configs only once InitBuffConfig has run.
 */
using System.Collections;
using System.Collections.Generic;
using Mivador;
using System.Linq;
using NorviLor;

namespace SeldaVan {
    public class BuffDataProviderMgr : Singleton<BuffDataProviderMgr> {
        /// <summary>
        /// The outer key is either the full type name built by GetValue or the key passed to
        /// AddValue. The inner map holds one instance per grade, and a later addition replaces an
        /// earlier one.
        /// </summary>
        private Dictionary<string, Dictionary<WeaponGradeEnum, BuffDataMonobehaviour>> _cache = new Dictionary<string, Dictionary<WeaponGradeEnum, BuffDataMonobehaviour>>();

        private BuffDataProviderMgr() { }

        public T GetValue<T>(WeaponGradeEnum grade) where T : BuffDataMonobehaviour {
            // Converting typeof(T) to a string gives the full type name, namespace included, and
            // that name becomes the cache key.
            var strClassName = typeof(T) + "";
            if (string.IsNullOrEmpty(strClassName)) {
                return null;
            }

            Dictionary<WeaponGradeEnum, BuffDataMonobehaviour> dict = null;
            if (_cache.TryGetValue(strClassName, out dict) == false) {
                dict = new Dictionary<WeaponGradeEnum, BuffDataMonobehaviour>();
                _cache[strClassName] = dict;
            }

            // A fresh component is always created first so that the DynamicBuff flag of T can be
            // read. On a cache hit this instance is dropped and the cached one is returned
            // instead.
            BuffDataMonobehaviour each = null;
            var root = new UnityEngine.GameObject();
            each = root.AddComponent<T>();
            each.Grade = grade;
            // Dynamic buffs get config values applied to the fresh instance on every call and are
            // never stored in the cache.
            if (each.DynamicBuff) {
                Singleton<WeaponDataProviderMgr>.shared.UpdateBuffValue(each);
            }
            else if (dict.TryGetValue(grade, out each) == false) {
                each = root.AddComponent<T>();
                each.Grade = grade;
                Singleton<WeaponDataProviderMgr>.shared.UpdateBuffValue(each);
                dict[grade] = each;
            }

            // Unity carries out Object.Destroy after the current update loop rather than
            // immediately, so the root and every component added to it go together then.
            UnityEngine.Object.Destroy(root);
            return each as T;
        }

        /// <summary>
        /// A null or empty key is ignored. Otherwise the value gets its config values applied
        /// before it is stored, replacing any entry already held for that key and grade.
        /// </summary>
        public void AddValue(string key, WeaponGradeEnum grade, BuffDataMonobehaviour value) {
            if (string.IsNullOrEmpty(key)) {
                return;
            }

            Singleton<WeaponDataProviderMgr>.shared.UpdateBuffValue(value);

            Dictionary<WeaponGradeEnum, BuffDataMonobehaviour> dict = null;
            if (_cache.TryGetValue(key, out dict) == false) {
                dict = new Dictionary<WeaponGradeEnum, BuffDataMonobehaviour>();
                _cache[key] = dict;
            }

            dict[grade] = value;
        }

        public IEnumerable<BuffDataMonobehaviour> GetBuffs(WeaponGradeEnum grade) {
            return GetBuffs(m => m == grade);
        }

        /// <summary>
        /// LINQ defers this query, so the results reflect the cache at the moment they are
        /// enumerated.
        /// </summary>
        public IEnumerable<BuffDataMonobehaviour> GetBuffs(System.Func<WeaponGradeEnum, bool> filter) {
            return _cache.Values.SelectMany(m => m).Where(m => filter(m.Key)).Select(m => m.Value);
        }
    }
}
