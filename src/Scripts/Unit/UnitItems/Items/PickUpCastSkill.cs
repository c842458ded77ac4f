/*
 * On press, spawns Prefab at the owning unit's position when one is set, then posts a Cast AI
 * message to that unit. Any exception, such as from a missing Mgr or message center, is swallowed,
 * and release returns false.
 */
using Mivador;
using SCB;
using UnityEngine;

namespace NorviLor
{
    public class PickUpCastSkill : ItemBase
    {
        public GameObject Prefab;

        public override bool OnConsumeBtnDown()
        {
            try
            {
                if(Prefab != null)
                {
                    GameObject go = GameObject.Instantiate(Prefab);
                    go.transform.position = this.Mgr.UC.transform.position;
                }
                this.Mgr.UC.GetComponent<SeldaVan.UnitBehaviorTreeMsgCenter>().PostAIMessage("Cast", null);
            }
            catch
            {
            }
            return true;
        }

        public override bool OnConsumeBtnUp()
        {
            return false;
        }
    }
}
