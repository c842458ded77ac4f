/*
 * Keeps the Animator disabled for a random time between 0 and seconds of scaled time after Awake,
 * so instances start out of step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayAnimator : MonoBehaviour
{
    [SerializeField]private float seconds;
    void Awake()
    {
        Animator anim = GetComponent<Animator>();
        if (anim) { anim.enabled = false; StartCoroutine(CoEnable(anim)); }
    }
    IEnumerator CoEnable(Animator anim) {
        float s = Random.Range(0,seconds);
        yield return new WaitForSeconds(s);
        anim.enabled = true;
    }
}
