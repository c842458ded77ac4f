// Stand-ins for tasks of Behavior Designer's task library that the game's trees use: Idle (runs until aborted),
// CompareSharedBool and SetSharedBool (a tree's bool variable, such as the "hit" that the game's UnitHit sets; the game's
// SharedBool, a SharedVariable<bool>, fills their fields) and CompareSharedInt (an int variable, such as the HP BDGetHp reads).
using BehaviorDesigner.Runtime.Tasks;

namespace BehaviorDesigner.Runtime.Tasks
{
    public class Idle : Action
    {
        public override TaskStatus OnUpdate() { return TaskStatus.Running; }
    }
}

namespace BehaviorDesigner.Runtime.Tasks.Unity.SharedVariables
{
    public class CompareSharedBool : Conditional
    {
        public SharedVariable<bool> variable;
        public SharedVariable<bool> compareTo;

        public override TaskStatus OnUpdate() { return variable.Value == compareTo.Value ? TaskStatus.Success : TaskStatus.Failure; }
    }

    public class CompareSharedInt : Conditional
    {
        public SharedVariable<int> variable;
        public SharedVariable<int> compareTo;

        public override TaskStatus OnUpdate() { return variable.Value == compareTo.Value ? TaskStatus.Success : TaskStatus.Failure; }
    }

    public class SetSharedBool : Action
    {
        public SharedVariable<bool> targetValue;
        public SharedVariable<bool> targetVariable;

        public override TaskStatus OnUpdate()
        {
            targetVariable.Value = targetValue.Value;
            return TaskStatus.Success;
        }
    }
}
