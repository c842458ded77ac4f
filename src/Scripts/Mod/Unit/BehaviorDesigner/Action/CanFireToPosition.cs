/*
 * Succeeds when the line from the unit's firing point to the target crosses no non-trigger
 * collider on the Default, Obstacle or Destructible layers, and fails on any hit. OnAwake looks
 * once for a descendant named "move" and uses its position as the start point, falling back to the
 * unit's own position.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using UnityEngine.Serialization;

namespace SeldaVan
{
    [TaskCategory("SCB/Fire")]
    public class CanFireToPosition : Conditional
    {
        public SharedGameObject Target;
        RaycastHit2D[] results;
        private GameObject gunObj;

        public override void OnAwake()
        {
            // One slot is enough, because only whether anything was hit matters, not what it was.
            results = new RaycastHit2D[1];
            gunObj = GetChildByName("move", this.transform);
        }

        /// <summary>
        /// Depth-first search: each child is checked before its own descendants, and those before
        /// later siblings. The first match wins, and the result is null if nothing matches.
        /// </summary>
        private GameObject GetChildByName(string name, Transform parentTrans)
        {
            for (var i = 0; i < parentTrans.childCount; i++)
            {
                var childObj = parentTrans.GetChild(i).gameObject;
                if (childObj.name == name)
                {
                    return childObj;
                }
                if (childObj.transform.childCount > 0)
                {
                    GameObject obj = GetChildByName(name, childObj.transform);
                    if (obj != null) return obj;
                }
            }

            return null;
        }
        

        public override TaskStatus OnUpdate()
        {
            var gameObject = GetDefaultGameObject(Target.Value);
            int layerMask = LayerMask.GetMask("Default", "Obstacle", "Destructible");
            ContactFilter2D filter = new ContactFilter2D();
            filter.useTriggers = false;
            filter.SetLayerMask(layerMask);
            
            Vector3 startPos = transform.position;
            if (gunObj != null)
            {
                startPos = gunObj.transform.position;
            }
            
            // The ray length is exactly the distance to the target, so obstacles beyond it are
            // ignored.
            var distance = Vector3.Distance(startPos, gameObject.transform.position);
            if (Physics2D.Raycast(startPos,gameObject.transform.position-startPos,  filter, results, distance) != 0)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
