/*
 * Shared Quaternion variable; a Quaternion converts implicitly into a new instance holding it.
 */
using System;
using UnityEngine;
namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedQuaternion : SharedVariable<Quaternion>
    {
        public static implicit operator SharedQuaternion(Quaternion value)
        {
            return new SharedQuaternion { mValue = value };
        }
    }
}
