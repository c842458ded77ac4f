/*
 * Shared string; any string, null included, converts implicitly into a new instance.
 */
using System;
namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class SharedString : SharedVariable<string>
    {
        public static implicit operator SharedString(string value) { return new SharedString { mValue = value }; }
    }
}
