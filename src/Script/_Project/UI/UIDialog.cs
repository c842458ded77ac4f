/*
 * Yes/no dialog. Show sets the message and callback and opens it, and the toggles choose an
 * option. Submit or Cancel invokes the callback and hides the dialog, and OnDisable drops the
 * callback. While the dialog is open, the world-space canvas is disabled.
 */
using System;
using System.Collections;
using Mivador;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Spine.Unity;
using Rewired;

namespace SCBUI
{
	public class UIDialog : MonoBehaviour, ISubmitHandler, ICancelHandler, IMoveHandler
	{
		public string Message { set { message.text = value; } }

		private Action<bool> onDecision;

		[SerializeField] private ToggleGroup group;
		[SerializeField] private SkeletonAnimation spine;
		[SerializeField] private string happyAnim;
		[SerializeField] private string sadAnim;
		[SerializeField] private Text message;

		private int index;
		private Toggle[] options;

		private void Awake()
		{
			options = group.GetComponentsInChildren<Toggle>();
			for (int i = 0; i < options.Length; i++)
			{
				int tmp = i;
				options[i].onValueChanged.AddListener(
					(bool isOn) =>
					{
						if (isOn)
						{
							index = tmp;
							EventSystem.current.SetSelectedGameObject(gameObject);
							// Option 0 plays sadAnim. The animation name is applied a frame later.
							StartCoroutine(CoPlayAnimation(tmp == 0 ? sadAnim : happyAnim));
						}
						options[tmp].animator.SetBool("On", isOn);
					});
			}
		}

		private IEnumerator CoPlayAnimation(string anim)
		{
			yield return null;
			spine.AnimationName = anim;
		}

		private void OnEnable()
		{
			StartCoroutine(CoEnableFirstOption());

			if (CurrentBaseT<WorldSpaceCanvas>.current)
				CurrentBaseT<WorldSpaceCanvas>.current.enabled = false;
		}

		/// <summary>
		/// After one frame, selects the last option. With two options this is index 1, which
		/// submits as false.
		/// </summary>
		private IEnumerator CoEnableFirstOption()
		{
			yield return null;
			group.SetAllTogglesOff();
			options[options.Length - 1].isOn = true;
		}

		private void OnDisable()
		{
			onDecision = null;
			if (CurrentBaseT<WorldSpaceCanvas>.current)
				CurrentBaseT<WorldSpaceCanvas>.current.enabled = true;
		}

		private void Update()
		{
			// While time is paused, the spine character is advanced with unscaled time so it keeps
			// animating.
			if (Mathf.Approximately(Time.timeScale, 0f)
				&& spine.gameObject.activeInHierarchy)
				spine.Update(Time.unscaledDeltaTime);
		}

		public void OnCancel(BaseEventData eventData)
		{
			Cancel();
			eventData.Use();
		}

		public void OnMove(AxisEventData eventData)
		{
			switch (eventData.moveDir)
			{
				case MoveDirection.Left:
					UIHelper.FocusPrevOrNext(group, -1);
					break;
				case MoveDirection.Right:
					UIHelper.FocusPrevOrNext(group, +1);
					break;
			}
			eventData.Use();
		}

		public void OnSubmit(BaseEventData eventData)
		{
			// Only the first option confirms.
			Submit(index == 0);
			eventData.Use();
		}

		public void Submit(bool confirm)
		{
			onDecision?.Invoke(confirm);
			gameObject.SetActive(false);
		}

		public void Cancel()
		{
			onDecision?.Invoke(false);
			gameObject.SetActive(false);
		}

		public void Show(string msg, Action<bool> callback, bool anim = true)
		{
			Message = msg;
			onDecision = callback;
			this.gameObject.SetActive(true);
			spine.gameObject.SetActive(anim);
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
