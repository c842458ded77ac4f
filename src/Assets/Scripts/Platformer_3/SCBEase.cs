/*
 * Each instance holds the state of one run. StartEasing resets that state and registers the
 * instance with a single shared Updater, which calls Tick once per frame until it returns false.
 * Finish always sends OnEasing(1) first, then OnFinish and the onComplete callback. _version
 * changes on every start and cancel, which lets Finish detect a restart or cancel made from inside
 * a callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SCB
{
    /// <summary>
    /// 缓动计时器: StartEasing后每帧按Time.deltaTime推进(受timeScale影响), 进度经缓动函数换算后回调OnEasing(0~1), 到时回调OnFinish
    /// 运行中的计时器由一个隐藏的常驻GameObject(Updater)每帧推进, 调用方不需要挂组件, 切换场景也不会中断
    /// </summary>
    public class SCBEase
    {
        public enum EaseType
        {
            linear,
            easeInSine,
            easeOutCubic
        }

        /// <summary>
        /// 每帧回调缓动后的进度(最后一次为1)
        /// </summary>
        public event Action<float> OnEasing;

        /// <summary>
        /// 计时结束(Cancel不会触发)
        /// </summary>
        public event Action OnFinish;

        /// <summary>
        /// Shared by all instances and created on the first StartEasing with a positive duration.
        /// </summary>
        private static Updater _updater;

        private float _duration;
        private float _elapsed;
        private EaseType _ease;
        private Action _onComplete;
        /// <summary>
        /// Starts true, so an instance that was never started reports itself finished.
        /// </summary>
        private bool _finished = true;
        /// <summary>
        /// That frame's deltaTime covers time before the start, so the first Tick in that frame is
        /// skipped.
        /// </summary>
        private int _startFrame;
        private int _version;

        public bool IsFinished
        {
            get { return _finished; }
        }

        /// <summary>
        /// 当前进度(缓动后), 0~1
        /// </summary>
        public float Percentage { get; private set; }

        public void StartEasing(float duration, EaseType ease = EaseType.linear, Action onComplete = null)
        {
            // A bump here makes a Finish still in progress from an earlier run stop after its
            // OnEasing call.
            _version++;
            _duration = duration;
            _ease = ease;
            _onComplete = onComplete;
            _elapsed = 0f;
            _finished = false;
            _startFrame = Time.frameCount;
            Percentage = 0f;

            // A zero or negative duration finishes before this method returns, with every callback
            // fired and the updater never touched.
            if (duration <= 0f)
            {
                Finish();
                return;
            }
            if (_updater == null)
            {
                var go = new GameObject("SCBEase");
                go.hideFlags = HideFlags.HideAndDontSave;
                UnityEngine.Object.DontDestroyOnLoad(go);
                _updater = go.AddComponent<Updater>();
            }
            // Add ignores duplicates, so restarting a running instance keeps a single entry.
            _updater.Add(this);
        }

        public void Cancel()
        {
            // The instance is not removed from the updater here; its next Tick returns false and
            // the updater drops it.
            _version++;
            _onComplete = null;
            _finished = true;
        }

        /// <summary>
        /// 推进一帧, 返回是否还在运行
        /// </summary>
        private bool Tick(float deltaTime)
        {
            if (_finished)
            {
                return false;
            }
            // Returning true keeps it registered without advancing it.
            if (_startFrame == Time.frameCount)
            {
                return true;
            }
            _elapsed += deltaTime;
            // For example, with duration 1 and easeOutCubic, elapsed 0.5 gives u = 0.5 and 1 -
            // 0.125 = 0.875. Reaching the duration goes through Finish, so the last value is
            // exactly 1.
            if (_elapsed >= _duration)
            {
                Finish();
            }
            else
            {
                Percentage = Evaluate(_ease, _elapsed / _duration);
                OnEasing?.Invoke(Percentage);
            }
            return !_finished;
        }

        private void Finish()
        {
            int version = _version;
            Percentage = 1f;
            OnEasing?.Invoke(1f);
            // An OnEasing handler restarted or cancelled this instance, so this run ends here
            // without OnFinish or onComplete and without touching the new state.
            if (version != _version)
            {
                return;
            }
            _finished = true;
            // The callback is copied and cleared before the handlers run, so a StartEasing made
            // from OnFinish keeps its own callback while the old one still runs once.
            var onComplete = _onComplete;
            _onComplete = null;
            OnFinish?.Invoke();
            onComplete?.Invoke();
        }

        private static float Evaluate(EaseType ease, float t)
        {
            t = Mathf.Clamp01(t);
            switch (ease)
            {
                case EaseType.easeInSine:
                    // For example, t = 0.5 gives 1 - cos(pi/4), about 0.293.
                    return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
                case EaseType.easeOutCubic:
                    float u = 1f - t;
                    return 1f - u * u * u;
                default:
                    return t;
            }
        }

        /// <summary>
        /// 每帧推进所有运行中的计时器
        /// </summary>
        private sealed class Updater : MonoBehaviour
        {
            private readonly List<SCBEase> _running = new List<SCBEase>();

            public void Add(SCBEase ease)
            {
                if (!_running.Contains(ease))
                {
                    _running.Add(ease);
                }
            }

            private void Update()
            {
                float deltaTime = Time.deltaTime;
                // A snapshot is iterated, so callbacks that add or restart instances don't break
                // the loop.
                foreach (var ease in _running.ToArray())
                {
                    bool running;
                    try
                    {
                        running = ease.Tick(deltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        // An exception is logged, and the instance stays only if it has not
                        // finished; one thrown from OnFinish comes after _finished is set, so the
                        // instance is dropped.
                        running = !ease._finished;
                    }
                    if (!running)
                    {
                        _running.Remove(ease);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 带起止值的缓动计时器, 调用方在OnEasing里用StartValue/TargetValue插值
    /// </summary>
    public class SCBEase<T> : SCBEase
    {
        /// <summary>
        /// Only stores the two values; nothing here reads them.
        /// </summary>
        public T StartValue;
        public T TargetValue;
    }
}
