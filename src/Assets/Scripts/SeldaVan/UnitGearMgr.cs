/*
 * Keeps at most one equipped Gear per GearType for a unit. When a new piece of an occupied type is
 * added, the old piece is dropped at the unit's position. Random gear can also be built from a
 * weapon grade by loading a prefab by name. OnGUI draws the descriptions of the equipped gear in
 * an immediate-mode strip. UC must be set before Add replaces gear, since the dropped piece is
 * placed at UC's position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordeTo;
using NorviLor;
using UnityEngine;

namespace SeldaVan
{
    public class UnitGearMgr
    {
        public UnitController UC;
        Dictionary<GearType, Gear> map;

        public UnitGearMgr()
        {
            // Capacity is the number of GearType values, one slot per type.
            map = new Dictionary<GearType, Gear>(Enum.GetValues(typeof(GearType)).Length);
        }

        public void Add(Gear gear)
        {
            if(map.ContainsKey(gear.Type))
            {
                // The old piece gets OnDropOff, is moved under the current Area (or to the scene
                // root when there is none), placed at the unit and shown again.
                map[gear.Type].OnDropOff();
                var g = map[gear.Type];
                if(Area.Current == null)
                {
                    g.transform.SetParent(null);
                }
                else
                {
                    g.transform.SetParent(Area.Current.transform);
                }
                
                g.transform.position = UC.gameObject.transform.position;
                g.gameObject.SetActive(true);
            }
            gear.Mgr = this;
            map[gear.Type] = gear;
        }

        public static GameObject GenerateGear(WeaponGradeEnum grade)
        {
            // Grade 1 maps to tier 0, and the tier is clamped to 0 to 3, so grade 6 also gives 3.
            int wpGrade = Mathf.Clamp((int) grade - 1, 0, 3);
            // Random.Range with ints excludes the upper bound, so one of the GearType values 0 to
            // 3 is picked.
            var gearType = (GearType) UnityEngine.Random.Range(0, 4);
            string prefab;
            if (gearType == GearType.Necklace)
            {
                var necklaceClass = new[] { "atk", "hp", "str" };
                var index = UnityEngine.Random.Range(0, necklaceClass.Length);
                // Necklaces also get a random stat, giving names like necklace_hp_2; other types
                // use the lower-cased type and tier only.
                prefab = $"{gearType.ToString().ToLower()}_{necklaceClass[index]}_{wpGrade}";
            }
            else
            {
                prefab = $"{gearType.ToString().ToLower()}_{wpGrade}";
            }
            
            return GameObject.Instantiate(Resources.Load<GameObject>("Gear/" + prefab));
        }

        public void OnGUI()
        {
            if (map.Count == 0) return;

            int group_w = 600;
            int group_h = 100;
            // Four 150-pixel columns in a 600 by 100 box that sits 60 pixels above the bottom of
            // the screen.
            int clmn_w = group_w / 4;
            int group_x = 300;
            int group_y = Screen.height - group_h - 60;

            GUI.BeginGroup(new Rect(group_x, group_y, group_w, group_h));
            int index = 0;
                // ToArray copies the values, and the loop walks that copy.
                foreach (var gear in map.Values.ToArray())
                {
                    GUI.Label(new Rect(index * clmn_w, 0, clmn_w, group_h), gear.Description);
                    ++index;
                }


            GUI.EndGroup();

        }
    }
}
