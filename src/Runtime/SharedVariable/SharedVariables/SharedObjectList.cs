/*
 * Shared list of UnityEngine.Object; a List<UnityEngine.Object> converts implicitly into a new
 * instance holding the given list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedObjectList : SharedVariable<List<UnityEngine.Object>>
    {
        public static implicit operator SharedObjectList(List<UnityEngine.Object> value)
        {
            return new SharedObjectList { mValue = value };
        }
    }
}
