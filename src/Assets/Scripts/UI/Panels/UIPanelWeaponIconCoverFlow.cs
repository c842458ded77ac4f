/*
 * Draws a two-slot weapon cover flow from messages about the player's weapons.
 * SYSTEM_PLAYER_INIT_WEAPON hands over the weapon manager that every redraw and ammo refresh
 * reads, so it must arrive before the other messages. Add, insert and remove messages redraw the
 * icons, frames and ammo labels through UpdateWeaponImage. Index changes normally play a Flip
 * animation instead, but an insert makes the next index change redraw without it. Ammo messages
 * only rewrite the two labels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mivador;
using SeldaVan;
using NorviLor;
using UnityEngine.UI;
using UnityEngine.Serialization;

/**
* Responsible for updating coverflow display.
* 
* This behaviour subscribes the player weapon messages.
* */
public class UIPanelWeaponIconCoverFlow : MonoBehaviour
{
	public Image WeaponImage1;
	public Image WeaponImage2;
	public Image WeaponImage1_2;
	public Image WeaponImage2_2;

	public Image BK1;
	public Image BD1;

	public Image BK2;
	public Image BD2;

	/// <summary>
	/// Starts true, so index changes play Flip. OnMsgInsert clears it so the following index change
	/// redraws instead, and that redraw sets it back.
	/// </summary>
	bool bFlip = true;//first ignore

	Text ammo1;
	Text ammo2;
	private UnitWeaponMgr _uwm;

	void Awake()
	{
		Mivador.Share<MessageCenter>.shared.Register(this, true);
		// The ammo labels live under the BD1 and BD2 frames, which must also carry a Canvas for
		// the sorting order set in UpdateWeaponImage.
		ammo1 = BD1.GetComponentInChildren<Text>();
		ammo2 = BD2.GetComponentInChildren<Text>();
	}

	void OnDestroy()
	{
		Mivador.Share<MessageCenter>.shared.UnRegister(this);
	}

	/**
	* Method responsible for updating the coverflow UIs.
	* */
	public void UpdateWeaponImage()
	{
		var lws = _uwm.AllWeaponsIncludeVirtualWeapons();
		WeaponImage1.sprite = _uwm.CurWeapon().Icon;

		var V1 = new Color(1f, 1f, 1f, 1f);
		var V0 = new Color(1f, 1f, 1f, 0f);

		var count = lws.Count;

		if (count <= 2)
			//0 or 1 or 2
		{
			if (count >= 1)
			{
				WeaponImage1.sprite = lws[0].Icon;
				ammo1.text = lws[0].AmmoStatus;
			}
			if (count >= 2)
			{
				WeaponImage2.sprite = lws[1].Icon;
				ammo2.text = lws[1].AmmoStatus;
			}

			WeaponImage1.color = count >= 1 ? V1 : V0;
			WeaponImage1_2.color = V0;
			BK1.color = count >= 1 ? V1 : V0;
			BD1.color = BK1.color;
			// The current weapon's frame gets sorting order -1 and the other frame -2, so the
			// selected slot draws on top.
			BD1.GetComponent<Canvas>().sortingOrder = (_uwm.CurWeaponIndex == 0 ? -1 : -2);

			WeaponImage2.color = count >= 2 ? V1 : V0;
			WeaponImage2_2.color = V0;
			BK2.color = count >= 2 ? V1 : V0;
			BD2.color = BK2.color;
			BD2.GetComponent<Canvas>().sortingOrder = (_uwm.CurWeaponIndex == 1 ? -1 : -2);
		}
		else if (count > 2)
		{
			switch (_uwm.CurWeaponIndex)
			{
				case 0:
					WeaponImage1.sprite = lws[0].Icon;
					WeaponImage2.sprite = lws[1].Icon;

					WeaponImage1_2.color = V0;
					WeaponImage2_2.color = V0;

					break;
				case 1:
					WeaponImage1.sprite = lws[0].Icon;
					WeaponImage2.sprite = lws[1].Icon;

					WeaponImage1_2.color = V0;
					WeaponImage2_2.color = V0;

					break;
				case 2:
					// With the third weapon selected, the overlay WeaponImage1_2 is made visible
					// over slot one, showing the second weapon's icon.
					WeaponImage1.sprite = lws[0].Icon;
					WeaponImage1_2.sprite = lws[1].Icon;

					WeaponImage2.sprite = lws[1].Icon;
					WeaponImage2_2.sprite = lws[1].Icon;

					WeaponImage1_2.color = V1;
					WeaponImage2_2.color = V0;

					break;
			}


			WeaponImage1.color = count >= 1 ? V1 : V0;
			BK1.color = count >= 1 ? V1 : V0;
			BD1.color = BK1.color;
			ammo1.text = lws[0].AmmoStatus;
			// Slot one counts as current for indices 0 and 2, and slot two for index 1. For
			// example, index 2 gives BD1 -1 and BD2 -2.
			BD1.GetComponent<Canvas>().sortingOrder = (_uwm.CurWeaponIndex % 2 == 0 ? -1 : -2);

			WeaponImage2.color = count >= 2 ? V1 : V0;
			BK2.color = count >= 2 ? V1 : V0;
			BD2.color = BK2.color;
			ammo2.text = lws[1].AmmoStatus;
			BD2.GetComponent<Canvas>().sortingOrder = (_uwm.CurWeaponIndex == 1 ? -1 : -2);
		}
	}

	[OnMessage("SYSTEM_PLAYER_INIT_WEAPON")]
	void OnInitWeapon(object w, object l)
	{
		try
		{
			_uwm = w as UnitWeaponMgr;

			UpdateWeaponImage();
		}
		catch
		{

		}

	}

	[OnMessage("SYSTEM_PLAYER_SET_WEAPON_INDEX")]
	void OnSetWeaponIndex(object w, object l)
	{
		if (bFlip == false) {
			UpdateWeaponImage();
			bFlip = true;

			return;
		}

		try {

			// A payload that is not an int makes this cast throw, so the Flip trigger is skipped.
			var i = (int)w;

			GetComponent<Animator>().SetTrigger("Flip");
		}
		catch
		{

		}


	}

	[OnMessage("SYSTEM_PLAYER_UPDATE_AMMO")]
	void OnAmmoUpdated(object w, object l)
	{
		UpdateAmmo();
	}

	[OnMessage("SYSTEM_PLAYER_FLASH_AMMO")]
	void OnAmmoFlashed(object w, object l)
	{
		UpdateAmmo();
	}

	void UpdateAmmo()
	{
		var texts = new Text[] { ammo1, ammo2 };

		var lws = _uwm.AllWeapons();
		// Reads AllWeapons rather than the list UpdateWeaponImage uses, and indexes the two-label
		// array by weapon position.
		for (var i = 0; i < lws.Count; ++i)
		{
			texts[i].text = lws[i].AmmoStatus;
		}
	}

	[OnMessage("SYSTEM_PLAYER_ADD_WEAPON")]
	void OnMsg2(object w, object l)
	{

		UpdateWeaponImage();
	}

	[OnMessage("SYSTEM_PLAYER_INSERT_WEAPON")]
	void OnMsgInsert(object w, object l)
	{
		bFlip = false;

		UpdateWeaponImage();
	}

	[OnMessage("SYSTEM_PLAYER_REMOVE_WEAPON")]
	void OnMsg3(object w, object l)
	{
		StartCoroutine(CoUpdateWeaponImage());
	}

	IEnumerator CoUpdateWeaponImage()
	{
		// Redraws one frame after the remove message rather than inside the handler.
		yield return null;
		UpdateWeaponImage();
	}
}
