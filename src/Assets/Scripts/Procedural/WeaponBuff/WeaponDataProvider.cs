/*
 * A scene-side bootstrap that feeds inspector data into the weapon data manager. Its Start
 * coroutine clears the manager and copies the drop groups. It then waits frame by frame until
 * BuffConfigured is set before registering weapon prefabs, asking each child buff data component
 * to add itself, and copying the grade colours. Finally it waits one more frame and removes only
 * this component, not its GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Mivador;
using NorviLor;

namespace SeldaVan {
    public class WeaponDataProvider : MonoBehaviour {
        [Serializable]
        public class DataProviderItem {
            public int priority;
            public List<GameObject> ListPrefabs = new List<GameObject>();
        }

        [Serializable]
        public class DataProviderGroup {
            public string key;
            public List<DataProviderItem> Items = new List<DataProviderItem>();
        }

        public List<GameObject> AllWeaponPrefabs = new List<GameObject>();
        public List<DataProviderGroup> ListGroup = new List<DataProviderGroup>();

        public List<WeaponGradeColor> ListWeaponGradeColor = new List<WeaponGradeColor>();

        IEnumerator Start() {
            var provider = Singleton<WeaponDataProviderMgr>.shared;
            provider.ClearAll ();

            provider.ListGroup.AddRange (ListGroup);
            // The groups are copied before this wait, so they are already in the manager while
            // buff configs are still pending.
            while (provider.BuffConfigured == false) {
                yield return null;
            }

            foreach (var prefab in AllWeaponPrefabs) {
                // Prefabs without an IWeapon component are skipped silently.
                if (prefab.GetComponent<IWeapon> () != null) {
                    provider.AllWeaponPrefabs.Add (prefab.GetComponent<IWeapon> ());
                }
            }

            var children = GetComponentsInChildren<BuffDataMonobehaviour>();
            // With no child buff data the coroutine ends here, so grade colours are not copied and
            // this component is not destroyed.
            if (children == null || children.Length == 0) {
                yield break;
            }

            foreach (var child in children) {
                child.AddData2Mgr ();
            }

            foreach (var weaponGradeColor in ListWeaponGradeColor) {
                provider.DictWeaponGradeColor [weaponGradeColor.Grade] = weaponGradeColor.Color;
            }

            yield return null;
            Destroy (this);
        }
    }
}
