// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener: no sound is made, but a source keeps
// its settings and plays for its clip's length (looping ones until stopped), so isPlaying reads as in Unity.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Length of a placeholder clip (seconds).</summary>
        public const float PlaceholderLength = 1f;
        AudioClip() { }
        public float length { get; internal set; } = PlaceholderLength;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop, m_PlayOnAwake = true;
        bool m_Playing, m_Paused;
        float m_StartedAt, m_PausedAt;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        // Seconds into the clip; a non-looping source stops at the clip's end.
        float Elapsed { get { return (m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartedAt; } }
        public float time { get { return m_Playing ? Elapsed : 0f; } set { m_StartedAt = (m_Paused ? m_PausedAt : Time.unscaledTime) - value; } }
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (m_Clip == null || (!m_Loop && Elapsed >= m_Clip.length)) { m_Playing = false; return false; }
                return true;
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            m_Playing = m_Clip != null; m_Paused = false; m_StartedAt = Time.unscaledTime;
        }
        /// <summary>
        /// Starts at once and ignores time; Unity starts the clip at that DSP time.
        /// </summary>
        public void PlayScheduled(double time) { Play(); }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { if (m_Playing && !m_Paused) { m_Paused = true; m_PausedAt = Time.unscaledTime; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_StartedAt += Time.unscaledTime - m_PausedAt; } }

        internal override void OnEngineEnable() { if (m_PlayOnAwake && m_Clip != null) Play(); }
        internal override void OnEngineDisable() { Stop(); }
    }
}
