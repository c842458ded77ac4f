/*
 * Adds nothing to PassiveSkillMonitorBase, so it behaves exactly like its base.
 */
using UnityEngine;

namespace NorviLor
{
    public class MonitorAlways : PassiveSkillMonitorBase
    {
    }
}
