/*
 * Manages one pool of GameObject clones built from a single template. The template comes either
 * from the caller or, lazily, from Resources at GameObjectPool/<path>, and it is kept inactive.
 * Each clone gets a MivadorObjectPoolComponent pointing back here, so recycling returns it to this
 * list. PopObject resets and activates an instance, PushObject deactivates and stores it, and
 * Clear destroys the template and disables the list.
 */
using UnityEngine;

namespace Mivador
{
    public class MivadorGameObjectList : MivadorObjectList<GameObject>
    {
        /// <summary>
        /// Notified when the template is set and for each new clone. It may be null.
        /// </summary>
        public IMivadorObjectPoolInterface theDelegate;
        private string _gameObjectName;
        private string _strGameObjectPath;

        private GameObject _thePrefab;
        public GameObject thePrefab
        {
            get { return _thePrefab; }
            set
            {
                // Only the first template is kept, and later assignments are ignored.
                if (_thePrefab == null)
                {
                    _thePrefab = value;
                    if (theDelegate != null)
                    {
                        theDelegate.OnPrefabCreate(_gameObjectName, _thePrefab);
                    }
                }
            }
        }
        private bool _bValid = true;

        public MivadorGameObjectList(string strObjectPath, string gameObjectName, IMivadorObjectPoolInterface theDelegate = null, GameObject thePrefab = null)
        {
            _strGameObjectPath = strObjectPath;
            _gameObjectName = gameObjectName;
            this.theDelegate = theDelegate;

            if (thePrefab == null)
            {
                // With no template supplied, the Resources load happens now and settles _bValid.
                CreateNewGameObject();
            }
            else if (_thePrefab == null)
            {
                this.thePrefab = thePrefab;
            }

            // The base list is given CreateNewGameObject as its factory.
            this.CreateNewObjectDelegate = this.CreateNewGameObject;
        }

        private GameObject ColonePrefab()
        {
            GameObject theObject = GameObject.Instantiate(_thePrefab) as GameObject;

            theObject.transform.position = _thePrefab.transform.position;

            MivadorObjectPoolComponent theRecyleComponent = theObject.GetComponent<MivadorObjectPoolComponent>();
            if (theRecyleComponent == null)
            {
                theRecyleComponent = theObject.AddComponent<MivadorObjectPoolComponent>();
            }
            // This back link lets Recycle push the instance into this list.
            theRecyleComponent.theRecycleArray = this;

            if (theDelegate != null)
            {
                theDelegate.OnNewObjectClone(_gameObjectName, _thePrefab, theObject);
            }

            return theObject;
        }

        public GameObject CreateNewGameObject()
        {
            GameObject _theObject = null;

            // Once a load has failed or Clear has destroyed the template, no more objects are made
            // and null is returned.
            if (_bValid)
            {
                if (_thePrefab != null)
                {
                    _theObject = ColonePrefab();
                }
                else
                {
                    //生成模板实例
                    try
                    {
#pragma warning disable
                        // The loaded asset is instantiated rather than used directly, so this
                        // scene copy is the template that Clear later destroys.
                        _thePrefab = GameObject.Instantiate(Resources.Load("GameObjectPool/" + _strGameObjectPath, typeof(GameObject))) as GameObject;
#pragma warning restore
                        if (_thePrefab != null && theDelegate != null)
                        {
                            theDelegate.OnPrefabCreate(_gameObjectName, _thePrefab);
                        }
                    }
                    catch
                    {

                    }

                    if (_thePrefab == null)
                    {
                        Debug.LogWarning(string.Format("{0} can not be created!", _gameObjectName));
                        _bValid = false;
                        return null;
                    }
                    else
                    {
                        // Deactivating the template makes every later clone start inactive until
                        // PopObject activates it.
                        _thePrefab.SetActive(false);
                        _theObject = ColonePrefab();
                    }
                }
            }
            
            return _theObject;
        }

        /// <summary>
        /// 出栈
        /// </summary>
        public GameObject PopObject()
        {
            return PopObject(true);
        }

        public GameObject PopObject(bool bActive)
        {
            if (_bValid)
            {
                GameObject theObject = base.PopObject();
                // Clears the recycled flag so the instance can be recycled again after this pop.
                theObject.GetComponent<MivadorObjectPoolComponent>().ResetData();
                // PopObject(false) hands out an inactive instance, for callers that set it up
                // before enabling it.
                theObject.SetActive(bActive);

                return theObject;
            }

            return null;

        }

        public void PushObject(GameObject value)
        {
            // Deactivation stops the object's coroutines and hides it until it is popped again.
            value.SetActive(false);

            base.PushObject(value);
        }

        public void Clear()
        {
            if (_thePrefab != null)
            {
                GameObject.Destroy(_thePrefab);
                _thePrefab = null;
                _bValid = false;
            }

            base.Clear();
        }
    }
}
