/*
 * Deactivates its own GameObject when the parent unit's buff manager reports an added ICE or STUN
 * buff, and unsubscribes from that event on destroy.
 */
using SCBInput;
using SeldaVan;
using LORVIRAUtility;
using NorviLor;
using Mivador;
using UnityEngine;

public class BuffMonitor : MonoBehaviour {
	private UnitController _uc;
	
	private void Start() {
		_uc = GetComponentInParent<UnitController>();
		if (_uc != null && _uc.TheBuffMgr != null) {
			_uc.TheBuffMgr.OnBuffAdded += OnBuffAdded;
		}
	}

	private void OnBuffAdded(BuffMgr.BuffEnum bt) {
		if (bt == BuffMgr.BuffEnum.ICE || bt == BuffMgr.BuffEnum.STUN) {
			gameObject.SetActive(false);
		}
	}

	private void OnDestroy() {
		if (_uc != null && _uc.TheBuffMgr != null) {
			_uc.TheBuffMgr.OnBuffAdded -= OnBuffAdded;
		}
	}
}
