/*
 * Base class for buff data components that pair each data type with a handler. On first access,
 * Buff builds the handler by reflection: it finds a type named after the data class in the same
 * assembly, creates it, copies Grade, writes this component into its [MVCMember] fields and calls
 * Awake on BuffProperties handlers. The result is cached in _buff.
 */
using System;
using System.Linq;
using System.Reflection;
using Mivador;
using NorviLor;
using UnityEngine;

namespace SeldaVan {
    /// <summary>
    /// buff数据组件的基类: 面板上配置的数值. 逻辑在同名处理器 (类名 + "_Handler") 中,
    /// 第一次取 Buff 时创建, 之后一直用同一个.
    /// </summary>
    public abstract class BuffDataMonobehaviour : MonoBehaviour {
        [SerializeField]
        private WeaponGradeEnum m_grade = WeaponGradeEnum.CUSTOM;

        /// <summary>
        /// Kept out of serialization; the handler is rebuilt lazily the first time Buff is read.
        /// </summary>
        [NonSerialized]
        private IBuff _buff;

        public WeaponGradeEnum Grade {
            get { return m_grade; }
            set { m_grade = value; }
        }

        /// <summary>
        /// 每次取数据都重新生成 (数值随机的buff), 不缓存
        /// </summary>
        public virtual bool DynamicBuff {
            get { return false; }
        }

        public IBuff Buff {
            get {
                // When creation fails, _buff stays null, so every later read retries and logs
                // again.
                if (_buff == null) {
                    _buff = CreateHandler();
                }
                return _buff;
            }
        }

        protected virtual void Awake() {
        }

        /// <summary>
        /// 把这份数据登记到 BuffDataProviderMgr, 键与 GetValue&lt;T&gt; 相同
        /// </summary>
        public void AddData2Mgr() {
            // Type.ToString gives the namespace-qualified name.
            BuffDataProviderMgr.shared.AddValue(GetType().ToString(), Grade, this);
        }

        private IBuff CreateHandler() {
            var dataType = GetType();
            var handlerName = dataType.Name + "_Handler";
            // The namespace-qualified name is tried first; otherwise any type in the assembly with
            // the same simple name is taken, the first one GetTypes returns.
            var fullName = string.IsNullOrEmpty(dataType.Namespace) ? handlerName : dataType.Namespace + "." + handlerName;
            var handlerType = dataType.Assembly.GetType(fullName)
                ?? dataType.Assembly.GetTypes().FirstOrDefault(m => m.Name == handlerName);
            if (handlerType == null || handlerType.IsAbstract || !typeof(IBuff).IsAssignableFrom(handlerType)) {
                Debug.LogErrorFormat("no handler {0} for buff data", handlerName);
                return null;
            }

            // Activator needs a public parameterless constructor and throws without one.
            var handler = (IBuff)Activator.CreateInstance(handlerType);
            handler.Grade = Grade;
            // 先注入 [MVCMember] _data, 否则处理器的 Awake 会去 BuffDataProviderMgr 再创建一个数据组件
            for (var type = handlerType; type != null; type = type.BaseType) {
                // DeclaredOnly together with the base-type walk reaches private fields declared in
                // base classes, which a plain GetFields call would miss. Only fields whose type
                // can hold this component are set.
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsDefined(typeof(MVCMemberAttribute), false) && field.FieldType.IsInstanceOfType(this)) {
                        field.SetValue(handler, this);
                    }
                }
            }
            var properties = handler as BuffProperties;
            if (properties != null) {
                // Awake is called by hand here, after the injection, so it sees the data.
                properties.Awake();
            }
            return handler;
        }
    }
}
