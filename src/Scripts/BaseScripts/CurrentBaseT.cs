/*
 * Tracks the most recently awakened instance of each subclass in a static property.
 */
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 当前实例: Awake时记录为current
    /// </summary>
    public class CurrentBaseT<T> : MonoBehaviour where T : CurrentBaseT<T>
    {
        public static T current { get; private set; }

        protected void Awake()
        {
            current = this as T;
        }

        protected void OnDestroy()
        {
            // Clears it only when this is still the current instance, so destroying an older
            // instance does not wipe a newer one.
            if (current == this)
            {
                current = null;
            }
        }
    }
}
