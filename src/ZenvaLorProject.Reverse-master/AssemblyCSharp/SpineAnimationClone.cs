/*
 * Mirrors a parent's mesh renderer as a vertically flipped clone for reflections. Awake adds a
 * MeshFilter, finds the parent's filter and renderer, flips the y scale, and for water reflections
 * moves the object to the WaterReflection layer. In each LateUpdate, while the ReflectionEffect
 * captured in OnEnable is enabled, the clone shares the parent's mesh and copies the parent's
 * materials into its own material instances.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpineAnimationClone : MonoBehaviour
{
    private MeshFilter _ms;

    private MeshRenderer _mr;

    private ReflectionEffect reflectFx;

    public MeshFilter _msInParent;

    public MeshRenderer _mrInParent;

    public bool WaterReflection = true;

    public Texture2D _distortionTex;

    private List<Material> srcMats = new List<Material>();

    /// <summary>
    /// There are eight fixed slots. Slots past the source material count reuse the last real
    /// material, and source materials past the eighth are not copied.
    /// </summary>
    private Material[] mats = new Material[8];

    private bool localScaleFollow;

    private void Awake()
    {
        _ms = base.gameObject.AddComponent<MeshFilter>();
        if (base.gameObject.GetComponent<MeshRenderer>() == null)
        {
            _mr = base.gameObject.AddComponent<MeshRenderer>();
        }
        else
        {
            _mr = base.gameObject.GetComponent<MeshRenderer>();
        }
        if (_msInParent == null)
        {
            _msInParent = base.transform.parent.GetComponentInParent<MeshFilter>();
        }
        if (_mrInParent == null)
        {
            _mrInParent = base.transform.parent.GetComponentInParent<MeshRenderer>();
        }
        base.transform.localScale = new Vector3(1f, -1f, 1f);
        if (WaterReflection)
        {
            base.gameObject.layer = LayerMask.NameToLayer("WaterReflection");
        }
        else
        {
            localScaleFollow = true;
        }
    }

    private void LateUpdate()
    {
        if (!(reflectFx == null) && reflectFx.enabled)
        {
            _ms.sharedMesh = _msInParent.sharedMesh;
            _mrInParent.GetSharedMaterials(srcMats);
            if (srcMats.Count == 0)
            {
                return;
            }
            for (int i = 0; i < mats.Length; i++)
            {
                if (i < srcMats.Count)
                {
                    // A slot gets a new material when it is empty or still points at an earlier
                    // slot's material from a frame with fewer source materials. This way, copying
                    // properties never writes into a material that another slot also uses.
                    if (mats[i] == null || System.Array.IndexOf(mats, mats[i], 0, i) >= 0)
                    {
                        mats[i] = new Material(srcMats[i]);
                    }
                    else
                    {
                        mats[i].CopyPropertiesFromMaterial(srcMats[i]);
                    }
                }
                else
                {
                    mats[i] = mats[srcMats.Count - 1];
                }
            }
            if (mats[0] != null && _distortionTex != null)
            {
                mats[0].SetTexture("_DistortionTex", _distortionTex);
            }
            _mr.sharedMaterials = mats;
            // Non-water clones follow the parent's x and z scale while keeping their own flipped
            // y.
            if (localScaleFollow)
            {
                Vector3 localScale = _msInParent.transform.localScale;
                localScale.y = base.transform.localScale.y;
                base.transform.localScale = localScale;
            }
        }
    }

    private void OnEnable()
    {
        reflectFx = ReflectionEffect.active;
    }
}
