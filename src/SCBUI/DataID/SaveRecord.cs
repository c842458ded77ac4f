/*
 * Displays one save-slot row. Setup fills in the slot number and either the chapter and save time
 * or a localized empty label, and relays the row's Toggle changes through OnSelected. A
 * double-click is reported through OnDoubleClicked, and SetActive marks whether this slot is the
 * active save.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SCBUtility;
using Mivador;

namespace SCBUI
{
    [RequireComponent(typeof(Toggle))]
    public class SaveRecord : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        Text id;
        [SerializeField]
        Text chapter;
        [SerializeField]
        Text lastTime;
        [SerializeField]
        Toggle toggle;
        [SerializeField]
        Image border;

        public event Action<bool> OnSelected;
        public event Action OnDoubleClicked;

        public void Setup(int index, GameStats data)
        {
            this.id.text = string.Format("{0}", index);
            if (data != null && !data.Empty)
            {
                this.chapter.text = data.Chapter;
                this.lastTime.text = data.SaveTime;
            }
            else
            {
                Clear();
            }

            // Each call adds another listener, so calling Setup twice on one row raises OnSelected
            // twice per toggle change.
            toggle.onValueChanged.AddListener(delegate (bool isOn) {
                OnSelected?.Invoke(isOn);
            });
        }

        public void Clear()
        {
            var suffix = LocalizeUtil.Suffix;
            var empty = LocalizeUtil.GetLocalized("localization", suffix, "en", "Empty");
            this.chapter.text = "[ " + empty + " ]";

            // Clearing leaves the slot number untouched.
            this.lastTime.text = string.Empty;
        }

        public void Select()
        {
            toggle.isOn = true;
        }

        public void SetActive(int index, bool active)
        {
            var activeFlag = active ? "√" : string.Empty;
            // An active row at index 2 shows "2 √" in green and an inactive one shows "2 " in
            // white; the border takes the same color.
            this.id.text = string.Format("{0} {1}", index, activeFlag);
            this.id.color = active ? Color.green : Color.white;
            border.color = this.id.color;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the second click of a rapid pair counts, and the event is consumed before the
            // listeners run.
            if (eventData.clickCount == 2)
            {
                eventData.Use();
                OnDoubleClicked?.Invoke();
            }
        }
    }
}
