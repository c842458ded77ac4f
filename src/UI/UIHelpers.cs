/*
 * Extension methods for list navigation. FocusPrevOrNext moves the selected toggle of a
 * ToggleGroup with wrap-around. FocusContent makes sure an active child of a ScrollRect is
 * visible, tweening the scrollbar when it is not. A shared tween id cancels any previous scroll
 * before a new one starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
	public static class UIHelper
	{
		#region Fake Scroll
        static int scrollTweenId;
		/// <summary>
		/// Starts from lastIndex if given, else from the first toggle that is on. It returns -1
		/// when there is no start point. Going past either end wraps to the other end: with 5
		/// toggles, index 4 and delta 1 becomes 0, and index 0 and delta -1 becomes 4.
		/// </summary>
		public static int FocusPrevOrNext(this ToggleGroup group, int delta, int? lastIndex = null) {
			int idx = -1;

			if(!group) {
			    return idx;
			}

			var toggles = group.GetComponentsInChildren<Toggle>().ToList();
			if(lastIndex != null) {
			   idx = lastIndex.Value;
			}
			else if(group.AnyTogglesOn() && toggles.Count > 0) {
			    idx = toggles.FindIndex(m => m.isOn);
			}
			if(idx < 0) return -1;

			idx += delta;
			if(idx >= toggles.Count) {
				idx = 0; 
			}
			else if(idx < 0) {
				idx = toggles.Count - 1;
			}
			if(idx >= 0 && idx < toggles.Count) {
				toggles[idx].isOn = true;
				return idx;
			}
			return - 1;
		}

		static Vector3[] rectCorners = new Vector3[4];
		/// <summary>
		/// index counts only active children. The child counts as visible when its bottom-left and
		/// top-right world corners both lie inside the viewport rect. In that case the callback
		/// runs without scrolling; out-of-range indices return without calling it.
		/// </summary>
		public static void FocusContent(this ScrollRect view, int index, Action callback = null) {
			if(index < 0) return;
			if(!view.horizontal && !view.vertical) return;

			view.viewport.GetWorldCorners(rectCorners);
			var view_rect = new Rect(rectCorners[0], rectCorners[2] - rectCorners[0]);
			var children = new List<RectTransform>();

			for(int i = 0; i < view.content.childCount; ++i) {
				var child = view.content.GetChild(i);
				if(child.gameObject.activeSelf) {
					children.Add(child.GetComponent<RectTransform>());
				}
			}
			if(index >= children.Count) return;

			children[index].GetWorldCorners(rectCorners);
			if(view_rect.Contains(rectCorners[0]) && view_rect.Contains(rectCorners[2])) {
                if(callback != null) callback();
                return;
            }
	
			ScrollSkillToView(view, index, children.Count - 1, callback);
		}

		/// <summary>
		/// A vertical scrollbar value of 1 is the top, so the vertical position is inverted: with 5
		/// children (max 4), index 1 gives 0.75. Max(max, 1) keeps a single child from dividing by
		/// zero. Ignoring time scale lets the scroll run while the game is paused.
		/// </summary>
		static void ScrollSkillToView(ScrollRect view, int idx, float max, Action callback) {
			Scrollbar bar;
			float value;
            LeanTween.cancel(scrollTweenId);
			if(view.vertical) {
				bar = view.verticalScrollbar;
				value = (max - idx) / Mathf.Max(max, 1);
			}
			else {
				bar = view.horizontalScrollbar;
				value = (idx ) / Mathf.Max(max, 1);
			}

            var desc = LeanTween.value(bar.value, Mathf.Clamp01(value), 0.3f);
            desc.setOnUpdate(val => bar.value = val);
			desc.setOnComplete(() => callback?.Invoke());
            desc.setEaseOutQuad();
			desc.setIgnoreTimeScale(true);
            scrollTweenId = desc.id;
        }	
		#endregion
	}
}
