/*
 * Computes the signed z rotation that turns vectorA's x-y direction into vectorB's and stores it
 * as a quaternion. A zero-length input fails.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace SeldaVan
{
    public class GetRotBetweenTwoVector : Action
    {
        public SharedVector3 vectorA;
        public SharedVector3 vectorB;
        public SharedQuaternion StoreRotAtoB;

        public override TaskStatus OnUpdate()
        {
            if (vectorA.Value.magnitude == 0 || vectorB.Value.magnitude == 0)
                return TaskStatus.Failure;

            float theta = Mathf.Atan2(vectorB.Value.y, vectorB.Value.x) - Mathf.Atan2(vectorA.Value.y, vectorA.Value.x);
     
            // Wraps the difference into about -180..180 degrees. For example, A at 170° and B at
            // -170° give -340°, which is corrected to 20°.
            if (theta > Mathf.PI)
                theta -= 2.0f * Mathf.PI;
            else if (theta < -Mathf.PI)
                theta += 2.0f * Mathf.PI;
     
            StoreRotAtoB.Value = Quaternion.Euler(0, 0, Mathf.Rad2Deg * theta);
            return TaskStatus.Success;
        }
    }
}
