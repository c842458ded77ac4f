/*
 * Adds a mask child, loaded from Resources, that redraws this object's mesh with an alpha cutoff.
 * Awake copies the sorting layer and mesh and sets _Cutoff. LateUpdate copies the cutoff, main
 * texture, mesh and sorting order again every frame so the mask follows the changing mesh.
 */
using UnityEngine;

public class SCBSpineMask : MonoBehaviour
{
    [Range(0f, 1f)]
    public float Cutoff = 0.2f;

    public MeshRenderer SortingOrderGameObject;

    private MaterialPropertyBlock _mpb;

    private MeshFilter _maskmf;

    private MeshFilter _selfmf;

    private MeshRenderer _masksr;

    private MeshRenderer _selfsr;

    private void Awake()
    {
        GameObject gameObject = Object.Instantiate(Resources.Load("FakeShadow/Mask2")) as GameObject;
        gameObject.transform.SetParent(base.transform);
        gameObject.transform.localPosition = Vector3.zero;
        gameObject.transform.localRotation = Quaternion.identity;
        gameObject.transform.localScale = Vector3.one;
        MeshRenderer component = gameObject.GetComponent<MeshRenderer>();
        _masksr = component;
        _selfsr = GetComponent<MeshRenderer>();
        // The reference renderer for sorting falls back to this object's own renderer when
        // SortingOrderGameObject is empty.
        MeshRenderer meshRenderer = ((SortingOrderGameObject != null) ? SortingOrderGameObject : GetComponent<MeshRenderer>());
        if (component == null || _selfsr == null)
        {
            base.enabled = false;
            return;
        }
        // With a reference, this object draws one order above it, and at first the mask takes the
        // reference's order. Example: a reference order of 10 puts this object at 11 and the mask
        // at 10.
        if (SortingOrderGameObject != null)
        {
            _selfsr.sortingLayerID = meshRenderer.sortingLayerID;
            _selfsr.sortingOrder = meshRenderer.sortingOrder + 1;
        }
        component.sortingLayerID = _selfsr.sortingLayerID;
        component.sortingOrder = meshRenderer.sortingOrder;
        _maskmf = gameObject.GetComponent<MeshFilter>();
        _selfmf = GetComponent<MeshFilter>();
        _maskmf.sharedMesh = _selfmf.sharedMesh;
        _mpb = new MaterialPropertyBlock();
        component.GetPropertyBlock(_mpb);
        _mpb.SetFloat("_Cutoff", Cutoff);
        component.SetPropertyBlock(_mpb);
    }

    private void LateUpdate()
    {
        _mpb.SetFloat("_Cutoff", Cutoff);
        if ((bool)_selfsr.sharedMaterial)
        {
            _mpb.SetTexture("_MainTex", _selfsr.sharedMaterial.mainTexture);
        }
        _masksr.SetPropertyBlock(_mpb);
        _maskmf.sharedMesh = _selfmf.sharedMesh;
        _masksr.sortingOrder = _selfsr.sortingOrder;
    }
}
