/*
 * Shows a boss health bar with one skull per HP phase and an off-screen arrow pointing toward the
 * boss. SYS_SET_BOSS stores the boss, fills the bar and builds the skulls. On a phase change the
 * bar empties and the boss is frozen until a Spine transition plays and SYS_NEXT_HP_BAR arrives;
 * then the bar refills and the boss resumes. Update follows the HP ratio once a fill finishes and
 * fades the panel out when the boss dies.
 */
using Mivador;
using SeldaVan;
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BossHP : MonoBehaviour
{
	public GameObject HP;

	public Image HPPercent;

	[SerializeField]
	private Sprite lastBg;

	[SerializeField]
	private Toggle skull;

	[SerializeField]
	private SkeletonAnimation nextHpBarAnim;

	[SerializeField]
	private RectTransform indicator;

	private UnitController _uBoss;

	private Image background;

	private Image arrow;

	private CanvasGroup canvasGroup;

	private RectTransform rectTransform;

	private List<Toggle> skulls;

	private bool hpOver;

	private bool fillComplete;

	private void Awake()
	{
		rectTransform = GetComponent<RectTransform>();
		if ((bool)indicator)
		{
			arrow = indicator.GetComponentInChildren<Image>();
		}
		background = HP.GetComponentInChildren<Image>(true);
		canvasGroup = HP.GetComponent<CanvasGroup>();
		MessageCenter.shared.Register(this, true);
	}

	private void OnDestroy()
	{
		MessageCenter.shared.UnRegister(this, false);
	}

	/// <summary>
	/// Phase 1 clears skulls[0], which is the last skull instantiated, because ConfigMultipleBar
	/// inserts at the front. When phase equals the skull count, the method returns after clearing
	/// the skull, so the boss is not frozen. Otherwise "hp_loop" repeats, and each completion does
	/// nothing until hpOver is set; then "hp_over" plays and the bar refills.
	/// </summary>
	private void ChangePhase(int phase)
	{
		hpOver = false;
		HPPercent.fillAmount = 0f;
		int index = Mathf.Clamp(phase - 1, 0, skulls.Count - 1);
		skulls[index].isOn = false;
		if (phase == skulls.Count)
		{
			return;
		}
		EnableBoss(false);
		Spine.TrackEntry trackEntry = nextHpBarAnim.AnimationState.SetAnimation(0, "hp_start", false);
		nextHpBarAnim.AnimationState.AddAnimation(0, "hp_loop", true, trackEntry.Animation.Duration).Complete += delegate(Spine.TrackEntry track)
		{
			if (!hpOver)
			{
				return;
			}
			// The final background is swapped in only for the refill that leads into the last
			// phase.
			if ((bool)background && phase == skulls.Count - 1)
			{
				background.sprite = lastBg;
			}
			nextHpBarAnim.AnimationState.SetAnimation(0, "hp_over", false).Complete += delegate
			{
				FillHpBar();
			};
		};
	}

	private void EnableBoss(bool enable)
	{
		if ((bool)_uBoss)
		{
			_uBoss.Body.simulated = enable;
		}
		base.enabled = enable;
		indicator.gameObject.SetActive(enable);
	}

	/// <summary>
	/// fillComplete is cleared right after the tween starts and set again on completion, so Update
	/// leaves the one-second fill alone.
	/// </summary>
	private void FillHpBar()
	{
		LTDescr lTDescr = LeanTween.value(0f, 1f, 1f);
		lTDescr.setOnUpdate(delegate(float val)
		{
			HPPercent.fillAmount = val;
		});
		lTDescr.setOnComplete((System.Action)delegate
		{
			EnableBoss(true);
			fillComplete = true;
		});
		fillComplete = false;
	}

	[OnMessage("SYS_SET_BOSS")]
	private void OnMsg(object w, object l)
	{
		GameObject gameObject = w as GameObject;
		_uBoss = null;
		if (gameObject != null)
		{
			_uBoss = gameObject.GetComponent<UnitController>();
			FillHpBar();
			ConfigMultipleBar();
		}
	}

	[OnMessage("SYS_NEXT_HP_BAR")]
	private void OnNextHpBar(object w, object l)
	{
		hpOver = true;
	}

	private void Update()
	{
		if (_uBoss == null)
		{
			HP.SetActive(false);
			return;
		}
		if ((bool)_uBoss && (bool)indicator)
		{
			UpdateIndicator();
		}
		// Disabling the component stops later frames from starting another fade-out tween.
		if ((bool)_uBoss && !_uBoss.Alive)
		{
			base.enabled = false;
			LTDescr lTDescr = LeanTween.value(1f, 0f, 1f);
			lTDescr.setOnUpdate(delegate(float val)
			{
				if ((bool)canvasGroup)
				{
					canvasGroup.alpha = val;
				}
			});
			lTDescr.setOnComplete((System.Action)delegate
			{
				canvasGroup.alpha = 0f;
				HP.SetActive(false);
			});
			return;
		}
		// A hidden panel fades back in over 0.3 seconds when it becomes active again.
		if (!HP.activeSelf)
		{
			canvasGroup.alpha = 0f;
			LTDescr lTDescr2 = LeanTween.value(0f, 1f, 0.3f);
			lTDescr2.setOnUpdate(delegate(float val)
			{
				if ((bool)canvasGroup)
				{
					canvasGroup.alpha = val;
				}
			});
			lTDescr2.setOnComplete((System.Action)delegate
			{
				canvasGroup.alpha = 1f;
			});
		}
		HP.SetActive(true);
		if (fillComplete)
		{
			HPPercent.fillAmount = _uBoss.CurrentHpRatio;
		}
	}

	/// <summary>
	/// Works in viewport space, where the screen spans 0..1 on both axes. When the boss is outside,
	/// its point is clamped into a centered 0.95 by 0.9 box and the arrow is rotated from up toward
	/// the boss. The clamped point is then converted into this rect's local space through the
	/// canvas camera.
	/// </summary>
	private void UpdateIndicator()
	{
		Vector2 bossPos = _uBoss.transform.position;
		bossPos = Camera.main.WorldToViewportPoint(bossPos);
		Bounds bounds = new Bounds(Vector2.one * 0.5f, Vector2.one);
		if (!bounds.Contains(bossPos))
		{
			bounds = new Bounds(Vector2.one * 0.5f, new Vector2(0.95f, 0.9f));
			Vector2 viewportPx = (Vector2)bounds.ClosestPoint(bossPos);
			if ((bool)arrow)
			{
				Vector2 normalized = bossPos - Vector2.one * 0.5f;
				Quaternion rotation = Quaternion.FromToRotation(Vector2.up, normalized);
				arrow.transform.parent.localRotation = rotation;
			}
			Camera worldCamera = HPPercent.canvas.worldCamera;
			if ((bool)worldCamera)
			{
				Vector2 screenPos = worldCamera.ViewportToScreenPoint(viewportPx);
				Vector2 localPoint;
				if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, worldCamera, out localPoint))
				{
					indicator.localPosition = localPoint;
				}
			}
			indicator.gameObject.SetActive(true);
		}
		else
		{
			indicator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// A boss with MultiHpCount 0 gets no skulls and no phase callback. Earlier skulls are
	/// destroyed first, and each new skull is inserted at index 0.
	/// </summary>
	private void ConfigMultipleBar()
	{
		if (_uBoss.MultiHpCount == 0)
		{
			return;
		}
		if (skulls != null)
		{
			foreach (Toggle item in skulls)
			{
				Object.Destroy(item.gameObject);
			}
		}
		skulls = new List<Toggle>(_uBoss.MultiHpCount);
		for (int i = 0; i < _uBoss.MultiHpCount; i++)
		{
			Toggle toggle = Object.Instantiate(skull);
			toggle.isOn = true;
			toggle.transform.SetParent(skull.transform.parent);
			toggle.transform.localScale = Vector3.one;
			toggle.transform.localPosition = Vector3.zero;
			toggle.gameObject.SetActive(true);
			skulls.Insert(0, toggle);
		}
		base.enabled = true;
		_uBoss.OnHpPhaseChanged += ChangePhase;
	}
}
