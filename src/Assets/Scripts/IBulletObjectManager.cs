/*
 * Declares two callbacks keyed by bullet name: one when a template object is created, and one for
 * each clone.
 */
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 子弹对象管理回调: 子弹模板创建, 子弹克隆
    /// </summary>
    public interface IBulletObjectManager
    {
        void OnBulletPrefabCreated(string name, GameObject theOrigin);

        void OnBulletCloned(string name, GameObject theOrigin, GameObject newBulletObject);
    }
}
