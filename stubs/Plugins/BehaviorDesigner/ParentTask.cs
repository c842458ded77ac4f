// Stand-in for Behavior Designer's ParentTask, Composite and Decorator, with the Sequence, Selector, Parallel and Inverter trees are built from,
// and the lower-priority conditional abort of a composite.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
    // Behavior runs a parent so: while CanExecute(), start Children[CurrentChildIndex()] and report its end to OnChildExecuted;
    // the parent then ends with Decorate(last child status). A parallel parent runs all its children at once until OverrideStatus() is not Running.
    public abstract class ParentTask : Task
    {
        [SerializeField] protected List<Task> children = new List<Task>();

        public List<Task> Children { get { return children; } set { children = value; } }
        public void AddChild(Task child, int index) { children.Insert(index, child); }

        public virtual bool CanRunParallelChildren() { return false; }
        public virtual int CurrentChildIndex() { return 0; }
        public virtual bool CanExecute() { return true; }
        public virtual void OnChildStarted() { }
        public virtual void OnChildExecuted(TaskStatus childStatus) { }
        public virtual void OnChildExecuted(int childIndex, TaskStatus childStatus) { }
        public virtual TaskStatus Decorate(TaskStatus status) { return status; }
        public virtual TaskStatus OverrideStatus() { return TaskStatus.Running; }
        public virtual void OnConditionalAbort(int childIndex) { }

        internal Task m_RunningChild;
        internal TaskStatus m_LastChildStatus;
        internal List<Task> m_Pending;
    }

    /// LowerPriority: while a later sibling of this composite runs, the conditionals that begin this composite are evaluated each tick;
    /// when one of them changes its result, the running sibling is aborted and the parent runs again from this composite.
    public enum AbortType { None, LowerPriority }

    public abstract class Composite : ParentTask
    {
        [SerializeField] protected AbortType abortType = AbortType.None;
        public AbortType AbortType { get { return abortType; } set { abortType = value; } }
    }

    public abstract class Decorator : ParentTask { }

    public class Sequence : Composite
    {
        private int index;
        private TaskStatus status = TaskStatus.Inactive;

        public override int CurrentChildIndex() { return index; }
        public override bool CanExecute() { return index < children.Count && status != TaskStatus.Failure; }
        public override void OnChildExecuted(TaskStatus childStatus) { index++; status = childStatus; }
        public override void OnConditionalAbort(int childIndex) { index = childIndex; status = TaskStatus.Inactive; }
        public override void OnEnd() { index = 0; status = TaskStatus.Inactive; }
    }

    public class Selector : Composite
    {
        private int index;
        private TaskStatus status = TaskStatus.Inactive;

        public override int CurrentChildIndex() { return index; }
        public override bool CanExecute() { return index < children.Count && status != TaskStatus.Success; }
        public override void OnChildExecuted(TaskStatus childStatus) { index++; status = childStatus; }
        public override void OnConditionalAbort(int childIndex) { index = childIndex; status = TaskStatus.Inactive; }
        public override void OnEnd() { index = 0; status = TaskStatus.Inactive; }
    }

    /// Runs all children together: fails as soon as one fails, succeeds when all have succeeded.
    public class Parallel : Composite
    {
        private TaskStatus[] statuses;

        public override bool CanRunParallelChildren() { return true; }
        public override void OnStart() { statuses = new TaskStatus[children.Count]; }
        public override void OnChildExecuted(int childIndex, TaskStatus childStatus) { statuses[childIndex] = childStatus; }
        public override TaskStatus OverrideStatus()
        {
            var all = true;
            foreach (var s in statuses)
            {
                if (s == TaskStatus.Failure) return TaskStatus.Failure;
                if (s != TaskStatus.Success) all = false;
            }
            return all ? TaskStatus.Success : TaskStatus.Running;
        }
    }

    public class Inverter : Decorator
    {
        private TaskStatus status = TaskStatus.Inactive;

        public override bool CanExecute() { return status == TaskStatus.Inactive || status == TaskStatus.Running; }
        public override void OnChildExecuted(TaskStatus childStatus) { status = childStatus; }
        public override TaskStatus Decorate(TaskStatus s)
        {
            return s == TaskStatus.Success ? TaskStatus.Failure : s == TaskStatus.Failure ? TaskStatus.Success : s;
        }
        public override void OnEnd() { status = TaskStatus.Inactive; }
    }
}
