/*
 * Routes string-keyed messages to handlers that take two object arguments. Handlers can be added
 * one by one, or every method of an object marked with OnMessage and taking two parameters can be
 * bound at once. The delegates bound for an object are remembered so that UnRegister(object)
 * removes exactly those. Sending copies the handler list first, so handlers may add or remove
 * handlers while a message is being delivered.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mivador
{
    /// <summary>
    /// 消息中心: 按消息ID注册回调(object w, object l); 注册对象时绑定其[OnMessage]方法
    /// </summary>
    public class MessageCenter : Share<MessageCenter>
    {
        private readonly Dictionary<string, List<Action<object, object>>> _handlers = new Dictionary<string, List<Action<object, object>>>();
        /// <summary>
        /// For each registered object, the message ID and delegate bound for each of its marked
        /// methods.
        /// </summary>
        private readonly Dictionary<object, List<KeyValuePair<string, Action<object, object>>>> _objects = new Dictionary<object, List<KeyValuePair<string, Action<object, object>>>>();

        public void Register(string msgID, Action<object, object> handler)
        {
            if (!_handlers.TryGetValue(msgID, out var list))
            {
                list = new List<Action<object, object>>();
                _handlers[msgID] = list;
            }
            // The same handler can be added more than once, and it is then called once per entry.
            list.Add(handler);
        }

        public void UnRegister(string msgID, Action<object, object> handler)
        {
            if (_handlers.TryGetValue(msgID, out var list))
            {
                list.Remove(handler);
            }
        }

        /// <summary>
        /// 绑定obj的所有[OnMessage]方法(包括基类的私有方法)
        /// </summary>
        public void Register(object obj, bool instantly = true)
        {
            // An object that is already registered is skipped, so registering it twice does not
            // double its handlers.
            if (obj == null || _objects.ContainsKey(obj))
            {
                return;
            }
            var bound = new List<KeyValuePair<string, Action<object, object>>>();
            // Walking the base types with DeclaredOnly also picks up private methods of base
            // classes, which a single lookup on the derived type would not return.
            for (var type = obj.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var attr = method.GetCustomAttribute<OnMessageAttribute>(false);
                    if (attr == null || method.GetParameters().Length != 2)
                    {
                        continue;
                    }
                    // Binds the method to obj, so each delegate calls back into this instance.
                    var handler = (Action<object, object>)Delegate.CreateDelegate(typeof(Action<object, object>), obj, method);
                    bound.Add(new KeyValuePair<string, Action<object, object>>(attr.MsgID, handler));
                    Register(attr.MsgID, handler);
                }
            }
            _objects[obj] = bound;
        }

        public void UnRegister(object obj, bool instantly = true)
        {
            if (obj == null || !_objects.TryGetValue(obj, out var bound))
            {
                return;
            }
            foreach (var pair in bound)
            {
                UnRegister(pair.Key, pair.Value);
            }
            _objects.Remove(obj);
        }

        public void SendMessage<T>(string msgID, T w, object l = null)
        {
            SendMessage(msgID, (object)w, l);
        }

        public void SendMessage(string msgID, object w = null, object l = null)
        {
            if (!_handlers.TryGetValue(msgID, out var list) || list.Count == 0)
            {
                return;
            }
            // Iterates over a snapshot; the Contains check skips a handler that an earlier handler
            // removed during the same send.
            foreach (var handler in list.ToArray())
            {
                if (list.Contains(handler))
                {
                    handler(w, l);
                }
            }
        }
    }
}
