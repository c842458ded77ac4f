/*
 * Each frame copies the glitter colour of the owning unit's current weapon into the renderer's
 * _WeaponColor property through a property block, which leaves the shared material unchanged.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

public class WeaponGlitterColor : MonoBehaviour
{

	MaterialPropertyBlock _mpb;
	Renderer _r;
	UnitController _uc;

	void Start () {
		_uc = GetComponentInParent<UnitController>();
		_mpb = new MaterialPropertyBlock();
		_r = GetComponent<Renderer>();
	}
	
	void Update () {
		_r.GetPropertyBlock(_mpb);
		_mpb.SetColor ("_WeaponColor", _uc.Weapons.CurWeapon ().GlitterColor);
        _r.SetPropertyBlock(_mpb);
	}
}
