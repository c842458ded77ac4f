/*
 * Gives a leaf sprite a random texture offset and a slow sway around its rest position, with wind
 * speeding the sway and pushing it sideways. Start sets the offset once, and OnEnable restarts the
 * sway coroutine, which also keeps the sprite drawn just above its parent.
 */
using System.Collections;
using UnityEngine;

public class SCBTreeLeavesSim : MonoBehaviour
{
    public Vector2 Duration = new Vector2(8.0f, 10.0f);
    public Vector2 MovenmentX = new Vector2(-0.02f, 0.02f);
    public Vector2 MovenmentY = new Vector2(-0.02f, 0.02f);

    void Start()
    {
        // Reading the renderer's current block first keeps its other per-renderer values, and the
        // offset varies per instance without a new material.
        MaterialPropertyBlock Payload = new MaterialPropertyBlock();
        SpriteRenderer Renderer = GetComponent<SpriteRenderer>();
        Renderer.GetPropertyBlock(Payload);
        Payload.SetVector("_UVOffsetScale", new Vector4(Random.Range(0.0f, 1.0f), Random.Range(0.0f, 1.0f), 1.0f, 1.0f));
        Renderer.SetPropertyBlock(Payload);
    }

    void OnEnable()
    {
        // Unity stops coroutines when the object is disabled, so each enable runs one fresh loop
        // that recaptures the rest position.
        StopAllCoroutines();
        StartCoroutine(PosSim());
    }

    IEnumerator PosSim()
    {
        Vector3 LoaclPos = transform.localPosition;
        Vector3 RealShake = Vector3.zero;
        SpriteRenderer SelfSR = GetComponent<SpriteRenderer>();
        SpriteRenderer ParentSR = transform.parent.GetComponent<SpriteRenderer>();
        if (!SelfSR || !ParentSR)
            yield break;
        while (true)
        {
            float DestTime = Random.Range(Duration.x, Duration.y);
            float DestX = Random.Range(MovenmentX.x, MovenmentX.y);
            float DestY = Random.Range(MovenmentY.x, MovenmentY.y);
            float CurrentTimer = 0.0f;
            while (CurrentTimer < DestTime)
            {
                SelfSR.sortingOrder = ParentSR.sortingOrder + 1;

                var WindZoneMgr = Mivador.CurrentBaseT<LordeTo.LORVIRAWindZoneMgr>.current;
                float Ratio = 1.0f;
                if (WindZoneMgr != null)
                {
                    // Example: force 3 gives 1.3, and force -5 gives 0.5, clamped up to 1. The
                    // ratio speeds the cycle timer, and at 1.2 or more it forces the sway to
                    // positive x.
                    Ratio += WindZoneMgr.HorizontalWindForce(transform.position) / 10.0f;
                    Ratio = Mathf.Clamp(Ratio, 1.0f, 1.8f);
                }

                if (Ratio >= 1.2f)
                    DestX = Mathf.Abs(DestX);

                yield return null;

                CurrentTimer += Time.deltaTime * Ratio;
                RealShake = LoaclPos;
                RealShake.x += DestX * Mathf.Sin(CurrentTimer / DestTime * 180f * Mathf.Deg2Rad);
                RealShake.y += DestY * Mathf.Sin(CurrentTimer / DestTime * 180f * Mathf.Deg2Rad);
                Vector3 deltaY = RealShake - transform.localPosition;
                float dY = deltaY.magnitude;
                if (dY > 0.01f)
                {
                    // The lerp fraction is step over distance, so the leaf moves about Ratio*0.05
                    // units per second toward the sine target, which rises to its peak and back
                    // over DestTime; e.g. Ratio 1 and deltaTime 0.02 give 0.001 units.
                    transform.localPosition = Vector3.Lerp(transform.localPosition, RealShake, Ratio * (0.05f * Time.deltaTime) / dY);
                }
            }
        }
    }
}
