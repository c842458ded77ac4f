/*
 * Shows the local player's health as a row of segments worth 20 HP each. Start waits for the
 * network connection, then polls each frame until the unit at the client index has a
 * UnitController; until then Update does nothing. Update adds segments as max HP grows, hides
 * those past the current count, and fills them through FillImage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnitSpawn;
using UnityEngine.UI;
using Mivador;
using SeldaVan;

public class UIPlayerHP : MonoBehaviour {

	public GameObject PrefabHP;
	public GameObject LowHpFx;

	List<Image> _hpImages = new List<Image>();
	List<Image> _hpWeakImages = new List<Image>();

	UnitController _uc = null;

	IEnumerator Start () {

		var gnw = Singleton<GameNetWorkMgr>.shared;
		while (!gnw.IsConnected) {
			yield return null;
		}
		
		while (true) {
			var u = Singleton<UnitMgr>.shared.GetUnit(gnw.ClientIndex);
			if (u != null) {
				_uc = u.GetComponent<UnitController>();
			}

			if (_uc != null)
				break;

			yield return null;
		}
	}
	

	// Update is called once per frame
	void Update () {
		if (_uc == null)
			return;

		float hp_per = 20f;

		// For example, HPMAX 100 gives 5 segments. Segments are never destroyed, only hidden when
		// max HP drops.
		int hpcount = Mathf.RoundToInt(_uc.HPMAX * 1f / hp_per);

		//create
		if (hpcount > _hpImages.Count) {
			for (int i = _hpImages.Count; i < hpcount; i++) { 
				CreateImage(transform);
			}
		}


		//update
		var hpcount2 = _uc.CurrentHP / hp_per;
		var hpWeak = (_uc.CurrentHP - _uc.WeakHp) / hp_per;

		for (int i = 0; i < _hpImages.Count; i++) {
			_hpImages[i].transform.parent.gameObject.SetActive(i < hpcount);

			FillImage(_hpImages[i], i, hpWeak);
			FillImage(_hpWeakImages[i], i, hpcount2);
		}

		// Active while current HP is under about one segment, that is below 19.98.
		LowHpFx.SetActive(hpcount2 < 0.999f);
	}

	void FillImage(Image image, int i, float hpcount) {
		int comp = Mathf.FloorToInt(hpcount);
		if (i < comp) {
			image.fillAmount = 1;
		} else if (i == comp) {
			// Only the segment at the whole part of the value gets a partial fill. A value of 2.35
			// fills segments 0 and 1, sets segment 2 to 0.35 and empties the rest.
			image.fillAmount = hpcount - i;
		} else if (i > comp) {
			image.fillAmount = 0;
		}
	}
	 
	void CreateImage(Transform parent) {

		GameObject r = GameObject.Instantiate(PrefabHP) as GameObject;
		r.transform.SetParent(parent);
		r.transform.localScale = Vector3.one;
		r.transform.localPosition = Vector3.zero;


		_hpImages.Add(r.transform.GetChild(1).GetComponent<Image>());
		_hpWeakImages.Add(r.transform.GetChild(0).GetComponent<Image>());
	}
}
