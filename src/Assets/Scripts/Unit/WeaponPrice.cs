/*
 * Pushes the inspector's per-grade price table into the weapon data manager on Awake, replacing
 * any earlier prices. ToDictionary throws ArgumentException if two entries share a grade.
 */
using System.Linq;
using NorviLor;
using UnityEngine;
using Mivador;

namespace SeldaVan
{
    [DisallowMultipleComponent]
    public class WeaponPrice : MonoBehaviour
    {
        [System.Serializable]
        class PricePerGrade
        {
            public WeaponGradeEnum Grade;
            public int Price;
        }
        [SerializeField]
        PricePerGrade[] config;

        void Awake()
        {
            Singleton<WeaponDataProviderMgr>.shared.InitPrices(config.ToDictionary(m => m.Grade, m => m.Price));
        }
    }
}
