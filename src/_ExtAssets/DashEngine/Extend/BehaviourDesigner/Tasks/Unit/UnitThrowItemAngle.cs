/*
 * Spawns an item at a unit, rotates it to a given angle and moves it forward at constant speed. A
 * coroutine on the shared CoroutineUtil does the moving and destroys the item when its time runs
 * out. The task succeeds on its first update while the coroutine goes on by itself.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Mivador;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("根据指定角度 投掷物品")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class UnitThrowItemAngle : Action
    {
        [Tooltip("投掷速度")]
        public SharedFloat speed;

        [Tooltip("投掷角度")]
        public SharedFloat Angle;

        [Tooltip("执行投掷动作的单位")]
        public SharedGameObject triggeringGameObject;

        [Tooltip("投掷动作物品Prefab")]
        public SharedGameObject itemPrefabGameObject;

        public SharedBool FlipX;

        IEnumerator ItemMove(GameObject item)
        {
            // Lifetime is 15 divided by speed, so unless it is destroyed earlier the item covers
            // about 15 units. At speed 5 it lives 3 seconds.
            var time = 15f / speed.Value;
            while (time > 0)
            {
                time -= Time.deltaTime;
                // Stops quietly if the item was destroyed elsewhere first.
                if (item == null)
                    yield break;
                var ds = speed.Value * Time.deltaTime;
                // Movement follows the item's own right axis, reversed when FlipX is set.
                item.transform.position += (FlipX.Value ? -item.transform.right : item.transform.right) * ds;
                yield return null;
            }

            GameObject.Destroy(item);
        }

        public override void OnStart()
        {
            // Any exception during setup, such as a missing unit or prefab, is swallowed and the
            // task still succeeds.
            try
            {
                GameObject go = GetDefaultGameObject(triggeringGameObject.Value);
                GameObject item = GameObject.Instantiate(itemPrefabGameObject.Value);
                item.transform.position = go.transform.position;
                // Flipping adds 180 degrees to the angle and mirrors the x scale, so Angle 30 with
                // FlipX becomes 210.
                item.transform.eulerAngles = new Vector3(0, 0, (FlipX.Value ? 180 : 0) + Angle.Value);
                if (FlipX.Value)
                {
                    var s = item.transform.localScale;
                    s.x = -s.x;
                    item.transform.localScale = s;
                } 

                // The coroutine is hosted on the shared CoroutineUtil, so it keeps moving the item
                // after this task has succeeded.
                Singleton<CoroutineUtil>.shared.StartCoroutine(ItemMove(item));
            }
            catch
            {
                // ignored
            }
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }

        public override void OnReset()
        {
        }
    }
}
