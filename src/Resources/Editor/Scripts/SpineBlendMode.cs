/*
 * Draws a Spine skeleton a second time through an overlay blend effect on a child object. Start
 * moves the skeleton to the PenetrateMask layer and builds a TransparentFX child with its own mesh
 * filter, renderer and a Grab-mode Overlay BlendModeEffect. Each LateUpdate gives the child the
 * skeleton's mesh once it exists. It also copies the main texture of the skeleton's material into
 * the child's property block.
 */
using BlendModes;
using UnityEngine;
using UnityEngine.Rendering;
using Spine.Unity;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineBlendMode : MonoBehaviour {
	MeshFilter filter;
	MeshFilter spineMeshFilter;
	MeshRenderer renderer;
	MeshRenderer spineRenderer;
	BlendModeEffect effect;
	SkeletonAnimation spine;
	MaterialPropertyBlock propblock;

	private void Start()
	{
		spine = GetComponent<SkeletonAnimation>();
		spineMeshFilter = GetComponent<MeshFilter>();
		spineRenderer = GetComponent<MeshRenderer>();

		//change spine renderer layer mask to limit which layers we draw to: 
		gameObject.layer = LayerMask.NameToLayer("PenetrateMask");
		//child a new mesh that will be used by the BlendModeEffect
		GameObject blendObj = new GameObject("Blend") { layer = LayerMask.NameToLayer("TransparentFX") };
		blendObj.transform.SetParent(transform);
		blendObj.transform.localScale = Vector3.one;
		blendObj.transform.localPosition = Vector3.zero;
		filter = blendObj.AddComponent<MeshFilter>();
		renderer = blendObj.AddComponent<MeshRenderer>();
		renderer.receiveShadows = false;
		renderer.shadowCastingMode = ShadowCastingMode.Off;

		effect = blendObj.AddComponent<BlendModeEffect>();
		effect.BlendMode = BlendModes.BlendMode.Overlay;
		effect.RenderMode = BlendModes.RenderMode.Grab;

		propblock = new MaterialPropertyBlock();
		// Fills the block from the renderer's current values, so the later SetPropertyBlock calls
		// keep them alongside _MainTex.
		renderer.GetPropertyBlock(propblock);
	}

	void LateUpdate ()
	{
		// The mesh is assigned only while the child has none. Because it is the same mesh object,
		// the child shows whatever the skeleton writes into it.
		if (!filter.sharedMesh && spineMeshFilter.sharedMesh)
		{
			filter.sharedMesh = spineMeshFilter.sharedMesh;
		}
		//sync renderer properties:
		if (spine.AnimationState != null && spineRenderer.sharedMaterial)
		{
			// Re-reads the texture each frame, so a material change on the skeleton reaches the
			// child.
			propblock.SetTexture("_MainTex", spineRenderer.sharedMaterial.mainTexture);
			renderer.SetPropertyBlock(propblock);
		}
	}

}
