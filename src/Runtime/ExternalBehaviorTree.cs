/*
 * Serializable tree asset type; everything is inherited from ExternalBehavior and nothing is
 * added.
 */
using System;

namespace BehaviorDesigner.Runtime
{
    [Serializable]
    public class ExternalBehaviorTree : ExternalBehavior
    {
    }
}
