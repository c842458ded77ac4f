/*
 * Shared Behaviour variable; the conversion is explicit, so a Behaviour needs a cast to become
 * one.
 */
using System;
using UnityEngine;
namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedBehaviour : SharedVariable<Behaviour>
    {
        public static explicit operator SharedBehaviour(Behaviour value)
        {
            return new SharedBehaviour { mValue = value};
        }
    }
}
