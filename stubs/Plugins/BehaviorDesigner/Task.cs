// Stand-in for Behavior Designer's Task, Action, Conditional and TaskStatus: the leaves of a tree, run by Behavior.
using System.Collections;
using UnityEngine;
using BehaviorDesigner.Runtime;

namespace BehaviorDesigner.Runtime.Tasks
{
    public enum TaskStatus { Inactive, Failure, Success, Running }

    public abstract class Task
    {
        protected GameObject gameObject;
        protected Transform transform;

        [SerializeField] private string friendlyName = "";
        public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }
        public int ID { get; set; }
        public Behavior Owner { get; set; }

        internal TaskStatus m_Status = TaskStatus.Inactive;
        internal int m_StartedTick = -1;
        internal Behavior m_Claim;

        public virtual void OnAwake() { }
        public virtual void OnStart() { }
        public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
        public virtual void OnEnd() { }
        public virtual void OnBehaviorComplete() { }
        public virtual void OnReset() { }
        public virtual void OnCollisionEnter2D(Collision2D collision) { }
        public virtual void OnDrawGizmos() { }

        internal void Bind(Behavior owner)
        {
            Owner = owner;
            gameObject = owner.gameObject;
            transform = owner.transform;
        }

        protected T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        // Runs on the Owner; stopped when the behavior is disabled.
        protected Coroutine StartCoroutine(IEnumerator routine) { return Owner.StartTaskCoroutine(routine); }
        protected GameObject GetDefaultGameObject(GameObject go) { return go == null ? gameObject : go; }

        public override string ToString() { return string.IsNullOrEmpty(friendlyName) ? GetType().Name : friendlyName; }
    }

    public abstract class Action : Task { }

    public abstract class Conditional : Task { }
}
