/*
 * Each frame writes DistorionEffect into the renderer's _distorionEffect property through a
 * property block, so the value can be animated per object.
 */
using UnityEngine;

public class WaterWaveEffect : MonoBehaviour 
{
    public float DistorionEffect;

    MaterialPropertyBlock _mpb;
    Renderer _r;

    void Awake () 
	{
        _r = GetComponent<Renderer>();
        _mpb = new MaterialPropertyBlock();        
	}

	void Update () 
	{
        _r.GetPropertyBlock(_mpb);
        _mpb.SetFloat ("_distorionEffect", DistorionEffect);
        _r.SetPropertyBlock(_mpb);
	}
}
