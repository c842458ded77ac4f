/*
 * Drives one check-list row: a Spine graphic plays its "start", "loop" and "over" animations while
 * the tip text is revealed or hidden character by character with rich-text color tags. UnitStart
 * stores the text, plays "start", waits start_text_delay and then runs the reveal. UnitComplete
 * switches to the looping animation. UnitOver runs the reverse text animation and plays "over"
 * after over_text_delay. Each new text animation stops the one held in current_text_animation.
 */
using System.Collections;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class CheckListUnit : MonoBehaviour
{
	private const string ColorTagEnd = "</color>";

	[Header("Spine动画组件")]
	[SerializeField]
	private SkeletonGraphic spine_graphic_tip;

	[Header("提示文字组件")]
	[SerializeField]
	private Text text_tip;

	private string data_text;

	[Header("文字动画时长")]
	[SerializeField]
	private float start_text_time;

	[SerializeField]
	private float over_text_time;

	[Header("文字动画组件播放延迟")]
	[SerializeField]
	private float start_text_delay;

	[SerializeField]
	private float over_text_delay;

	[Header("动画起始文字颜色")]
	public Color StartTextColor;

	[Header("终止静态文字颜色")]
	public Color EndTextColor;

	[Header("锁定项文字颜色")]
	public Color LockTextColor;

	[Header("该条目是否锁定")]
	public bool IsLock;

	[SerializeField]
	private string test_text;

	private IEnumerator current_text_animation;

	/// <summary>
	/// Hex RGBA without the leading '#', which ColorTag adds.
	/// </summary>
	public string StartTextColorCode
	{
		get
		{
			return ColorUtility.ToHtmlStringRGBA(StartTextColor);
		}
	}

	public string EndTextColorCode
	{
		get
		{
			return ColorUtility.ToHtmlStringRGBA(EndTextColor);
		}
	}

	public string LockTextColorCode
	{
		get
		{
			return ColorUtility.ToHtmlStringRGBA(LockTextColor);
		}
	}

	private string ColorTag(string target_color)
	{
		return "<color=#" + target_color + ">";
	}

	public void SetTipText(string target_text)
	{
		text_tip.text = target_text;
	}

	/// <summary>
	/// Splits the text after current_index: characters 0..index get the end color and the rest get
	/// the start color. For example, "abcd" with index 1 gives "ab" in the end color and "cd" in
	/// the start color. The index is clamped, so an index of -1 still colors "a".
	/// </summary>
	protected string FormatText(string org_text, int current_index)
	{
		if (org_text.Length <= 0)
		{
			return string.Empty;
		}
		current_index = Mathf.Clamp(current_index, 0, org_text.Length - 1);
		return ColorTag(EndTextColorCode) + org_text.Substring(0, current_index + 1) + "</color>" + ColorTag(StartTextColorCode) + org_text.Substring(current_index + 1) + "</color>";
	}

	protected string StaticText(string org_text, bool isShow)
	{
		if (isShow)
		{
			return ColorTag(EndTextColorCode) + org_text + "</color>";
		}
		return ColorTag(StartTextColorCode) + org_text + "</color>";
	}

	private IEnumerator CoTextAnimation(float duration, string org_text, bool isShow)
	{
		// A zero or negative duration jumps straight to the final static coloring.
		if (duration > 0f)
		{
			int start_index = 0;
			int end_index = org_text.Length - 1;
			if (!isShow)
			{
				start_index = org_text.Length - 1;
				end_index = 0;
			}
			float start_time = Time.time;
			while (Time.time - start_time < duration)
			{
				// The index moves from first to last when showing and from last to first when
				// hiding. When showing, truncation keeps the last character in the start color
				// until the StaticText call after the loop.
				int index = (int)Mathf.Lerp(start_index, end_index, (Time.time - start_time) / duration);
				SetTipText(FormatText(org_text, index));
				yield return null;
			}
		}
		SetTipText(StaticText(org_text, isShow));
	}

	public IEnumerator UnitStart(string target_text)
	{
		data_text = target_text;
		spine_graphic_tip.AnimationState.SetAnimation(0, "start", false);
		yield return new WaitForSeconds(start_text_delay);
		if (current_text_animation != null)
		{
			StopCoroutine(current_text_animation);
		}
		current_text_animation = CoTextAnimation(start_text_time, data_text, true);
		StartCoroutine(current_text_animation);
	}

	public IEnumerator UnitComplete()
	{
		spine_graphic_tip.AnimationState.SetAnimation(0, "loop", true);
		yield break;
	}

	public IEnumerator UnitOver()
	{
		if (current_text_animation != null)
		{
			StopCoroutine(current_text_animation);
		}
		current_text_animation = CoTextAnimation(over_text_time, data_text, false);
		StartCoroutine(current_text_animation);
		yield return new WaitForSeconds(over_text_delay);
		spine_graphic_tip.AnimationState.SetAnimation(0, "over", false);
	}
}
