// Stand-in for Unity's animation components (Animator, legacy Animation) and assets: no poses are
// evaluated; an Animator keeps its parameters, layer weights and the state last played (entering and leaving
// the StateMachineBehaviours put on a state), enters a state by its trigger, plays the state's clip once, after
// Update each frame, sets the float fields its curves animate and sends the clip's events to the object's scripts at their
// times; an Animation plays its clip for a placeholder clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        /// <summary>Length of a placeholder clip (seconds).</summary>
        public const float PlaceholderLength = 1f;
        internal readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();
        internal readonly List<(string path, System.Type type, string property, AnimationCurve curve)> m_Curves = new List<(string, System.Type, string, AnimationCurve)>();
        public AnimationClip() { }
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
        /// <summary>Animates a float of the type's component on the object at relativePath: its serialized field, by Unity's property name ("m_Alpha").</summary>
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve) { m_Curves.Add((relativePath, type, propertyName, curve)); }
    }

    /// <summary>A call to a script's method at a time of a clip.</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public string stringParameter { get; set; }
        public float time { get; set; }
    }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo { }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<int, object> m_Params = new Dictionary<int, object>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_States = new Dictionary<int, int>();
        readonly Dictionary<int, List<StateMachineBehaviour>> m_StateBehaviours = new Dictionary<int, List<StateMachineBehaviour>>();

        // FNV-1a: a stable id per name.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_Params[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return m_Params.TryGetValue(id, out var v) && v is bool b && b; }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_Params[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Params[id] = false; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_Params[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return m_Params.TryGetValue(id, out var v) && v is float f ? f : 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_Params[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return m_Params.TryGetValue(id, out var v) && v is int i ? i : 0; }

        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) { return m_LayerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layer = Mathf.Max(layer, 0);
            int hash = StringToHash(stateName);
            if (m_States.TryGetValue(layer, out var old)) foreach (var b in Behaviours(old)) b.OnStateExit(this, default, layer);
            m_States[layer] = hash;
            if (layer == 0) { m_ClipTime = 0f; m_Clip = m_Clips.TryGetValue(hash, out var clip) ? clip : null; }
            foreach (var b in Behaviours(hash)) b.OnStateEnter(this, default, layer);
        }

        // The controller asset's states with their clips, each entered by a trigger or, without one, when the Animator is
        // enabled (a clone shares them), and the clip of the base layer's state playing.
        [SerializeField] Dictionary<int, AnimationClip> m_Clips = new Dictionary<int, AnimationClip>();
        [SerializeField] Dictionary<int, string> m_Triggers = new Dictionary<int, string>();
        [SerializeField] string m_DefaultState;
        [SerializeField] AnimatorUpdateMode m_UpdateMode;
        AnimationClip m_Clip;
        float m_ClipTime;
        static readonly List<Animator> s_Playing = new List<Animator>();

        public AnimatorUpdateMode updateMode { get { return m_UpdateMode; } set { m_UpdateMode = value; } }

        /// <summary>Gives a state its clip and the trigger that enters it, as the controller asset holds them (for the host and tests).</summary>
        public void AddState(string stateName, AnimationClip clip, string trigger = null)
        {
            m_Clips[StringToHash(stateName)] = clip;
            if (trigger != null) m_Triggers[StringToHash(trigger)] = stateName;
            else if (string.IsNullOrEmpty(m_DefaultState)) m_DefaultState = stateName;
        }

        internal override void OnEngineEnable()
        {
            s_Playing.Add(this);
            if (!string.IsNullOrEmpty(m_DefaultState)) Play(m_DefaultState);
        }

        internal override void OnEngineDisable() { s_Playing.Remove(this); }

        /// <summary>Advances the playing clips and sends the events they pass (the engine calls it once a frame).</summary>
        internal static void UpdateAll()
        {
            foreach (var a in s_Playing.ToArray())
            {
                if (!s_Playing.Contains(a)) continue;
                foreach (var t in a.m_Triggers)
                    if (a.GetBool(t.Key)) { a.ResetTrigger(t.Key); a.Play(t.Value); }
                if (a.m_Clip == null) continue;
                float from = a.m_ClipTime, to = a.m_ClipTime += a.m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                foreach (var c in a.m_Clip.m_Curves)
                {
                    var target = string.IsNullOrEmpty(c.path) ? a.transform : a.transform.Find(c.path);
                    var component = target != null ? target.GetComponent(c.type) : null;
                    if (component != null) component.GetType().GetField(c.property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.SetValue(component, c.curve.Evaluate(to));
                }
                foreach (var e in a.m_Clip.m_Events.ToArray())
                    if (e.time >= from && e.time < to) Engine.SendToScripts(a.gameObject, e.functionName, e.stringParameter);
            }
        }

        internal static void Clear() { s_Playing.Clear(); }
        /// <summary>Puts a StateMachineBehaviour on a state, as the controller asset holds it (for the host and tests).</summary>
        public void AddStateBehaviour(string stateName, StateMachineBehaviour behaviour)
        {
            int hash = StringToHash(stateName);
            if (!m_StateBehaviours.TryGetValue(hash, out var list)) m_StateBehaviours[hash] = list = new List<StateMachineBehaviour>();
            list.Add(behaviour);
        }
        StateMachineBehaviour[] Behaviours(int state) { return m_StateBehaviours.TryGetValue(state, out var list) ? list.ToArray() : new StateMachineBehaviour[0]; }
        /// <summary>Whether stateName was the state last played on the layer (for the host and tests).</summary>
        public bool IsPlayingState(string stateName, int layer = 0) { return m_States.TryGetValue(layer, out var s) && s == StringToHash(stateName); }
    }

    public sealed class Animation : Behaviour
    {
        [SerializeField] AnimationClip m_Clip;
        [SerializeField] bool m_PlayAutomatically = true;
        bool m_Playing;
        float m_StartedAt;

        public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public bool isPlaying
        {
            get
            {
                if (m_Playing && Time.time - m_StartedAt >= AnimationClip.PlaceholderLength) m_Playing = false;
                return m_Playing;
            }
        }
        public bool Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return false;
            m_Playing = true; m_StartedAt = Time.time;
            return true;
        }

        internal override void OnEngineEnable() { if (m_PlayAutomatically) Play(); }
        internal override void OnEngineDisable() { m_Playing = false; }
    }
}
