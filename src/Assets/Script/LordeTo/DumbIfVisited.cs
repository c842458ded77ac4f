/*
 * Destroys every Interaction, BehaviorTree, Fungus Flowchart and DialogTrigger on this object and
 * its children, inactive ones included, leaving the object visible but unable to react.
 */
using UnityEngine;

namespace LordeTo
{
    public class DumbIfVisited : MonoBehaviour, ISerializedObject
    {
        public void SetAsEmpty()
        {
            foreach (var i in GetComponentsInChildren<Interaction>(true))
            {
                Destroy(i);
            }
            foreach (var bt in GetComponentsInChildren<BehaviorDesigner.Runtime.BehaviorTree>(true))
            {
                Destroy(bt);
            }
            foreach (var fc in GetComponentsInChildren<Fungus.Flowchart>(true))
            {
                Destroy(fc);
            }
            foreach (var fc in GetComponentsInChildren<DialogTrigger>(true))
            {
                Destroy(fc);
            }
        }
    }
}
