/*
 * Singleton that finds every concrete, non-generic IBuff class by reflection and keeps one
 * prototype instance of each. AddRandomProperties draws distinct buff types that are allowed for a
 * grade. CreateBuff copies a prototype, sets its grade and applies the configured data.
 * FindPrototype looks up a cached prototype by type and grade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class WeaponPropertiesActivator : Singleton<WeaponPropertiesActivator>
    {
        private WeaponPropertiesActivator()
        {
        }

        private List<IBuff> _cache = new List<IBuff>();

        public IEnumerable<IBuff> AllBuffs
        {
            get { return _cache; }
        }

        protected override void InitDataAfterInstance()
        {
            Type struct_type = typeof(IBuff);
            // Each type needs a public parameterless constructor, because Activator.CreateInstance
            // is called on it.
            var list = Assembly.GetExecutingAssembly().GetTypes()
                .Where(m => m.GetInterfaces().Contains(struct_type) && m.IsClass && !m.IsAbstract && !m.IsGenericType)
                .Select(m => Activator.CreateInstance(m) as IBuff)
                .ToList();
            if (list != null && list.Count > 0)
            {
                _cache.AddRange(list);
            }
        }

        private List<WeaponGradeEnum> _ListGrade = new List<WeaponGradeEnum>();

        /// <summary>
        /// Filled lazily on first use. It holds every grade value except the first declared one.
        /// </summary>
        private void InitGradeList()
        {
            foreach (WeaponGradeEnum g in Enum.GetValues(typeof(WeaponGradeEnum)))
            {
                _ListGrade.Add(g);
            }
            _ListGrade.RemoveAt(0);
        }

        /// <summary>
        /// Returns null when buff config is missing or no type qualifies, and otherwise a list that
        /// may be shorter than count. A buff qualifies when its MinGrade is set and at most
        /// GradeLE, and its type is not already in OrgList.
        /// </summary>
        public List<IBuff> AddRandomProperties(WeaponGradeEnum GradeLE, int count, List<IBuff> OrgList = null)
        {
            if (!WeaponDataProviderMgr.shared.BuffConfigured)
            {
                Debug.LogError("Weapon Buff NOT configured!");
                return null;
            }

            var matches = _cache.FindAll(e => e.MinGrade != WeaponGradeEnum.WEAPON_NONE && e.MinGrade <= GradeLE &&
                                              (OrgList == null || !OrgList.Exists(w => w.GetType() == e.GetType())));
            if (matches == null || matches.Count == 0) { return null; }

            if (_ListGrade.Count == 0)
            {
                InitGradeList();
            }
            var results = new List<IBuff>();
            // Picks without replacement, so each type appears at most once. Asking for 3 with 2
            // matches yields at most 2, and a draw that returns a null buff still uses up one of
            // the count.
            while (count > 0 && matches.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, matches.Count);
                var prototype = matches[index];
                var buff = CreateBuff(prototype, GradeLE);
                if (buff != null) { results.Add(buff); }
                matches.RemoveAt(index);
                count--;
            }
            return results;
        }

        public IBuff FindPrototype(Type type, WeaponGradeEnum grade)
        {
            return _cache.Find(e => e.GetType() == type && e.Grade == grade);
        }

        public IBuff CreateBuff(IBuff prototype, WeaponGradeEnum grade)
        {
            // The copy is then treated as BuffProperties for Awake.
            var copy = prototype.ShallowCopy();
            if (copy != null)
            {
                copy.Grade = grade;
                ApplyBuffConfig(copy);
                (copy as BuffProperties).Awake();
            }
            return copy;
        }

        /// <summary>
        /// Returns early when no config exists for the type and grade. It looks only at private
        /// instance fields declared on the buff's own type, and handles just the first field named
        /// _data.
        /// </summary>
        private void ApplyBuffConfig(IBuff buff)
        {
            var type = buff.GetType();
            IDictionary<string, string> cfg;
            if (!WeaponDataProviderMgr.shared.GetBuffConfig(type, buff.Grade, out cfg))
            {
                return;
            }
            var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var fi in fields)
            {
                if (fi.Name.Equals("_data"))
                {
                    GameObject go = null;
                    object val = fi.GetValue(buff);
                    if (val == null)
                    {
                        // A temporary GameObject hosts a component of the field's type so the
                        // provider can fill its values for the grade. The GameObject is destroyed
                        // right after.
                        go = new GameObject();
                        val = go.AddComponent(fi.FieldType);
                        WeaponDataProviderMgr.shared.UpdateBuffValue(val as BuffDataMonobehaviour, buff.Grade);
                    }
                    UnityEngine.Object.Destroy(go);
                    return;
                }
            }
        }

    }
}
