/*
 * Fades the alpha of every descendant tagged fireMask once FadeOut is set. Start gathers the
 * masks. While FadeOut stays true, each Update tick pulls every mask's alpha a quarter of the way
 * toward resAlpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireLightController : MonoBehaviour
{
    public bool FadeOut
    {
        get { return fadeOut; }
        set { fadeOut = value; }
    }

    private List<GameObject> fireMasks;

    private float fadeOutTime = 0.5f;
    private float gapTime = 0.01f;
    private bool fadeOut = false;
    private float elaspedTime;
    private float curAlpha = 1;
    /// <summary>
    /// The target alpha, which keeps its default of 0 unless it is set.
    /// </summary>
    private float resAlpha;

    void Start()
    {
        fireMasks = new List<GameObject>();
        // Each nested StartCoroutine runs its loop before its first yield, so the whole tree is
        // gathered during Start, with deeper descendants added before their parents.
        StartCoroutine(GetAllFireMaskChildren(transform));
    }
    
    

    private IEnumerator GetAllFireMaskChildren(Transform pTransform)
    {
        foreach (Transform child in pTransform)
        {
            StartCoroutine(GetAllFireMaskChildren(child));
            if (child.tag == "fireMask")
            {
                fireMasks.Add(child.gameObject);
            }
        }

        yield return true;
    }

    

    void Update()
    {

        if (this.FadeOut)
        {
            // A tick resets elaspedTime to 0 without adding that frame's delta, so ticks come at
            // most every other frame. From alpha 1, a mask goes to 0.75, then 0.5625, and keeps
            // shrinking toward resAlpha.
            if (elaspedTime > gapTime)
            {
                elaspedTime = 0;
                foreach (var fireMask in fireMasks)
                {
                    // A mask uses its SpriteRenderer if it has one; LightMesh is used only when
                    // there is none.
                    SpriteRenderer sr = fireMask.GetComponent<SpriteRenderer>();
                    LightMesh lm = fireMask.GetComponent<LightMesh>();
                    if (sr != null)
                    {
                        Color clr = sr.color;
                        curAlpha = clr.a;
                        curAlpha = Mathf.Lerp(curAlpha, resAlpha, 0.25f);
                        clr.a = curAlpha;
                        sr.color = clr;
                    }
                    else if (lm != null)
                    {
                        Color clr = lm.color;
                        curAlpha = clr.a;
                        curAlpha = Mathf.Lerp(curAlpha, resAlpha, 0.25f);
                        clr.a = curAlpha;
                        lm.color = clr;
                    }
                }
            }
            else
            {
                elaspedTime += Time.deltaTime;
            }
        }
    }
}
