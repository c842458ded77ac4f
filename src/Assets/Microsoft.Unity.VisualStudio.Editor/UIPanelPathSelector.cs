/*
 * Route-choice panel in which each ToggleGroup holds one page of toggles, mapped in Awake; Start
 * then focuses the first toggle of the starting page. When player 0 presses attack, interact or
 * roll, the toggle whose graphic is visible is parsed into a CampRoute and passed to the scene's
 * Route. OnFinished then fires and fades the canvas, and the panel disables itself so it reacts
 * only once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;
using System;

namespace ProceduralDungeon
{
    public class UIPanelPathSelector : MonoBehaviour
    {
        [SerializeField] ToggleGroup[] selections;
        Dictionary<ToggleGroup, List<Toggle>> map;
        [SerializeField] int groupIndex = 0;
        int toggleIndex;
        float nextSelectionTime = 0;
        CampRoute selectedRoute;
        public event Action OnFinished;

        void Awake()
        {
            map = new Dictionary<ToggleGroup, List<Toggle>>();
            foreach (var item in selections)
            {
                var toggles = item.GetComponentsInChildren<Toggle>(true).ToList();
                map.Add(item, toggles);
            }
            selectedRoute = CampRoute.Weapon;

            OnFinished += FadeCanvas;
        }

        void Start()
        {
            EventSystem.current.SetSelectedGameObject(map[selections[groupIndex]][0].gameObject);
        }

        void Update()
        {
            var player = Rewired.ReInput.players.GetPlayer(0);
            if (player == null)
                return;

            bool triggerConfirm = player.GetButtonDown("Atk") || player.GetButtonDown("Interact") || player.GetButtonDown("Roll");
            if (triggerConfirm)
            {
                var group = selections[groupIndex];
                var toggles = map[group];
                // The chosen toggle is the one whose graphic is nearly opaque, not the one read
                // from isOn.
                var toggleIndex = toggles.FindIndex(m => m.graphic.color.a > 0.9f);
                if (toggleIndex >= 0)
                {
                    // The toggle's object name must match a CampRoute member; if parsing fails,
                    // selectedRoute becomes the enum's default value.
                    Enum.TryParse(toggles[toggleIndex].name, out selectedRoute);
                    FindObjectOfType<Route>()?.SetRoute(selectedRoute);
                }
                OnFinished?.Invoke();
                enabled = false;
                return;
            }
        }

        void FadeCanvas()
        {
            var canvasGroup = gameObject.GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                LeanTween.alphaCanvas(canvasGroup, 0, 0.5f).setEaseOutQuad();
            }
        }

        /// <summary>
        /// Moves to the page idx steps away, clamped to range: with 3 pages at index 2, idx +1
        /// stays at 2 and exits. Only the new page's parent stays active, and after one frame the
        /// toggle at the remembered toggleIndex is selected.
        /// </summary>
        IEnumerator CoChangeUI(int idx)
        {
            Toggle toggle = null;
            nextSelectionTime = Time.time + 0.5f;
            var toIdx = Mathf.Clamp(groupIndex + idx, 0, selections.Length - 1);
            if (toIdx == groupIndex)
                yield break;

            groupIndex = toIdx;
            for (int i = 0; i < selections.Length; i++)
            {
                var each = selections[i];
                each.transform.parent.gameObject.SetActive(i == groupIndex);
                if (i == groupIndex)
                {
                    toggle = map[each][toggleIndex];
                }
            }
            yield return null;

            if (toggle)
            {
                EventSystem.current.SetSelectedGameObject(toggle.gameObject);
            }
        }

        /// <summary>
        /// Records which toggle in the current page is on, so page switches keep the same position.
        /// </summary>
        public void OnToggleChanged(bool isOn)
        {
            if (isOn)
            {
                var group = selections[groupIndex];
                var tIndex = map[group].FindIndex(m => m.isOn);
                if (tIndex < 0) return;
                toggleIndex = tIndex;
            }
        }
    }
}
