/*
 * Holds a process-wide registry of MivadorGameObjectList pools, reached through the shared
 * instance. A pool is found either by resource path or by a prefab's instance ID, and is created
 * on first request. The particle overloads do the same with the shared particle strategy attached.
 * Recycle sends any GameObject back through its MivadorObjectPoolComponent, and Clear forgets
 * every pool so later requests build fresh ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mivador
{
    public class MivadorObjectPool
    {
        public static readonly MivadorObjectPool shared;

        static MivadorObjectPool()
        {
            MivadorObjectPool.shared = new MivadorObjectPool();
        }

        private MivadorObjectPool()
        {
            _thePoolMap = new Dictionary<string, MivadorGameObjectList>();
            _thePoolMap2 = new Dictionary<int, MivadorGameObjectList>();
        }

        /// <summary>
        /// 获取粒子数组
        /// </summary>
        /// <param name="theParticle"></param>
        /// <returns></returns>
        public MivadorGameObjectList GetParticleArray(GameObject theParticle)
        {
            // With the particle strategy, a new list adds MivadorRecycleParticleComponent to its
            // template when the template has no recycle strategy, so clones return themselves once
            // their particles die.
            return GetGameObjectArray(theParticle, Mivador.MivadorRecycleParticleStrategyDelegate.shared);
        }

        /// <summary>
        /// 获取粒子数组
        /// </summary>
        /// <param name="strObjectPath"></param>
        /// <param name="objectName"></param>
        /// <param name="theParticle"></param>
        /// <returns></returns>
        public MivadorGameObjectList GetParticleArray(string strObjectPath, string objectName = null, GameObject theParticle = null)
        {
            return GetGameObjectArray(strObjectPath, objectName, Mivador.MivadorRecycleParticleStrategyDelegate.shared, theParticle);
        }

        /// <summary>
        /// 获取Prefab数组
        /// </summary>
        /// <param name="thePrefab"></param>
        /// <param name="theDelegate"></param>
        /// <returns></returns>
        public MivadorGameObjectList GetGameObjectArray(GameObject thePrefab, IMivadorObjectPoolInterface theDelegate = null)
        {
            // A null prefab yields null, and the string overload falls through to here when its
            // path is null.
            if (thePrefab == null)
            {
                return null;
            }

            MivadorGameObjectList theValue = null;

            // The key is the instance ID, so two prefab assets with the same name get separate
            // lists. The delegate is applied only when the list is first made; later calls keep
            // the first one.
            int id = thePrefab.GetInstanceID();
            _thePoolMap2.TryGetValue(id, out theValue);

            if (theValue == null)
            {
                theValue = new MivadorGameObjectList(null, null, theDelegate, thePrefab);
                _thePoolMap2[id] = theValue;
            }

            return theValue;
        }

        /// <summary>
        /// 获取GameObject数组
        /// 注意objectName+strPath一定要唯一，不能出现相同文件名称的GameObject在不同文件夹下，eg.：Asset/a/bullet.prefab, Asset/b/bullet.prefab这样会出问题
        /// </summary>
        /// <param name="strObjectPath">strPath为对应资源的路径，例如对应GameObjectPool文件夹下的dafaultGameObject,则该参数为"dafaultGameObject"，代表文件路径为"GameObjectPool/dafaultGameObject"，同时文件名dafaultGameObject要与objectName一致</param>
        /// <param name="objectName">不填默认用strObjectPath</param>
        /// <param name="theDelegate"></param>
        /// <param name="thePrefab">不为空时，strPath及objectName为null都可以使用</param>
        /// <returns></returns>
        public MivadorGameObjectList GetGameObjectArray(string strObjectPath, string objectName = null, IMivadorObjectPoolInterface theDelegate = null, GameObject thePrefab = null)
        {
            // Example: GetGameObjectArray("bullet") uses the key "bullet" and, if the list is new
            // and has no prefab, loads its template from Resources at GameObjectPool/bullet.
            if (objectName == null)
            {
                objectName = strObjectPath;
            }
            if (objectName == null || strObjectPath == null)
            {
                return GetGameObjectArray(thePrefab, theDelegate);
            }

            MivadorGameObjectList theValue = null;

            // Only the path is the key, and objectName is used only at creation, so a later call
            // with another name gets the existing list.
            _thePoolMap.TryGetValue(strObjectPath, out theValue);

            if (theValue == null)
            {
                theValue = new MivadorGameObjectList(strObjectPath, objectName, theDelegate, thePrefab);
                _thePoolMap[strObjectPath] = theValue;
            }

            // The delegate is replaced on every call, including with null, so the last caller
            // decides which callbacks later clones receive.
            theValue.theDelegate = theDelegate;
            // The thePrefab setter takes effect only while the list has no template, and it then
            // fires OnPrefabCreate with the delegate set just above.
            if (thePrefab != null && theValue.thePrefab == null)
            {
                theValue.thePrefab = thePrefab;
            }

            return theValue;
        }

        public void Recycle(GameObject gameObject)
        {

            // Objects without the pool component have no list to return to, so they are destroyed.
            MivadorObjectPoolComponent theRecycle = gameObject.GetComponent<MivadorObjectPoolComponent>();
            if (theRecycle == null)
            {
                GameObject.Destroy(gameObject);
                return; 
            }
            theRecycle.Recycle();
        }

        public void Clear()
        {
            Debug.Log("MivadorObjectPool Clear!");
            // Only the dictionaries are emptied. Lists already handed out keep working, but later
            // requests create new lists.
            _thePoolMap.Clear();
            _thePoolMap2.Clear();
        }

        private Dictionary<string, MivadorGameObjectList> _thePoolMap;
        private Dictionary<int, MivadorGameObjectList> _thePoolMap2;
    }
}
