/*
 * Called with a pool's named template on creation, and with each new clone plus its template.
 */
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 对象池回调: 模板创建时, 克隆新实例时
    /// </summary>
    public interface IMivadorObjectPoolInterface
    {
        void OnPrefabCreate(string name, GameObject theOrigin);

        void OnNewObjectClone(string name, GameObject theOrigin, GameObject theNewInstance);
    }
}
