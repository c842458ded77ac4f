/*
 * Wraps one value so that setting it to something different raises an event with the old and new
 * values. There is a generic version plus bool, int, float and string versions, each with its own
 * equality check. Writing Value goes through Assign, which returns early when nothing changed, so
 * handlers run only on real changes. The implicit conversions read the stored field directly. The
 * attributes at the end tag controller methods with a message id, classes with model, view and
 * controller types, and fields or properties with an MVCMemberEnum value.
 */
using System;
using System.ComponentModel.Design;

namespace Mivador
{
    /// <summary>
    /// 增加属性值改变通知接口
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class MivadorValueChangedNotify<T>
    {
        /// <summary>
        /// Setting Value is the same as calling Assign, so property writes get the same change
        /// check and event.
        /// </summary>
        public T Value
        {
            get => _theValue;
            set { Assign(value); }
        }

        /// <summary>
        /// Only the stored value is a proto member, as field 1, so subscribers are not serialized.
        /// Deserialization writes this field without going through Assign.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        protected T _theValue;

        /// <summary>
        /// oldValue ,newValue
        /// </summary>
        public event Action<T, T> OnValueChanged;

        public static implicit operator T(MivadorValueChangedNotify<T> obj)
        {
            return obj._theValue;
        }

        /// <summary>
        /// Removes every subscriber at once, including ones added elsewhere; later changes notify
        /// no one until handlers are added again.
        /// </summary>
        public void ResetDelegate()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and otherwise uses the value's own Equals. With
        /// T = int holding 5, assigning 5 returns 5 with no event, while assigning 7 calls handlers
        /// with (5, 7) and returns 7.
        /// </summary>
        public T Assign(T newValue)
        {
            if (object.Equals(newValue, _theValue))
            {
                return _theValue;
            }

            var oldValue = _theValue;
            _theValue = newValue;

            // Handlers run synchronously before Assign returns, so reading Value inside a handler
            // already gives the new value.
            if (OnValueChanged != null)
            {
                OnValueChanged(oldValue, newValue);
            }

            return _theValue;
        }
    }

    /// <summary>
    /// 增加属性值改变通知接口Bool
    /// </summary>
    public class MivadorValueChangedNotifyBool
    {
        public bool Value
        {
            get => _theValue;
            set { Assign(value); }
        }

        protected bool _theValue;

        public delegate void OnValueChangedType(bool a, bool b);

        /// <summary>
        /// oldValue newValue
        /// </summary>
        public event OnValueChangedType OnValueChanged;

        public static implicit operator bool(MivadorValueChangedNotifyBool obj)
        {
            return obj._theValue;
        }

        public void ResetDelegate()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Same flow as the generic Assign, using == on bool, so only a flip between true and false
        /// fires.
        /// </summary>
        public bool Assign(bool newValue)
        {
            if (newValue == _theValue)
            {
                return _theValue;
            }

            var oldValue = _theValue;
            _theValue = newValue;

            if (OnValueChanged != null)
            {
                OnValueChanged(oldValue, newValue);
            }

            return _theValue;
        }
    }


    /// <summary>
    /// 增加属性值改变通知接口int
    /// </summary>
    public class MivadorValueChangedNotifyInt
    {
        public int Value
        {
            get => _theValue;
            set { Assign(value); }
        }

        protected int _theValue;

        public delegate void OnValueChangedType(int a, int b);

        /// <summary>
        /// oldValue newValue
        /// </summary>
        public event OnValueChangedType OnValueChanged;

        public static implicit operator int(MivadorValueChangedNotifyInt obj)
        {
            return obj._theValue;
        }

        public void ResetDelegate()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Same flow as the generic Assign; assigning 3 over 3 returns 3 and fires nothing.
        /// </summary>
        public int Assign(int newValue)
        {
            if (newValue == _theValue)
            {
                return _theValue;
            }

            var oldValue = _theValue;
            _theValue = newValue;

            if (OnValueChanged != null)
            {
                OnValueChanged(oldValue, newValue);
            }

            return _theValue;
        }
    }

    /// <summary>
    /// 增加属性值改变通知接口float
    /// </summary>
    public class MivadorValueChangedNotifyFloat
    {
        public float Value
        {
            get => _theValue;
            set { Assign(value); }
        }

        protected float _theValue;

        public delegate void OnValueChangedType(float a, float b);

        /// <summary>
        /// oldValue newValue
        /// </summary>
        public event OnValueChangedType OnValueChanged;

        public static implicit operator float(MivadorValueChangedNotifyFloat obj)
        {
            return obj._theValue;
        }

        public void ResetDelegate()
        {
            OnValueChanged = null;
        }

        /// <summary>
        /// Float == never treats NaN as equal to itself, so assigning NaN over NaN fires every
        /// time, while 0 and -0 compare equal and fire nothing.
        /// </summary>
        public float Assign(float newValue)
        {
            if (newValue == _theValue)
            {
                return _theValue;
            }

            var oldValue = _theValue;
            _theValue = newValue;

            if (OnValueChanged != null)
            {
                OnValueChanged(oldValue, newValue);
            }

            return _theValue;
        }
    }

    /// <summary>
    /// 增加属性值改变通知接口string
    /// </summary>
    public class MivadorValueChangedNotifyString
    {
        public string Value
        {
            get => _theValue;
            set { Assign(value); }
        }

        /// <summary>
        /// Starts as an empty string, not null, so a first assignment of null counts as a change
        /// and fires with ("", null).
        /// </summary>
        protected string _theValue = "";

        public delegate void OnValueChangedType(string a, string b);

        /// <summary>
        /// oldValue newValue
        /// </summary>
        public event OnValueChangedType OnValueChanged;

        public static implicit operator string(MivadorValueChangedNotifyString obj)
        {
            return obj._theValue;
        }

        public void ResetDelegate()
        {
            OnValueChanged = null;
        }

        public string Assign(string newValue)
        {
            // string.Equals compares ordinally and case-sensitively, so assigning "a" over "A"
            // fires an event.
            if (string.Equals(newValue, _theValue))
            {
                return _theValue;
            }

            var oldValue = _theValue;
            _theValue = newValue;

            if (OnValueChanged != null)
            {
                OnValueChanged(oldValue, newValue);
            }

            return _theValue;
        }
    }


    /// <summary>
    /// Controller接收消息
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class OnMessageAttribute : Attribute
    {
        public string MsgID = string.Empty;

        /// <summary>
        /// The id comes only from this argument; passing null leaves MsgID null.
        /// </summary>
        public OnMessageAttribute(string msgID)
        {
            this.MsgID = msgID;
        }
    }

    /// <summary>
    /// MVC
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class MVCAttribute : Attribute
    {
        /// <summary>
        /// Each type stays null unless the attribute usage sets it by name.
        /// </summary>
        public Type ModelClassType;
        public Type ViewClassType;
        public Type ControllerClassType;
    }

    /// <summary>
    /// MVC_Member
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class MVCMemberAttribute : Attribute
    {
        /// <summary>
        /// Inherited = false on this attribute means an overriding member does not carry its base
        /// member's tag.
        /// </summary>
        public MVCMemberEnum member;
    }
}
