// Stand-in for Behavior Designer's SharedVariable, SharedVariable<T>, SharedGenericVariable and GenericVariable.
using System;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public abstract class SharedVariable
    {
        [SerializeField] private string mName;
        [SerializeField] private bool mIsShared;

        /// The variable of the behavior with this name takes this one's place in tasks (setting a name makes it shared).
        public string Name { get { return mName; } set { mName = value; if (!string.IsNullOrEmpty(value)) mIsShared = true; } }
        public bool IsShared { get { return mIsShared; } set { mIsShared = value; } }
        public bool IsNone { get { return mIsShared && string.IsNullOrEmpty(mName); } }

        public abstract object GetValue();
        public abstract void SetValue(object value);
    }

    [Serializable]
    public abstract class SharedVariable<T> : SharedVariable
    {
        [SerializeField] protected T mValue;

        public T Value { get { return mValue; } set { mValue = value; } }
        public override object GetValue() { return mValue; }
        public override void SetValue(object value) { mValue = (T)value; }
        public override string ToString() { return mValue == null ? "(null)" : mValue.ToString(); }
    }

    [Serializable]
    public class GenericVariable
    {
        public string type = "SharedString";
        public SharedVariable value;
    }

    [Serializable]
    public class SharedGenericVariable : SharedVariable<GenericVariable>
    {
        public SharedGenericVariable() { mValue = new GenericVariable(); }
    }
}
