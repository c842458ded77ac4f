/*
 * Behavior Designer tree component added through the component menu; all behaviour comes from
 * Behavior.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [AddComponentMenu("Behavior Designer/Behavior Tree")]
    public class BehaviorTree : Behavior
    {
    }
}
