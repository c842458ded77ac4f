/*
 * Serves as the base for components that decide when their object returns to the pool. Subclasses
 * put per-use setup in ResetData and call Recycle when done.
 */
using UnityEngine;

namespace Mivador
{
	public abstract class MivadorRecycleStrategyBase : MonoBehaviour
    {
        protected bool _bStart = false;
        protected abstract void ResetData();

        // 再次激活数据重置
        protected void OnEnable()
        {
            // Unity runs OnEnable before the first Start. This guard leaves the first activation
            // to Start and handles later ones, such as a pool pop.
            if (_bStart)
            {
                ResetData();
            }
        }
        // 首次激活数据重置
        protected void Start()
        {
            _bStart = true;
            ResetData();
        }

        // 回收自身
        protected void Recycle()
        {
            MivadorObjectPool.shared.Recycle(this.gameObject);
        }
    }
}
