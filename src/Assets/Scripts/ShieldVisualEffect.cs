/*
 * Plays a three-stage shield effect around this object. On Start, a start burst is spawned and
 * destroyed after 3 s, and a looping effect is parented at Offset. Break places an end burst in
 * world space, and Fade triggers the loop's fade animation, moves it to another parent and
 * destroys it after 1 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShieldVisualEffect : MonoBehaviour
{
    public GameObject StartFx;
    public GameObject LoopFx;
    public GameObject EndFx;

    public Vector3 Offset;
    private Animator loopAnim;

    private void Start()
    {
        var start = Instantiate(StartFx, transform);
        start.transform.localPosition = Offset;
        Destroy(start, 3.0f);
        var loop = Instantiate(LoopFx, transform);
        loop.transform.localPosition = Offset;
        loopAnim = loop.GetComponent<Animator>();
    }

    public void Break()
    {
        var go = Instantiate(EndFx);
        go.transform.position = transform.position + Offset;
        StartCoroutine(CoUnparent(go.transform, 1.0f));
        Destroy(go, 3.0f);
    }

    IEnumerator CoUnparent(Transform t, float seconds)
    {
        yield return new WaitForSeconds(seconds);
        t.SetParent(null);
    }

    public void Fade(Transform parent)
    {
        if (loopAnim)
        {
            loopAnim.SetTrigger("fade");
            loopAnim.transform.SetParent(parent);
            Destroy(loopAnim.gameObject, 1.0f);
        }
    }
}
