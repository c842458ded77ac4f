/*
 * Exposes coroutine start and stop on a shared component so that plain objects can run coroutines.
 */
using System.Collections;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 为非MonoBehaviour对象运行协程
    /// </summary>
    public class CoroutineUtil : MonoBehaviour
    {
        /// <summary>
        /// The instance comes from Singleton, which puts the component on its own GameObject that
        /// is kept across scene loads.
        /// </summary>
        public static CoroutineUtil shared
        {
            get { return Singleton<CoroutineUtil>.shared; }
        }

        public new Coroutine StartCoroutine(IEnumerator routine)
        {
            return base.StartCoroutine(routine);
        }

        public new void StopCoroutine(Coroutine routine)
        {
            // A null handle is ignored instead of being passed to Unity.
            if (routine != null)
            {
                base.StopCoroutine(routine);
            }
        }

        public void StopAllCotoutines()
        {
            StopAllCoroutines();
        }
    }
}
