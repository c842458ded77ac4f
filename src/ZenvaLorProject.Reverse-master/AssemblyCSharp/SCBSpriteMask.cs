/*
 * Adds a mask sprite child, loaded from Resources, that redraws this object's sprite with an alpha
 * cutoff set through a property block. Awake gives the mask a sprite covering this sprite's whole
 * texture with the same normalized pivot, on this object's sorting layer. OnEnable, unless a
 * SpaceArrangement component is present, copies the reference renderer's sorting order onto this
 * sprite for 60 frames.
 */
using System.Collections;
using UnityEngine;

public class SCBSpriteMask : MonoBehaviour
{
    [Range(0f, 1f)]
    public float Cutoff = 0.2f;

    public SpriteRenderer SortingOrderGameObject;

    private MaterialPropertyBlock _mpb;

    private SpriteRenderer _masksr;

    private void Awake()
    {
        GameObject gameObject = Object.Instantiate(Resources.Load("FakeShadow/Mask")) as GameObject;
        gameObject.transform.SetParent(base.transform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.localRotation = Quaternion.identity;
        SpriteRenderer component = gameObject.GetComponent<SpriteRenderer>();
        _masksr = component;
        SpriteRenderer component2 = GetComponent<SpriteRenderer>();
        SpriteRenderer spriteRenderer = ((SortingOrderGameObject != null) ? SortingOrderGameObject : GetComponent<SpriteRenderer>());
        if (!(component == null) && !(component2 == null))
        {
            // With a reference, this sprite draws one order above it, and the mask shares the
            // reference's order below this sprite.
            if (SortingOrderGameObject != null)
            {
                component2.sortingLayerID = spriteRenderer.sortingLayerID;
                component2.sortingOrder = spriteRenderer.sortingOrder + 1;
            }
            component.sortingLayerID = component2.sortingLayerID;
            component.sortingOrder = spriteRenderer.sortingOrder;
            Texture2D texture = component2.sprite.texture;
            // The mask sprite spans the full texture, not the source sprite's rect. Example: a
            // pivot of (64, 32) pixels on a 128 by 64 texture becomes (0.5, 0.5).
            component.sprite = Sprite.Create(component2.sprite.texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(component2.sprite.pivot.x * 1f / (float)texture.width, component2.sprite.pivot.y * 1f / (float)texture.height));
            _mpb = new MaterialPropertyBlock();
            component.GetPropertyBlock(_mpb);
            _mpb.SetFloat("_Cutoff", Cutoff);
            component.SetPropertyBlock(_mpb);
        }
    }

    private void OnEnable()
    {
        StopAllCoroutines();
        if (!GetComponent<SpaceArrangement>())
        {
            StartCoroutine(_UpdateSortingOrder());
        }
    }

    private IEnumerator _UpdateSortingOrder()
    {
        SpriteRenderer sortingorder = ((SortingOrderGameObject != null) ? SortingOrderGameObject : GetComponent<SpriteRenderer>());
        SpriteRenderer selfsr = GetComponent<SpriteRenderer>();
        if (!_masksr)
        {
            yield break;
        }
        for (int i = 0; i < 60; i++)
        {
            if (sortingorder != null && (bool)selfsr)
            {
                selfsr.sortingOrder = sortingorder.sortingOrder;
            }
            yield return null;
        }
    }
}
