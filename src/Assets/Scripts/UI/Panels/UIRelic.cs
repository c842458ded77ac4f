/*
 * Shows one passive skill slot for the local player, choosing its skill by its own sibling index.
 * On PLAYER_PASSIVE_CHANGED the slot hides if no skill exists at that index. Otherwise it takes
 * the skill's icon and becomes that skill's observer, through which cooldowns, triggers,
 * percentages, text and a gray disabled state reach the display.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mivador;

public class UIRelic : MonoBehaviour, IRelicObserver {

	[SerializeField]
	Image relics;
	[SerializeField]
	Image background;
	[SerializeField]
	Image countdown;
	[SerializeField]
	string triggerParam;
	[SerializeField]
	Text percentage;

	private Animator m_animator;
	int? tweenId = null;
	int triggerId;


	void Awake() {
		m_animator = GetComponent<Animator>();
		triggerId = Animator.StringToHash(triggerParam);
		Share<MessageCenter>.shared.Register(this);
	}

	void OnDestroy() {
		Share<MessageCenter>.shared.UnRegister(this);
	}

	[OnMessage("PLAYER_PASSIVE_CHANGED")]
	void OnPassiveChanged(object w, object l) {
		if (((SeldaVan.UnitController)w).UnitInstanceID != GameNetWorkMgr.shared.ClientIndex) return;
		var skills = ((SeldaVan.UnitController)w).ThePassiveSkillMgr.AllSkills();
		var index = transform.GetSiblingIndex();
		gameObject.SetActive(index < skills.Count);
		if (index < skills.Count) {
			((NorviLor.PassiveSkillBase)skills[index]).Observer = this;
			SetIcon(skills[index].Icon);
		}
	}

	#region IRelicObserver implementation

	public void StartCD(float duration)
	{
		// Cancels any running tween so a restarted cooldown does not fight an older one over the
		// fill.
		if (tweenId.HasValue) {
			LeanTween.cancel(tweenId.Value);
		}

		// Drains the countdown fill from 1 to 0 over the duration, and forces 0 on completion.
		var tween = LeanTween.value(1f, 0f, duration);
		tween.setOnUpdate(UpdateProgress);
		tween.setOnComplete(() => { UpdateProgress(0f); });
		tweenId = tween.id;

		countdown.fillAmount = 1f;
	}

	void UpdateProgress(float t) {
		countdown.fillAmount = t;
	}
	public void Trigger()
	{
		try
		{
			m_animator.SetTrigger(triggerId);
		}
		catch (Exception) {

		}
	}

	public void SetIcon(Sprite sprite)
	{
		relics.sprite = sprite;
		background.sprite = sprite;
	}

	public void SetPercent(float percent)
	{
		// P0 formats a fraction as a whole percent using the current culture's sign, so 0.25
		// becomes 25 percent.
		percentage.text = string.Format("{0:P0}", percent);
	}

	public void SetText(string text)
	{
		percentage.text = text;
	}

	public void Disable()
	{
		relics.color = Color.gray;
	}

	#endregion
}
