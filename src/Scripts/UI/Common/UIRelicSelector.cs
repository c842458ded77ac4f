/*
 * Presents a relic choice screen. Initialize fills a toggle list with one item per offered passive
 * option and turns off player input. Awake plays the intro fade and slide-in, and Submit commits
 * the chosen toggle. With the relic ball active, a choice plays the fadeOut outro, whose white
 * flash leads to FocusPlayer zooming the camera on the player; OnItemSelected fires only when that
 * zoom ends. Every OnItemSelected call destroys the selector.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Mivador;

using SCBUtility;
using SeldaVan;
using NorviLor;
using LordeTo;
using UnitSpawn;

namespace SCBUI
{
    public class UIRelicSelector : MonoBehaviour, IMoveHandler, ISubmitHandler
    {
        [SerializeField]
        private UIPanelItemTooltips prefab;
        [SerializeField]
        private ToggleGroup toggleGroup;
        [SerializeField]
        private GameObject flashWhitePrefab;
        [SerializeField]
        private AK.Wwise.Event confirmSound;
        [SerializeField]
        private AK.Wwise.Event initialSound;
        [SerializeField]
        private AK.Wwise.Event fancySound;
        [SerializeField]
        private Image backgroundImage;
        [SerializeField]
        private Sprite darkNightBackground;

        /// <summary>
        /// Receives the chosen index. Awake subscribes a handler that destroys this object, so
        /// listeners run on the way out.
        /// </summary>
        public event Action<int> OnItemSelected;
        /// <summary>
        /// Must be set before Initialize, which reads it to swap in the dark-night background.
        /// </summary>
        public BackgroundMode Background { get; set; }
        public enum BackgroundMode
        {
            Pillar,
            DarkNight
        }
        /// <summary>
        /// Outro sequence built in Awake, so it can reuse the captured panel, canvas groups and
        /// effects references.
        /// </summary>
        private Action<int> fadeOut;
        private Transform relicBall;

        // Use this for initialization
        void Awake()
        {
            // The first child holds the looping effects, which are shown only after the fade-in
            // completes.
            var sfx = transform.GetChild(0);
            var groups = GetComponentsInChildren<CanvasGroup>();
            var descDuration = 0.3f;

            // Fades all canvas groups from 0.3 to 1 alpha over 0.3 s.
            var desc = LeanTween.value(descDuration, 1f, descDuration);
            desc.setOnUpdate((val) => {
                foreach (var c in groups)
                {
                    c.alpha = val;
                }
            });
            desc.setOnComplete(() => {
                sfx.gameObject.SetActive(true);
                AkSoundEngine.PostEvent("Play_UI_RMenu_Loop", gameObject);
            });

            // intro
            var panel = groups[1].GetComponentInChildren<Image>();
            // The panel starts off to the right at x 400 and slides to x -40 after the fade delay.
            // The selector takes selection only when the panel arrives, so the list gets no
            // navigation during the slide.
            var start = new Vector3(400, 26, 8);
            panel.rectTransform.anchoredPosition3D = start;
            var move = LeanTween.moveX(panel.rectTransform, -40, 0.3f);
            move.setDelay(descDuration);
            move.setEaseOutQuart();
            move.setOnComplete( () => {
                EventSystem.current.SetSelectedGameObject(gameObject);
            });
            // Outro fadeout
            fadeOut = delegate (int index)
            {
                foreach (var i in sfx.GetComponentsInChildren<ParticleSystem>())
                {
                    i.Stop();
                }

                // The outro slides the panel back to 400 and, after 0.3 s, fades all groups from 1
                // to 0. It then hides the effects and stops the loop sound.
                descDuration = 0.3f;
                move = LeanTween.moveX(panel.rectTransform, 400, descDuration);
                move.setEaseOutQuart();
                desc = LeanTween.value(1, 0f, 0.3f);
                desc.setDelay(descDuration);
                desc.setOnUpdate((val) => {
                    foreach (var i in groups)
                    {
                        i.alpha = val;
                    }
                });
                desc.setOnComplete(() => {
                    sfx.gameObject.SetActive(false);
                    AkSoundEngine.PostEvent("Stop_UI_RMenu_Loop", gameObject);
                });

                // The white flash sits on the UI layer at the effects' position with z 1, and its
                // event starts FocusPlayer with the chosen index.
                var clone = Instantiate(flashWhitePrefab, transform);
                clone.layer = LayerMask.NameToLayer("UI");
                var pos = sfx.localPosition;
                pos.z = 1f;
                clone.transform.localPosition = pos;
                var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
                clone.GetComponent<FlashWhiteEvent>().Event.AddListener(delegate ()
                {
                    FocusPlayer(player, index);
                });

                // Without a relic ball, the flash alone leads on to FocusPlayer.
                if (!relicBall) { return; }
                // The ball starts moving 1.3 s after the outro begins, once the fade is over.
                descDuration += 1f;

                start = relicBall.position;
                int factor = UnityEngine.Random.value > 0.5f ? 1 : -1;
                var end = player.transform.position + Vector3.up * 0.5f;
                // The midpoint is pushed 0.5 to 1 units to a random side, so the ball arcs left or
                // right on its way to half a unit above the player.
                var mid = ((start + end) * 0.5f) + (Vector3.right * UnityEngine.Random.Range(0.5f, 1f) * factor);
                // start and end are each repeated so the spline's end control points coincide with
                // them.
                var path = new Vector3[] { start, start, mid, end, end };

                var move2 = LeanTween.moveSpline(relicBall.gameObject, path, 1.0f);
                move2.setDelay(descDuration);
                move2.setEaseOutQuad();
                var desc2 = LeanTween.scale(relicBall.gameObject, Vector3.zero, 0.8f);
                desc2.setDelay(descDuration);
                desc2.setOnStart(delegate ()
                {
                    fancySound.Post(gameObject);
                });
                desc2.setOnComplete(delegate ()
                {
                    relicBall.GetComponent<ParticleSystem>().Stop(true);
                });
            };

            // Any selection ends by destroying the selector.
            OnItemSelected += delegate (int idx)
            {
                Destroy(gameObject);
            };

            initialSound.Post(gameObject);

            Share<MessageCenter>.shared.SendMessage(
                "SYSTEM_UI_RELIC_SELECTOR_ENABLE", null);
        }


        void FocusPlayer(GameObject player, int index)
        {
            // A camera on this object is switched off so the main camera's zoom can be seen.
            var camera = GetComponent<Camera>();
            if (camera) { camera.enabled = false; }

            var camTrans = Camera.main.transform;
            // Snaps the main camera to size 2, then eases it back to its original size over 2 s
            // with a shake scaled by the distance from 2. For example, with an original size of 6,
            // at size 5 each frame can shift the camera up to 0.9 units.
            var newSize = 2;
            var orgSize = Camera.main.orthographicSize;
            Camera.main.orthographicSize = newSize;

            // Camera control is taken from the area for the zoom and handed back on completion,
            // just before OnItemSelected runs.
            Area.Current.CustomCameraControl = true;

            // camera
            var desc = LeanTween.value(newSize, orgSize, 2f);
            desc.setEaseInExpo();
            desc.setOnUpdate((val)=> {

                var rangeOffset = val - newSize;
                Vector3 offset = UnityEngine.Random.insideUnitCircle * rangeOffset * 0.3f;
                camTrans.position += offset;
                Camera.main.orthographicSize = val;
            });

            desc.setOnComplete(() =>
            {
                Area.Current.CustomCameraControl = false;

                this.OnItemSelected(index);
            });

            // character
            var uc = player.GetComponent<UnitController>();
            // The player faces down and plays its cast loop while the camera zooms.
            uc.Orientation = UnitOrientation.DOWN;
            uc.ActionMgr.ActiveActionCategory.DoAction("castloop", UnitOrientation.DOWN);
        }

        public void Initialize(IEnumerable<PassiveOption> options, Transform ball)
        {
            this.relicBall = ball;

            // options must hold at least one entry, since the first toggle is switched on
            // unconditionally.
            Toggle firstToggle = null;
            foreach (var option in options)
            {
                var item = Instantiate<UIPanelItemTooltips>(prefab);
                item.transform.SetParent(toggleGroup.transform);
                item.transform.localScale = Vector3.one;
                item.transform.localPosition = Vector3.zero;

                // The option's pickup prefab is loaded by path, and its sprite becomes the skill
                // icon before the panel is filled. If loading fails, the item stays unfilled.
                PassiveSkill_ItemPickUp pickItem = Resources.Load<PassiveSkill_ItemPickUp>(option.PrefabPath);
                if (pickItem)
                {
                    var skill = pickItem.PassiveSkillPrefab.GetComponent<PassiveSkillBase>();
                    var icon = pickItem.GetComponentInChildren<SpriteRenderer>();
                    if (icon) { skill.Icon = icon.sprite; }
                    PassiveSkillBase.UpdateInfoPanel(skill, item);
                }
                var toggle = item.GetComponent<Toggle>();
                // Selecting any item reselects this object, so move and submit events keep
                // reaching the selector.
                toggle.onValueChanged.AddListener(delegate (bool isOn) {
                    if (isOn)
                    {
                        EventSystem.current.SetSelectedGameObject(gameObject);
                    }
                });
                if (firstToggle == null) { firstToggle = toggle; }
            }

            firstToggle.isOn = true;

            if (Background == BackgroundMode.DarkNight)
            {
                backgroundImage.sprite = darkNightBackground;
            }

            // Player input and control stay off; only Submit's fall-through path re-enables input
            // under the same key. Selection stays cleared until the intro slide finishes.
            UnitUtility.EnableInput(false, "Dialog");
            UnitUtility.EnablePlayer(false);
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    UIHelper.FocusPrevOrNext(toggleGroup, -1);
                    break;
                case MoveDirection.Down:
                    UIHelper.FocusPrevOrNext(toggleGroup, 1);
                    break;
            }

            // The move event is consumed here so nothing else also handles it.
            eventData.Use();
        }

        #region ISubmitHandler implementation
        public void OnSubmit(BaseEventData eventData)
        {
            Submit();
            eventData.Use();
        }

        private void OnDisable()
        {
            // Stops the menu loop sound even if the outro never ran.
            AkSoundEngine.PostEvent("Stop_UI_RMenu_Loop", gameObject);
        }

        public void Submit()
        {
            // Focus moves to the relic ball first, so relicBall must be set.
            EventSystem.current.SetSelectedGameObject(relicBall.gameObject);

            var toggleList = toggleGroup.GetComponentsInChildren<Toggle>().ToList();
            // A chosen, interactable item goes through fadeOut when the ball is active, or
            // straight to OnItemSelected otherwise. A locked item, no chosen item (which still
            // plays the confirm sound) or an empty list re-enables input and destroys the selector
            // without a choice.
            if (toggleList.Count != 0) {
                var index = toggleList.FindIndex(m => { return m.isOn; });

                // 有鎖定的道具的情況下，不需要進來
                if (index < 0 || toggleList.ElementAt(index).interactable) {
                    confirmSound.Post(gameObject); // 只有在實際上完成選擇時發聲
                    if (index >= 0) {
                        if (relicBall.gameObject.activeSelf) {
                            fadeOut(index);
                            return;
                        }
                        OnItemSelected(index);
                        return;
                    }
                }
            }

            SCBUtility.UnitUtility.EnableInput(true, "Dialog");
            Destroy(gameObject);
        }

        #endregion
    }
}
