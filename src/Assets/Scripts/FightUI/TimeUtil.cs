/*
 * Keeps game time frozen while any pause level is held, using a set of levels that all callers
 * share. The first Pause, made while nothing is held and no ramp is running, saves the current
 * timeScale. Unpause restores that scale only after the last level is released, either at once or
 * through a hidden Interpolator that ramps it up in real time and clears the shared handle when it
 * finishes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 按级别暂停游戏时间: 任一级别暂停时timeScale为0, 全部级别解除后恢复暂停前的timeScale
/// </summary>
public static class TimeUtil
{
    private const float InterpolateSeconds = 0.5f;

    private static readonly HashSet<PauseLevel> _paused = new HashSet<PauseLevel>();
    private static float _resumeScale = 1f;
    private static Interpolator _interpolator;

    public static void Pause(PauseLevel level)
    {
        // The scale is saved only from an unpaused, unramped state; at any other moment timeScale
        // is 0 or partway up a ramp. A saved value of 0 would never resume, so 1 is used in its
        // place.
        if (_paused.Count == 0 && _interpolator == null)
        {
            _resumeScale = Time.timeScale > 0f ? Time.timeScale : 1f;
        }
        // A Pause during a ramp kills the ramp, so the ramp can't raise timeScale behind the
        // pause.
        StopInterpolation();
        _paused.Add(level);
        Time.timeScale = 0f;
    }

    /// <param name="interpolate">逐渐恢复timeScale(按真实时间)</param>
    /// <param name="forceUnpause">解除所有级别的暂停</param>
    public static void Unpause(PauseLevel level, bool interpolate = false, bool forceUnpause = false)
    {
        if (forceUnpause)
        {
            _paused.Clear();
        }
        else
        {
            _paused.Remove(level);
        }
        // Other levels still hold the pause; for example, releasing Battle while Game is held
        // leaves timeScale at 0.
        if (_paused.Count > 0)
        {
            return;
        }
        StopInterpolation();
        if (interpolate)
        {
            var go = new GameObject("TimeUtil");
            // The helper object is hidden and survives scene loads, so a ramp isn't cut off by a
            // level change.
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            _interpolator = go.AddComponent<Interpolator>();
            _interpolator.Target = _resumeScale;
        }
        else
        {
            Time.timeScale = _resumeScale;
        }
    }

    /// <summary>
    /// 清除所有暂停, timeScale恢复为1
    /// </summary>
    public static void Reset()
    {
        StopInterpolation();
        _paused.Clear();
        _resumeScale = 1f;
        Time.timeScale = 1f;
    }

    private static void StopInterpolation()
    {
        if (_interpolator != null)
        {
            Object.Destroy(_interpolator.gameObject);
        }
        _interpolator = null;
    }

    /// <summary>
    /// 按真实时间把timeScale从0逐渐恢复到Target, 完成后销毁自身
    /// </summary>
    private sealed class Interpolator : MonoBehaviour
    {
        public float Target = 1f;
        private float _time;

        private void Update()
        {
            _time += Time.unscaledDeltaTime;
            // Real time drives the ramp, since scaled time would barely advance at timeScale 0.
            // For example, with Target 1 and 0.25 s elapsed, timeScale becomes 0.5; Lerp clamps
            // past 0.5 s.
            Time.timeScale = Mathf.Lerp(0f, Target, _time / InterpolateSeconds);
            if (_time >= InterpolateSeconds)
            {
                // Clearing the handle lets the next Pause save a fresh resume scale.
                _interpolator = null;
                Destroy(gameObject);
            }
        }
    }
}
