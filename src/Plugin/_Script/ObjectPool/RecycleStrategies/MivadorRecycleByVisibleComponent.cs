/*
 * Recycles an object as soon as its renderer goes off-screen. It also recycles the object at the
 * end of the frame after each activation if the object never became visible.
 */
using UnityEngine;
using System.Collections;

namespace Mivador
{
    [AddComponentMenu("SylaRia/对象回收/当对象不可见时回收")]
    [RequireComponent(typeof(Renderer))] // 保证有Renderer组件
    public class MivadorRecycleByVisibleComponent : MivadorRecycleStrategyBase
    {

        protected bool _bVisible = false;

        protected override void ResetData()
        {
            // The flag is cleared on every activation, so visibility from the previous use does
            // not count.
            _bVisible = false;
            StartCoroutine(CheckVisible());
        }

        //这里是wait one frame,如果不等待，会出现对象未初始化时就已经不可见-也就不会被camera渲染-也就不会reset，因此会被companion直接回收掉的问题
        System.Collections.IEnumerator CheckVisible()
        {
            yield return new WaitForEndOfFrame();
            if (!_bVisible)
            {
                Recycle();
            }
        }

        /// 当变得可见时
        void OnBecameVisible()
        {
            _bVisible = true;
        }

        /// 当变得不可见时
        void OnBecameInvisible()
        {
            // Both visibility callbacks come from the Renderer, which the attribute above
            // requires.
            Recycle();
        }

    }
}
