/*
 * Shows a configured effect prefab on the unit while a property is positive. OnPropertyChanged
 * spawns the effect when the value rises from about zero and retires it when the value falls back
 * to about zero. A change between two positive values does nothing.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVan
{
    public class UnitPropertyFx : MonoBehaviour
    {
        [Serializable]
        class FX {
            public string Property;
            public GameObject Prefab;
        }

        class FxComparer : IEqualityComparer<FX>
        {
            /// <summary>
            /// Configurations count as duplicates when their Property strings match.
            /// </summary>
            public bool Equals(FX x, FX y)
            {
                return x.Property.Equals(y.Property);
            }

            public int GetHashCode (FX obj)
            {
                return obj.Property.GetHashCode();
            }
        }

        [SerializeField]
        FX[] configurations;

        Dictionary<string, GameObject> config;
        Dictionary<string, GameObject> fxMap;

        public void OnPropertyChanged(string key, float oldVal, float newVal)
        {
            if (Mathf.Approximately(oldVal, 0.0f) && newVal > 0.0f) {
                // change 0 to (1.0E-4, inf)
                GameObject oldfx;
                // Any effect already mapped to the key is destroyed first, so only one exists per
                // key.
                if (fxMap.TryGetValue(key, out oldfx))
                {
                    Destroy(oldfx);
                }

                GameObject prefab;
                if (config.TryGetValue(key, out prefab))
                {
                    GameObject fx = Instantiate(prefab, transform);
                    fx.transform.localPosition = Vector3.zero;
                    fxMap[key] = fx;
                }
            }
            else if (Mathf.Approximately(newVal, 0.0f) && oldVal > 0.0f) {
                // change (1.0E-4, inf) to 0
                GameObject fx;
                if (fxMap.TryGetValue(key, out fx))
                {
                    fxMap.Remove(key);
                    // Particles are stopped and the object is kept for 5 seconds so they can fade
                    // out instead of vanishing.
                    foreach (var m in fx.GetComponentsInChildren<ParticleSystem>())
                    {
                        m.Stop();
                    }
                    Destroy(fx, 5.0f);
                }
            }
        }

        void Awake()
        {
            // Distinct keeps the first entry per property, so duplicate configurations don't make
            // ToDictionary throw.
            config = configurations.Distinct(new FxComparer()).ToDictionary(m => m.Property, m => m.Prefab);
            fxMap = new Dictionary<string, GameObject>();
        }
    }
}
