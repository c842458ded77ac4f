/*
 * Shows one item slot: icon, stack count, hotkey number, and the flashes and pulses that the
 * item's events trigger. Setup fills the slot from an item and subscribes to the item's
 * flash-color, flash-image and count-changed events. Clear turns the slot back into an empty slot
 * with its decoration shown. Selection visuals come from outside through Toggle, RotateBackground
 * and SetFillAmount. Every flash is a coroutine or a LeanTween value tween that puts the original
 * colors back when it ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
	public class ItemCoverFlow : MonoBehaviour
	{
        [SerializeField] Image icon;
        [SerializeField] Image largeIcon;
		[SerializeField] Image mask;
		[SerializeField] Text count;
		[SerializeField] Text key;
		[SerializeField] Transform background;
		[SerializeField] Image background_image;
        [SerializeField] GameObject tooltip;
        [SerializeField] GameObject decoration;
        [SerializeField] Toggle toggle;

		/// <summary>
		/// Joining the parent's ToggleGroup makes the slots under one list mutually exclusive when
		/// selected.
		/// </summary>
		void Awake() {
			if(toggle) {
				var group = GetComponentInParent<ToggleGroup>();
				toggle.group = group;
			}
		}

		/// <summary>
		/// Converts the icon's world position with the camera of the icon's parent canvas.
		/// </summary>
		public Vector2 GetIconPositionInScreen() {
            var canvas = icon.GetComponentInParent<Canvas>();
            return RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, icon.transform.position);
		}

		/// <summary>
		/// Shows the 1-based hotkey number, so index 0 displays "1". Disabling the mask marks the
		/// slot as empty, which Toggle checks before changing the icon alpha.
		/// </summary>
		public void Clear(int index) {
			mask.enabled = false;
			count.text = string.Empty;
			key.text = string.Format("{0}", index + 1);
            icon.color = new Color(1,1,1,0);
            decoration.SetActive(true);
		}

        public void Setup(NorviLor.ItemBase item, int index) {
            icon.color = Color.white;
            icon.sprite = item.Icon;

			mask.enabled = true;
			mask.sprite = item.Icon;

			largeIcon.sprite = item.Icon;
			decoration.SetActive(false);
			
			if(key) {
				key.text = string.Format("{0}", index + 1);
			}

			if(toggle == null) {
				toggle = GetComponent<Toggle>();
			}
			if(toggle) {
				var group = GetComponentInParent<ToggleGroup>();
				toggle.group = group;
			}

			SetCount(item.Count);

			// The mask color is captured here, before any flash, so each color flash restores the
			// mask to its color at setup time.
			var maskColor = mask.color;
            item.OnFlashColor += color => {
                try {
	                if(gameObject.activeInHierarchy) {
						StartCoroutine(CoChangeColor(maskColor, color));
					}
				}
				catch(System.Exception ex) {
					Debug.LogError("failed to flash color on " + item.name + "\n" + ex.Message);
				}
			};
			item.OnFlashImage += FlashImage;
			item.OnCountChanged += (count, max) => SetCount(count);

        }

		public void ShowTooltip(bool show) {
			tooltip.SetActive(show);
		}
    
        public void RotateBackground(float angles) {
            background.localRotation = Quaternion.AngleAxis(angles, Vector3.forward);
        }

		public void SetFillAmount(float amount) {
			mask.fillAmount = amount;
		}

		public void SetCount(int count) {
			if(this.count == null) return;
			this.count.text = string.Format("{0}", count);
		}

		/// <summary>
		/// Alpha applies only to filled slots, meaning mask.enabled is true after Setup. Empty
		/// slots keep the transparent icon that Clear set.
		/// </summary>
		public void Toggle(bool isOn, float alpha, float scale) {
			if(toggle) {
				toggle.isOn = isOn;
			}
			if(mask.enabled) {
                var c = icon.color;
                c.a = alpha;
                icon.color = c;
			}
			transform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// Holds the flash color for 0.8 seconds, then returns the icon to white and the mask to
		/// the color it was passed.
		/// </summary>
		IEnumerator CoChangeColor(Color color, Color newColor) {
			icon.color = newColor;
			mask.color = newColor;

            yield return new WaitForSeconds(0.8f);

			icon.color = Color.white;
			mask.color = color;
		}

		/// <summary>
		/// Pulses the large icon. It first resets to invisible at the small icon's size, then a 0.3
		/// s tween runs val from 1 to 0. Alpha follows val and scale is (1-val)*0.8+1. At val 0.5
		/// the icon is half transparent at scale 1.4, and it ends invisible at 1.8 before the
		/// completion handler resets it.
		/// </summary>
		void FlashImage() {
			if(largeIcon == null) return;

            var col = new Color(1, 1, 1, 0);
            try {
				largeIcon.color = col;
				largeIcon.transform.localScale = Vector3.one;
                largeIcon.rectTransform.sizeDelta = icon.rectTransform.sizeDelta;
			}
			catch(System.Exception) {
				return; // will throw exception if the window is closed
			}
			var d =  LeanTween.value(1,0,0.3f);
			d.setOnUpdate(val=> {
				col.a = val;
				largeIcon.color = col;
                largeIcon.transform.localScale = Vector3.one * ((1f- val) *0.8f+1f);
			});
            d.setOnComplete(()=>{
				if(!largeIcon) return;
				largeIcon.color = new Color(1, 1, 1, 0);
                largeIcon.transform.localScale = Vector3.one;
			});
			d.setEaseInCubic();
		}

		IEnumerator current_flash_coroutine;
		/// <summary>
		/// Any flash already running is stopped first, so overlapping calls restart the flash
		/// rather than fighting over the background color.
		/// </summary>
		public void FlashCoverFlow() {
            if(gameObject.activeInHierarchy) {
                if(current_flash_coroutine != null) StopCoroutine(current_flash_coroutine);
                current_flash_coroutine = CoFlashCoverFlow();
                StartCoroutine(current_flash_coroutine);
            }
		}

		/// <summary>
		/// Tints the background red and fades its alpha from 1 to 0 over 0.4 s. The tween only
		/// writes alpha_value, and the loop copies it into the color each frame. Once alpha reaches
		/// 0 the background is set to opaque white.
		/// </summary>
		IEnumerator CoFlashCoverFlow() {
			var color = new Color(1, 0.5f, 0.5f, 1);
            try {
				background_image.color = color;
			}
			catch(System.Exception) {
                yield break; // will throw exception if the window is closed
			}
            var alpha_value = 1f;
            var d = LeanTween.value(alpha_value, 0, 0.4f);
            d.setOnUpdate(val => alpha_value = val);
            d.setEaseInCubic();

            while(alpha_value > 0) {
				if(background_image == null) {
                    yield break; // will throw exception if the window is closed
				}

				color.a = alpha_value;
				background_image.color = color;
				yield return null;
			}

            background_image.color = new Color(1, 1, 1, 1);
		}
	}
}
