/*
 * Shows the UI mapped to the category in a SHOW.INTRODUCTION message and hides every mapped UI on
 * HIDE.INTRODUCTION.
 */
using System;
using System.Linq;
using UnityEngine;
using Mivador;

public class PlayerIntroductionReceiver : MonoBehaviour
{
	[Serializable]
	public class Tutorial
	{
		public PlayerIntroduction.Category Category;

		public GameObject UI;
	}

	[SerializeField]
	private Tutorial[] tutorials;

	private System.Collections.Generic.Dictionary<PlayerIntroduction.Category, GameObject> map;

	public void Awake()
	{
		// ToDictionary throws when two entries share a category, so each category must appear
		// once.
		map = tutorials.ToDictionary((Tutorial m) => m.Category, (Tutorial m) => m.UI);
		MessageCenter.shared.Register(this, true);
	}

	private void OnDestroy()
	{
		MessageCenter.shared.UnRegister(this, false);
	}

	[OnMessage("SHOW.INTRODUCTION")]
	private void OnMsg1(object w, object l)
	{
		GameObject value;
		if (map.TryGetValue((PlayerIntroduction.Category)w, out value))
		{
			value?.SetActive(true);
		}
	}

	[OnMessage("HIDE.INTRODUCTION")]
	private void OnMsg2(object w, object l)
	{
		// The filter uses Unity's object truth test, skipping destroyed or unassigned objects.
		foreach (GameObject item in map.Values.Where((GameObject m) => m))
		{
			item?.SetActive(false);
		}
	}
}
