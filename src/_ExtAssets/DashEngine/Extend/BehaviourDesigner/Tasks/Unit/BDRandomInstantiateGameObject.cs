/*
 * Spawns a random number of randomly chosen prefabs at random points on a ring around a center
 * object, all within one OnUpdate that then succeeds. A point whose offset from the center falls
 * outside the X/Y limits is dropped, not retried, so fewer units than the drawn count may appear.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("随机创建单位")]
    public class BDRandomInstantiateGameObject : Action
    {
        /// <summary>
        /// These four limits bound the offset from the center, not world positions.
        /// </summary>
        public float XPosMin = -5f;
        public  float XPosMax = 5f;
        public  float YPosMin = -1f;
        public  float YPosMax = 3.56f;
        public SharedGameObject Center;
        [Tooltip("生成的单位列表 使用时从中随机取")]
        public List<SharedGameObject> PrefabList;
        public SharedInt CountMin;
        public SharedInt CountMax;
        public SharedFloat DistanceMin;
        public SharedFloat DistanceMax;
        
        public override void OnStart()
        {
            
        }

        public override TaskStatus OnUpdate()
        {
            GameObject go = GetDefaultGameObject(Center.Value);
            if (PrefabList == null || PrefabList.Count == 0)
                return TaskStatus.Success;
            var count = PrefabList.Count;
            // The integer Random.Range excludes its maximum, so CountMin 1 and CountMax 4 give 1,
            // 2 or 3 units. A result of 0 or less spawns nothing.
            var c = Random.Range(CountMin.Value, CountMax.Value);
            if (c > 0)
            {
                for (int i = 0; i < c; i++)
                {
                   var angle =  Random.Range(0f, 360f) * Mathf.Deg2Rad;
                    var r = Random.Range(DistanceMin.Value, DistanceMax.Value);
                    Vector3 d = new Vector3(r * Mathf.Cos(angle),r * Mathf.Sin(angle),0);
                    // With radius 4 at 90 degrees the offset is (0, 4), which is above the default
                    // YPosMax of 3.56, so that spawn is skipped.
                    if (d.x > XPosMax || d.x < XPosMin || d.y > YPosMax || d.y < YPosMin)
                        continue;
                    d += go.transform.position;
                    // Each spawn picks its prefab independently from the whole list.
                    var unit = GameObject.Instantiate(PrefabList[Random.Range(0, count)].Value);
                    unit.transform.position = d;
                }
            }

            return TaskStatus.Success;
        }
    }
}
