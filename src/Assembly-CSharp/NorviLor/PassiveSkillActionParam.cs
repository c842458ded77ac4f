/*
 * Supplies a fixed serialized string as Param, which PassiveSkillBase can insert into the skill's
 * localized description; Active and Deactive do nothing.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillActionParam : MonoBehaviour, IPassiveSkillAction
    {
        [SerializeField]
        string param;
        public object Param
        {
            get
            {
                return param;
            }
        }

        public void Active(UnitController uc)
        {
            
        }

        public void Deactive(UnitController uc)
        {
            
        }
    }
}
