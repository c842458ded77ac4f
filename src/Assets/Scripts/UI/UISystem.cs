/*
 * Drives a pause menu page in which each toggle of the group matches, by index, the button at that
 * index in buttons. Up/Down moves focus through the group with a sound, and Submit clicks the
 * button at the current index. The buttons' actions open the settings panel or the Control Mapper,
 * or go home or quit after a dialog confirmation. While the tutorial stage is pending, the
 * second-to-last toggle is disabled and grayed, and GoHome only plays a sound.
 */
using LordeTo;
using Mivador;
using UnityEngine;
using UnityEngine.UI;
using SCBUtility;
using UnityEngine.EventSystems;
using Rewired;

using Rewired.UI.ControlMapper;

namespace SCBUI
{
    public class UISystem : MonoBehaviour, IPausePage
    {
        [SerializeField]
        private ToggleGroup group;
        [SerializeField]
        private Button[] buttons;
        [SerializeField]
        private UISettings settings;

        [SerializeField]
        private UIDialog dialog;

        [SerializeField]
        private string msgGoHome;

        [SerializeField]
        private string msgExitGame;

        /// <summary>
        /// Reads the current save on every access, so it reflects the live tutorial stage.
        /// </summary>
        private bool InTutorial { get { return PrefsUtil.CurSaveData.TutorialStage == Tutorial.Stage.Pending; } }

        private ControlMapper ctrlMapper;
        private int index;

        public bool IsBusy { get { return false; } }

        private void Awake()
        {
            var toggles = group.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < toggles.Length; i++)
            {
                // tmp captures the loop index so each listener records its own row.
                var tmp = i;
                toggles[i].onValueChanged.AddListener(isOn =>
                {
                    if (isOn)
                    {
                        index = tmp;
                        if (EventSystem.current)
                            EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
                    }
                });
            }
            if (InTutorial)
            {
                // 0x50 / 255 is about 0.31, a dark gray applied to all three channels.
                float gray = 0x50 / 255.0f;
                var target = toggles[toggles.Length - 2];
                target.interactable = false;
                var text = target.GetComponentInChildren<Text>();
                if (text)
                {
                    text.color = new Color(gray, gray, gray);
                }
            }
            // index starts at 0, so the first toggle is turned on and its listener runs.
            toggles[index].isOn = true;
        }

        private void OnDisable()
        {
            // Hides the settings panel whenever this page is hidden, so it doesn't reappear with
            // the page.
            if (settings.gameObject.activeSelf)
                settings.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (ctrlMapper)
            {
                ctrlMapper.ScreenOpenedEvent -= OnWindowOpen;
                ctrlMapper.ScreenClosedEvent -= OnScreenClose;
                ctrlMapper.PopupWindowOpenedEvent -= OnWindowOpen;
                ctrlMapper.PopupWindowClosedEvent -= OnWindowClose;
            }
        }

        public void ShowSettings()
        {
            settings.gameObject.SetActive(true);
            EventSystem.current.SetSelectedGameObject(settings.gameObject);
        }

        public string LocalizedMessage(string tableName, string msg)
        {
            return LocalizeUtil.GetLocalized(tableName, LocalizeUtil.Suffix, "cn", msg);
        }

        public void GoHome()
        {
            if (InTutorial)
            {
                AkSoundEngine.PostEvent("Play_UI_QX", this.gameObject);
                return;
            }
            // On confirm, only the "Default" maps of player 0 stay enabled and time scale returns
            // to 1 before "home2" loads. In both cases selection goes back to the root object.
            dialog.Show(LocalizedMessage("localization", msgGoHome), (bool gohome) =>
            {
                if (gohome)
                {
                    var player = ReInput.players.GetPlayer(0);
                    if (player != null)
                    {
                        player.controllers.maps.SetAllMapsEnabled(false);
                        player.controllers.maps.SetMapsEnabled(true, "Default");
                    }
                    Time.timeScale = 1;
                    LoadingImageEffect.LoadScene("home2");
                }
                EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
            }, true);
        }

        public void ExitGame()
        {
            dialog.Show(LocalizedMessage("localization", msgExitGame), (bool exit) =>
            {
                if (exit)
                {
                    // Mutes audio before quitting.
                    AudioListener.volume = 0;
                    Application.Quit();
                }
                EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
            }, true);
        }

        public void ShowControlMapper()
        {
            // Finds the mapper and subscribes to it once. Screen and popup openings share
            // OnWindowOpen, but a screen closing also selects the root. If no mapper is found,
            // ctrlMapper stays null and the search repeats on the next call.
            if (!ctrlMapper)
            {
                var mapper = FindObjectOfType<ControlMapper>();
                if (mapper)
                {
                    mapper.ScreenOpenedEvent += OnWindowOpen;
                    mapper.ScreenClosedEvent += OnScreenClose;
                    mapper.PopupWindowOpenedEvent += OnWindowOpen;
                    mapper.PopupWindowClosedEvent += OnWindowClose;
                }
                ctrlMapper = mapper;
            }
            if (ctrlMapper)
                ctrlMapper.Open();
        }

        private void OnWindowOpen()
        {
            SCBUtility.SoundUtil.Play("ui_menu", this.gameObject);
        }

        private void OnWindowClose()
        {
            SCBUtility.SoundUtil.Play("ui_esc", this.gameObject);
        }

        private void OnScreenClose()
        {
            OnWindowClose();
            EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
        }

        public void HandleMove(MoveDirection dir)
        {
            // Ignores input while inactive. Left and right are ignored, and the sound plays only
            // when focus moved.
            if (!gameObject.activeInHierarchy)
                return;
            var focusChanged = false;
            switch (dir)
            {
                case MoveDirection.Up:
                    UIHelper.FocusPrevOrNext(group, -1);
                    focusChanged = true;
                    break;
                case MoveDirection.Down:
                    UIHelper.FocusPrevOrNext(group, 1);
                    focusChanged = true;
                    break;
            }
            if (focusChanged)
                AkSoundEngine.PostEvent("Play_UI_GB", this.gameObject);
        }

        public void ClearAll()
        {

        }

        public void HandleSubmit()
        {
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }

            // Relies on buttons being in the same order as the group's toggles.
            buttons[index].onClick.Invoke();
        }
    }
}
