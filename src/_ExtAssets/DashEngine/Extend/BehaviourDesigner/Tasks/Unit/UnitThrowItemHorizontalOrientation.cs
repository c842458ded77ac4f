/*
 * Throws an item horizontally in the direction a unit faces, taking position and scale from the
 * unit's Spine SkeletonAnimation child. A coroutine on the shared CoroutineUtil moves the item
 * each frame and destroys it after 15 divided by speed seconds. The task itself succeeds at once.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using Mivador;
using Spine.Unity;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("根据单位朝向 投掷物品")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class UnitThrowItemHorizontalOrientation : Action
    {
        public SharedFloat speed;

        [Tooltip("执行投掷动作的单位")]
        public SharedGameObject triggeringGameObject;

        [Tooltip("投掷动作物品Prefab")]
        public SharedGameObject itemPrefabGameObject;

        IEnumerator ItemMove(GameObject item)
        {
            var time = 15f / speed.Value;
            while (time > 0)
            {
                time -= Time.deltaTime;
                if (item == null)
                    yield break;
                // The x scale sets both direction and rate. Scale -1 at speed 10 moves the item 10
                // units per second to the left, and scale 2 doubles the distance covered per
                // frame.
                item.transform.localPosition +=
                    new Vector3(speed.Value * Time.deltaTime * item.transform.localScale.x, 0, 0);
                yield return null;
            }

            GameObject.Destroy(item);
        }

        public override void OnStart()
        {
            // Any exception here, such as a unit with no SkeletonAnimation child, is swallowed and
            // the task still succeeds.
            try
            {
                GameObject go = GetDefaultGameObject(triggeringGameObject.Value);
                GameObject item = GameObject.Instantiate(itemPrefabGameObject.Value);
                SkeletonAnimation anim = go.GetComponentInChildren<SkeletonAnimation>();
                item.transform.position = anim.transform.position;
                // Copying the animation's scale makes the item face and travel the same way as the
                // unit.
                item.transform.localScale = anim.transform.localScale;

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
