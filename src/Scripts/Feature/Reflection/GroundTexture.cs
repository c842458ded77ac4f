/*
 * Scales this object to its camera's render texture at one unit per hundred pixels, then shows
 * that texture through a property block.
 */
using Mivador;
using UnityEngine;

public class GroundTexture : MonoBehaviour {
    public Camera cam; 
	// Use this for initialization
	void Awake () {
        RenderTexture rt = Singleton<RenderTextureMgr>.shared.CreateRenderTexture(cam);
        transform.localScale = new Vector3(rt.width/100f, rt.height/100f, 1);
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        GetComponent<Renderer>().GetPropertyBlock(block);
        block.SetTexture("_MainTex", rt);
        GetComponent<Renderer>().SetPropertyBlock(block);
	}
}
