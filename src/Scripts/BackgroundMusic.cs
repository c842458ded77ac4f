/*
 * Manages one global looping music source shared by every instance. Each enabled instance pushes
 * the current clip and relative volume onto a static stack and switches to its own clip. Disabling
 * pops that entry and switches back, so nested music regions restore in order. Switches, fades,
 * pauses and resumes ramp the volume in coroutines and raise the Transition flag read through
 * Busy.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Mivador;

public class BackgroundMusic : MonoBehaviour {

    [SerializeField] float volume = 1f;
    [SerializeField] AudioClip clip;

    void OnEnable() {
        Push();
    }

    void OnDisable() {
        Pop();
    }

    public void Push() {
        if( bgm) {
            // Volume is stored relative to DefaultVolume: 0.3 is stored as 0.5, which CoSwitch
            // turns back into 0.6 × 0.5 = 0.3.
            stack.Push( Tuple.Create( bgm.clip, bgm.volume / DefaultVolume ) );
            lock( bgm) {
                // A running switch is stopped before a new one starts, and the new one continues
                // from whatever volume the old one reached.
                if( switchRoutine != null) {
                    Singleton<CoroutineUtil>.shared.StopCoroutine( switchRoutine );
                }
                var id = string.Format("push-{0}", stack.Count);
                switchRoutine = Singleton<CoroutineUtil>.shared.StartCoroutine( CoSwitch(clip, volume, id) );
            }
        } else {
            // With no source yet, CoPlay creates it and nothing is pushed, so the matching Pop
            // finds an empty stack and does nothing.
            StartCoroutine( CoPlay(clip, volume) );
        }
    }

    public void Pop() {
        if( stack.Count > 0) {
            var id = string.Format("pop-{0}", stack.Count);
            var old = stack.Pop();
            lock( bgm) {
                if( switchRoutine != null) {
                    Singleton<CoroutineUtil>.shared.StopCoroutine( switchRoutine );
                }
                var _switch = CoSwitch(old.Item1, old.Item2, id);
                switchRoutine = Singleton<CoroutineUtil>.shared.StartCoroutine( _switch );
            }
        }
    }

    public void FadeOut() {
        StartCoroutine( CoFadeOut() );
    }

    static IEnumerator CoSwitch( AudioClip clip, float volumeMultiplier , string id) {
        if(!bgm) {
            Transition = false;
            switchRoutine = null;
            yield break;
        }
        Transition = true;

        // A different clip fades out at one volume unit per second, stops, waits a frame and
        // restarts with the new clip. The same clip only ramps up, and a target below the current
        // volume is set at once.
        if( bgm.clip != clip) {
            while(bgm.volume > 0) {
                bgm.volume -= Time.deltaTime;
                yield return null;
            }
            bgm.Stop();
            bgm.volume = 0;
            yield return null;

            bgm.clip = clip;
            bgm.Play();
        }
        var vol = DefaultVolume * volumeMultiplier;
        while(bgm.volume < vol) {
            bgm.volume += Time.deltaTime;
            yield return null;
        }
        bgm.volume = vol;
        switchRoutine = null;
        Transition = false;
    }

    public static bool Busy {
        get {
            return Transition;
        }
    }

    public static AudioSource CurrentSource {
        get {
            return bgm;
        }
    }

    public static IEnumerator CoPlay(AudioClip clip, float volumeMultifier = 1) {
        if(!clip) {
            yield break; 
        }
        yield return null;
        // The source is created once, one frame after the call, and kept across scene loads.
        if( !bgm) {
            var go = new GameObject("BGM");
            DontDestroyOnLoad( go );
            bgm = go.AddComponent<AudioSource>();
        }

        bgm.volume = 0;
        bgm.loop = true;
        bgm.clip = clip;
        bgm.Play();

        Transition = true;
        var vol = DefaultVolume * volumeMultifier;
        while(bgm.volume < vol) {
            bgm.volume += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        bgm.volume = vol;
        Transition = false;
    }

    public static IEnumerator CoFadeOut() {
        if( !bgm || !bgm.isPlaying) {
            yield break;
        }
        Transition = true;
        while(bgm.volume > 0) {
            // Unscaled time keeps the fade going while the game is paused.
            bgm.volume -= Time.unscaledDeltaTime;
            yield return new WaitForEndOfFrame();
        }
        Transition = false;
        bgm.Stop();
    }

    public static IEnumerator CoPause( float targetVolume = 0) {
        if( !bgm) {
            yield break;
        }
        Transition = true;
        // Steps down 0.1 every 0.1 real seconds; it pauses only when the target is 0, and
        // otherwise settles exactly on the target.
        while(bgm.volume > targetVolume) {
            bgm.volume -= 0.1f;
            yield return new WaitForSecondsRealtime(0.1f);
        }

        if(Mathf.Approximately(targetVolume, 0)) {
            bgm.Pause();
        } else {
            bgm.volume = targetVolume;
        }
        Transition = false;
    }

    public static IEnumerator CoResume() {
        if( !bgm) {
            yield break;
        }

        // Only a source left near zero volume, as CoPause(0) leaves it, is unpaused; the ramp
        // always ends at DefaultVolume, not at the multiplier of the last switch.
        if(Mathf.Approximately(bgm.volume, 0)) {
            bgm.UnPause();
        }
        Transition = true;
        while(bgm.volume < DefaultVolume) {
            bgm.volume += Time.deltaTime;
            yield return null;
        }
        bgm.volume = DefaultVolume;
        Transition = false;
    }

    const float DefaultVolume = 0.6f;
    static bool Transition = false;
    static Stack<Tuple<AudioClip, float>> stack = new Stack<Tuple<AudioClip, float>>();
    static AudioSource bgm;
    static AudioListener listener;
    static Coroutine switchRoutine;
}
