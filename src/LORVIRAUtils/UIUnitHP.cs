/*
 * Keeps a health bar over a followed transform. It hides itself once the unit is gone, dead or has
 * no max HP, and it parks off-screen while the unit is inactive.
 */
using SeldaVan;
using UnityEngine;
using UnityEngine.UI;

public class UIUnitHP : MonoBehaviour
{
	[HideInInspector] public UnitController UC;
	[HideInInspector] public Transform Follow;
	[HideInInspector] public Vector3 Offset;
	public Image Percent;
	private RectTransform _rt;

	private void Awake()
	{
		_rt = GetComponent<RectTransform>();
	}

	private void OnEnable()
	{
		UpdatePosition();
	}

	private void Update()
	{
		if (UC == null 
		    || UC.HPMAX <= 0 
		    || !UC.Alive 
		    || UC.gameObject == null)
		{
			gameObject.SetActive(false);
			return;
		}

		if (!UC.gameObject.activeInHierarchy)
		{
			_rt.position = new Vector3(10000, 10000, 10000);
			return;
		}
		
		// Multiplying by 1.0f forces float division, so 30 of 120 HP gives 0.25 instead of an
		// integer 0.
		Percent.fillAmount = UC.CurrentHP * 1.0f / UC.HPMAX;
		UpdatePosition();
	}

	private void UpdatePosition()
	{
		if (!Follow) { return; }
		_rt.position = Follow.transform.position + Offset;
	}
}
