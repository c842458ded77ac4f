/*
 * Fills the shared pool when the scene loads. Each configured entry names a template and a count,
 * and Awake creates that many instances and returns them to the pool. It then destroys the
 * preloader's own GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
    public class MivadorObjectPoolPreloaderComponent : MonoBehaviour
    {
        /// <summary>
        /// 预加载一定数量的对象进对象池里
        /// </summary>
        [System.Serializable]
        public class poolObject
        {
            public string objectName = null;          // 对象与对象池映射键值
            public GameObject theGameObject = null;   // 用于填充对象池的对象
            public int count = 0;      // 初始化数量
        }
        [SerializeField]
        public poolObject[] poolObjectArray;

        void Awake()
        {
			if (poolObjectArray != null) {
				List<GameObject> objectList = new List<GameObject> ();
				foreach (poolObject poolObject in poolObjectArray) {
					objectList.Clear ();

					MivadorGameObjectList gameObjectArray = null;
					// With a non-empty name, the entry is pooled under that name, used as both
					// path and object name. Otherwise it is pooled by the prefab's instance ID.
					if (poolObject.objectName != null && poolObject.objectName != "" && poolObject.theGameObject != null) {
						gameObjectArray = MivadorObjectPool.shared.GetGameObjectArray (poolObject.objectName, poolObject.objectName, null, poolObject.theGameObject);
					}
					else if (poolObject.theGameObject != null) {
						gameObjectArray = MivadorObjectPool.shared.GetGameObjectArray (poolObject.theGameObject);
					}
					if (gameObjectArray != null && poolObject.count > 0) {
						// All instances are popped before any is recycled, so the pops are not
						// served by objects just pushed back. A count of 3 leaves three inactive
						// instances waiting in the list.
						for (int i = 0; i < poolObject.count; i++) {
							GameObject go = gameObjectArray.PopObject ();
							if (go != null) {
								objectList.Add (go);
							}
						}
						foreach (GameObject go in objectList) {
							MivadorObjectPool.shared.Recycle (go);
						}
						objectList.Clear ();
					}
				}
			}

			Destroy(this.gameObject);
        }
    }
}
