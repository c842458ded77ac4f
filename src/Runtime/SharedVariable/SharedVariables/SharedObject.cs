/*
 * Shared UnityEngine.Object variable; the conversion is explicit, so an Object must be cast to
 * become one.
 */
using System;
using UnityEngine;
namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedObject : SharedVariable<UnityEngine.Object>
    {
        public static explicit operator SharedObject(UnityEngine.Object value)
        {
            return new SharedObject { mValue = value };
        }
    }
}
