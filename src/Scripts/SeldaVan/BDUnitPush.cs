/*
 * In OnStart, kicks the current Pushable, if one exists, passing this task's object.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using LordeTo;
using SCBInput;

namespace SeldaVan
{
    [TaskCategory("SCB/Movement")]
    public class BDUnitPush : Action
    {
        public override void OnStart()
        {
            if(Pushable.Current)
            {
                Pushable.Current.Kick(this.gameObject);
            }
        }
    }
}
