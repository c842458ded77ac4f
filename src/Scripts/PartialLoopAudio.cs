/*
 * Plays a clip once from its start, then keeps replaying it from LoopTime, giving an intro
 * followed by a looping tail; playing and stopping fade the volume in and out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PartialLoopAudio : MonoBehaviour
{
    [SerializeField] bool playOnAwake;
    [SerializeField] float loopTime;

    AudioSource source;
    Coroutine playRoutine;

    public float LoopTime
    {
        get{ return loopTime; }
        set{ loopTime = value; }
    }

    void Awake()
    {
        source = GetComponent<AudioSource>();
        // The source's own looping is turned off because CoPlay restarts it by hand.
        source.Stop();
        source.loop = false;
    }

    void Start()
    {
        if ( playOnAwake ){
            Play();
        }
    }

    public void Play(AudioClip clip = null)
    {
        // Cancels any previous play or stop routine so only one controls the source.
        StopAllCoroutines();
        playRoutine = StartCoroutine(CoPlay(clip));
    }

    IEnumerator CoPlay(AudioClip clip)
    {
        if ( source.isPlaying ){
            while ( source.volume > 0 ){
                source.volume -= Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }
            source.Stop();
        }
        source.volume = 0;
        // A null clip replays whatever the source already holds.
        if ( clip ){
            source.clip = clip;
        }

        float fade = 0;
        float lengthWithFade = source.clip.length + 0.2f;

        source.Play();
        // Fades in at one volume unit per second up to 0.6.
        while ( source.volume < 0.6f ){
            fade += Time.deltaTime;
            source.volume = fade;
            yield return new WaitForEndOfFrame();
        }
        source.volume = 0.6f;

        yield return new WaitWhile(() => source.isPlaying );
        while(true)
        {
            // Play starts from 0, so time is moved to loopTime right after.
            source.Play();
            source.time = loopTime;
            yield return new WaitWhile(() => source.isPlaying);
        }
    }

    public IEnumerator CoStop()
    {
        if( !source.isPlaying)
        {
            yield break;
        }

        // The play routine is stopped first so its loop cannot restart the clip; the fade then
        // runs at 0.3 per second, about 2 s from 0.6.
        if ( playRoutine != null ){
            StopCoroutine(playRoutine);
            playRoutine = null;
        }
        while ( source.volume > 0 ){
            source.volume -= Time.deltaTime * 0.3f;
            yield return new WaitForEndOfFrame();
        }
        source.Stop();
    }

    public void Stop()
    {
        StartCoroutine(CoStop());
    }
}
