/*
 * Runs the settings panel and stores its values in Data, which is serialized with protobuf and
 * kept as a base64 string in PlayerPrefs. OnEnable takes the saved settings as preData and clones
 * them into curData, and each edit changes curData and applies at once. Awake links each row of
 * the toggle group, by position, to one left/right handler and one submit handler. Up/Down moves
 * between rows, Left/Right runs the row's horizontal handler and Submit runs its confirm handler.
 * Save stores curData, and DoCancel restores and reapplies the saved values; both then close the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ProtoBuf;
using System.Collections.Generic;
using System.IO;
using Fungus;
using System.Linq;
using SCBUtility;
using UnityEngine.EventSystems;
using AK.Wwise;
using System;
using Mivador;
using System.Collections;

using Rewired;
using Rewired.UI.ControlMapper;

namespace SCBUI
{
    public class UISettings : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
    {
        /// <summary>
        /// The protobuf member numbers 1–7 identify each value in a stored string, not the field
        /// order. They must stay fixed for existing saves to load.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class Data
        {
            [ProtoBuf.ProtoMember(1)]
            public float MusicVolume;
            [ProtoBuf.ProtoMember(2)]
            public float SoundVolume;
            [ProtoBuf.ProtoMember(3)]
            public int Width;
            [ProtoBuf.ProtoMember(4)]
            public int Height;
            [ProtoBuf.ProtoMember(5)]
            public bool FullScreen;
            [ProtoBuf.ProtoMember(6)]
            public int Language;
            [ProtoBuf.ProtoMember(7)]
            public int RefreshRate;

            /// <summary>
            /// MemberwiseClone yields an independent copy here because every field is a value type,
            /// so editing the clone leaves the source untouched.
            /// </summary>
            public Data Clone()
            {
                return MemberwiseClone() as Data;
            }

            /// <summary>
            /// Serializes to protobuf bytes and stores them as base64 under the outer class's key
            /// constant. PlayerPrefs is then flushed to disk at once.
            /// </summary>
            public void Save()
            {
                using (var ms = new MemoryStream())
                {
                    Serializer.Serialize(ms, this);
                    string base64Str = System.Convert.ToBase64String(ms.ToArray());
                    PlayerPrefs.SetString(key, base64Str);
                }
                PlayerPrefs.Save();
            }

            /// <summary>
            /// With nothing stored and createIfNotAvailable false, this returns null. Otherwise it
            /// builds defaults: full volumes, the display's current resolution and refresh rate,
            /// the current fullscreen state, and the language from the active suffix. It saves them
            /// before returning.
            /// </summary>
            public static Data LoadFromPrefs(bool createIfNotAvailable = true)
            {
                Data data = null;
                string base64Str = PlayerPrefs.GetString(key, string.Empty);
                if (!string.IsNullOrEmpty(base64Str))
                {
                    using (var ms = new MemoryStream(System.Convert.FromBase64String(base64Str)))
                    {
                        data = Serializer.Deserialize<Data>(ms);
                    }
                }
                else if (createIfNotAvailable)
                {
                    Resolution resolution = Screen.currentResolution;
                    data = new Data
                    {
                        MusicVolume = 1,
                        SoundVolume = 1,
                        Width = resolution.width,
                        Height = resolution.height,
                        RefreshRate = resolution.refreshRate,
                        FullScreen = Screen.fullScreen,
                        Language = GetLanguageIndex(LocalizeUtil.Suffix)
                    };

                    data.Save();
                }

                return data;
            }

            /// <summary>
            /// Maps a suffix to the index used by langStrings and ChangeLanguageTo: "cn" gives 0,
            /// while "en" and any other string give 1.
            /// </summary>
            public static int GetLanguageIndex(string curLangString)
            {
                switch (curLangString)
                {
                    case "en":
                        {
                            return 1;
                        }
                    case "cn":
                        {
                            return 0;
                        }
                    default:
                        {
                            return 1;
                        }
                }
            }

            /// <summary>
            /// Compares every stored field by value, with the volumes compared as exact floats.
            /// HorizontalMove and DoCancel use it to tell whether there are unsaved edits.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is Data)
                {
                    Data data = obj as Data;
                    return MusicVolume.Equals(data.MusicVolume) && SoundVolume.Equals(data.SoundVolume) &&
                    (Width == data.Width) && (Height == data.Height) && (RefreshRate == data.RefreshRate) &&
                    (FullScreen == data.FullScreen) && (Language == data.Language);
                }
                else
                {
                    return false;
                }
            }
        }

        [SerializeField]
        private ToggleGroup group;

        /// <summary>
        /// These are Chinese source keys that MultipleSlotsTextUpdate localizes. fullStrings[0] is
        /// shown in fullscreen, and langStrings.Length bounds the language index to 0..1.
        /// </summary>
        private string[] fullStrings = new string[] { "全屏", "窗口" };
        private string[] langStrings = new string[] { "简体中文", "English" };

        /// <summary>
        /// PlayerPrefs key under which Data.Save and LoadFromPrefs keep the serialized settings.
        /// </summary>
        const string key = "c21d4810-0647-43bf-a33b-bf016b9d4f93";

        /// <summary>
        /// preData is the saved settings object taken in OnEnable, while curData is the working
        /// copy that every handler edits.
        /// </summary>
        private Data preData;
        private Data curData;

        /// <summary>
        /// Index of the current row, set by the toggle listeners from Awake and used to pick from
        /// both handler lists.
        /// </summary>
        private int curHandlerIndex;
        private List<Action> confirmHandlers;
        private List<Action<int>> horizontalHandlers;

        private List<Resolution> resolutionList;

        // Game Volume
        [SerializeField]
        private Slider musicVol;
        [SerializeField]
        private Slider soundVol;
        [SerializeField]
        private AK.Wwise.Event soundFx;

        /// <summary>
        /// Slider change per left/right press: from 0.5, one press right gives 0.53 and one press
        /// left gives 0.47.
        /// </summary>
        const float VolumeStep = 0.03f;

        [SerializeField]
        private Text musicVolume;
        [SerializeField]
        private Text soundVolume;
        [SerializeField]
        private Text resolution;
        [SerializeField]
        private Text fullscreen;
        [SerializeField]
        private Text language;

        [SerializeField]
        private UIDialog dialog;
        [SerializeField]
        private string msgDiscardChanges;

        [SerializeField]
        private Animator saveAnimator;

        private BgmUtil bgmUtil;

        /// <summary>
        /// Uses textCN as the key of the "localization" table, with "cn" as source language, and
        /// shows the text for the active suffix.
        /// </summary>
        private void MultipleSlotsTextUpdate(Text textElement, string textCN)
        {
            textElement.text = LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", textCN);
        }

        private void ChangeMusicVolume(int delta)
        {
            // Setting the slider fires its onValueChanged listener from Awake, which writes
            // curData.MusicVolume, AudioListener.volume and the percentage label.
            musicVol.value += delta * VolumeStep;
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage(UIEvents.changeMusicVolume);
            if (bgmUtil)
                bgmUtil.ToggleVolume(false);
        }

        private void ChangeSoundVolume(int delta)
        {
            soundVol.value += delta * VolumeStep;
            // Plays soundFx at the new level; the slider listener has already updated the SFX
            // RTPC.
            soundFx.Post(gameObject);
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage(UIEvents.changeSfxVolume);
        }

        private void ChangeResolution(int delta)
        {
            // Finds the current resolution by width, height and refresh rate, then steps with
            // wraparound. With three entries and the current at index 2, delta 1 gives 3, which
            // wraps to 0. An unlisted current resolution gives IndexOf -1, so delta 1 lands on 0
            // and delta -1 gives -2, which wraps to the last entry.
            List<Resolution> resList = resolutionList;
            Resolution temp = new Resolution { width = curData.Width, height = curData.Height, refreshRate = curData.RefreshRate };

            int idx = resList.IndexOf(temp);

            idx += delta;
            if (idx >= resList.Count)
            {
                idx = 0;
            }
            else if (idx < 0)
            {
                idx = resList.Count - 1;
            }
            temp = resList[idx];
            curData.Width = temp.width;
            curData.Height = temp.height;
            curData.RefreshRate = temp.refreshRate;
            // The new resolution is applied before Save; DoCancel reapplies the saved one.
            Screen.SetResolution(temp.width, temp.height, curData.FullScreen, temp.refreshRate);
            UpdateResolution(temp);
        }

        private void UpdateResolution(Resolution res)
        {
            resolution.text = string.Format("{0} x {1} @ {2}", res.width, res.height, res.refreshRate);
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage(UIEvents.changeScreenRes);
        }

        private void UpdateFullscreen()
        {
            SetFullscreenUI();
        }

        /// <summary>
        /// delta is ignored, so left and right both flip the fullscreen state.
        /// </summary>
        private void ToggleFullscreen(int delta)
        {
            curData.FullScreen = !curData.FullScreen;
            Screen.fullScreen = curData.FullScreen;
            UpdateFullscreen();
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage(UIEvents.changeFullScreen);
        }

        /// <summary>
        /// Awake also registers this explicitly. The optional parameters let it serve as a message
        /// callback and also be called directly.
        /// </summary>
        [OnMessage(UIEvents.changeLang)]
        private void SetFullscreenUI(object w = null, object l = null)
        {
            MultipleSlotsTextUpdate(fullscreen, fullStrings[curData.FullScreen ? 0 : 1]);
        }

        /// <summary>
        /// Writes a suffix's index straight into the saved settings and persists it, bypassing the
        /// panel's curData.
        /// </summary>
        public static void ChangeLanguage(string lang)
        {
            PrefsUtil.SaveData.Settings.Language = Data.GetLanguageIndex(lang);
            PrefsUtil.Save();
        }

        private void ChangeLanguage(int delta)
        {
            // Wraps within langStrings: index 1 plus 1 gives 2, which wraps to 0, and index 0
            // minus 1 gives -1, which wraps to 1.
            int idx = curData.Language + delta;
            if (idx >= langStrings.Length)
            {
                idx = 0;
            }
            else if (idx < 0)
            {
                idx = langStrings.Length - 1;
            }
            ChangeLanguageTo(idx);
        }

        private void ChangeLanguageTo(int idx)
        {
            // Clamping keeps a stored index inside langStrings, so 5 becomes 1 and -3 becomes 0.
            idx = Mathf.Clamp(idx, 0, langStrings.Length - 1);
            curData.Language = idx;

            switch (idx)
            {
                case 0:
                    LocalizeUtil.ChangeSuffix("cn");
                    break;
                case 1:
                    LocalizeUtil.ChangeSuffix("en");
                    break;
            }

            // Fungus localization objects take the upper-case suffix. mostRecentLanguage is
            // updated only when at least one such object exists in the scene.
            string lang = LocalizeUtil.Suffix.ToUpper();
            var flows = FindObjectsOfType<Fungus.Localization>();
            if (flows.Length > 0)
            {
                SetLanguage.mostRecentLanguage = lang;
                foreach (var flow in flows)
                {
                    flow.SetActiveLanguage(lang, true);
                }
            }
            // Broadcasting changeLang makes SetLanguageUI and SetFullscreenUI localize their
            // labels again.
            Share<MessageCenter>.shared.SendMessage(UIEvents.changeLang);
        }

        [OnMessage(UIEvents.changeLang)]
        private void SetLanguageUI(object w = null, object l = null)
        {
            // The label is always looked up by the Chinese key, so the language name shown follows
            // the active suffix.
            MultipleSlotsTextUpdate(language, "简体中文");
        }

        /// <summary>
        /// Commits curData as the saved settings, then hides the panel, selects the root object and
        /// raises OnClose.
        /// </summary>
        public void Save()
        {
            PrefsUtil.SaveData.Settings = curData;
            PrefsUtil.Save();
            gameObject.SetActive(false);

            EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
            OnClose.Invoke();
        }

        void DoCancel()
        {
            // Takes the saved settings back and pushes them through the sliders, whose listeners
            // restore the audio levels. It then restores the labels, screen mode and language, and
            // closes the way Save does without writing anything.
            Action doCancel = () =>
            {
                curData = PrefsUtil.SaveData.Settings;
                musicVol.value = curData.MusicVolume;
                soundVol.value = curData.SoundVolume;
                Resolution res = new Resolution { width = curData.Width, height = curData.Height, refreshRate = curData.RefreshRate };
                UpdateResolution(res);
                UpdateFullscreen();
                Screen.SetResolution(curData.Width, curData.Height, curData.FullScreen, curData.RefreshRate);
                ChangeLanguageTo(curData.Language);
                gameObject.SetActive(false);
                EventSystem.current.SetSelectedGameObject(transform.root.gameObject);
                OnClose.Invoke();
            };
            // With unsaved edits, the dialog asks first. Declining keeps the panel open and gives
            // selection back to it.
            if (!curData.Equals(preData))
            {
                string msg = LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", msgDiscardChanges);
                dialog.Show(msg, (bool discard) =>
                {
                    if (discard)
                        doCancel();
                    else
                        EventSystem.current.SetSelectedGameObject(this.gameObject);
                }, false);
            }
            else
            {
                doCancel();
            }
        }

        public void ControlMap()
        {
            // Open the Control Mapper
            CtrlMapper.Open();
        }

        /// <summary>
        /// Applies the saved settings without the panel: volumes, screen mode and language. An
        /// unknown language index keeps the current suffix.
        /// </summary>
        public static void Load()
        {
            Data settings = PrefsUtil.SaveData.Settings;
            AudioListener.volume = settings.MusicVolume;
            // SFX volume in 0..1 is sent as an RTPC in 0..100, so 0.47 becomes 47 and anything
            // outside is clamped.
            AkSoundEngine.SetRTPCValue("SFX_Volume", Mathf.Clamp(settings.SoundVolume * 100, 0, 100));
            Screen.SetResolution(settings.Width, settings.Height, settings.FullScreen, settings.RefreshRate);
            switch (settings.Language)
            {
                case 0:
                    LocalizeUtil.ChangeSuffix("cn");
                    break;
                case 1:
                    LocalizeUtil.ChangeSuffix("en");
                    break;
                default:
                    LocalizeUtil.ChangeSuffix(LocalizeUtil.Suffix);
                    break;
            }

            SetLanguage.mostRecentLanguage = LocalizeUtil.Suffix.ToUpper();
            Share<MessageCenter>.shared.SendMessage(UIEvents.changeLang);
        }

        void Awake()
        {
            bgmUtil = GetComponentInParent<BgmUtil>();

            Share<MessageCenter>.shared.Register(UIEvents.changeLang, SetLanguageUI);
            Share<MessageCenter>.shared.Register(UIEvents.changeLang, SetFullscreenUI);

            musicVol.onValueChanged.AddListener((float vol) =>
            {
                curData.MusicVolume = vol;
                AudioListener.volume = vol;
                musicVolume.text = string.Format("{0:P0}", vol);
            });

            // Disable and enable BGM when change music volume
            Toggle musicToggle = musicVol.GetComponentInParent<Toggle>();
            if (musicToggle)
            {
                musicToggle.onValueChanged.AddListener((bool isOn) =>
                {
                    if (bgmUtil && !isOn)
                        bgmUtil.ToggleVolume(true);
                });
            }

            soundVol.onValueChanged.AddListener((float vol) =>
            {
                curData.SoundVolume = vol;
                soundVolume.text = string.Format("{0:P0}", vol);
                AkSoundEngine.SetRTPCValue("SFX_Volume", Mathf.Clamp(vol * 100, 0, 100));
            });

            // Display modes are read once here; ChangeResolution steps through this list.
            resolutionList = Screen.resolutions.ToList();

			foreach (var res in resolutionList)
				UnityEngine.Debug.Log(string.Format("{0} x {1} @ {2}", res.width, res.height, res.refreshRate));

			// Rows are tied to handlers by their position among the group's child toggles. The
			// first five rows are music, sound, resolution, fullscreen and language.
			var settingsToggles = group.GetComponentsInChildren<Toggle>();

			horizontalHandlers = new List<Action<int>>(settingsToggles.Length)
			{
				ChangeMusicVolume,
				ChangeSoundVolume,
				ChangeResolution,
				ToggleFullscreen,
				ChangeLanguage
			};

			// The confirm list holds no-ops for those five rows, then ControlMap, then Save and
			// DoCancel. ControlMap is added only if CtrlMapper is already set when Awake runs, and
			// the remaining toggles must follow this order.
			confirmHandlers = new List<Action>(settingsToggles.Length);

			for (int i=0; i<horizontalHandlers.Count; i++)
			{
				confirmHandlers.Add(() =>{ });
			}

            // If Control Mapper is found, then add to list
            if (CtrlMapper)
            {
                CtrlMapper.ScreenOpenedEvent += OnControlMapperOpen;
                CtrlMapper.ScreenClosedEvent += OnControlMapperClose;
                confirmHandlers.Add(ControlMap);
                canvasGroup = GetComponentInChildren<CanvasGroup>();
            }

			confirmHandlers.Add(Save);
			confirmHandlers.Add(DoCancel);

			// Pads the horizontal list with no-ops so every toggle index has a left/right entry.
			for (int i = settingsToggles.Length - horizontalHandlers.Count; i>0; i--)
			{
				horizontalHandlers.Add(delta => { });
			}

			for (int i = 0; i < settingsToggles.Length; i++)
			{
				var idx = i;
				// Turning a row on makes it current and gives selection back to this object, so
				// Move, Submit and Cancel events keep arriving here.
				settingsToggles[i].onValueChanged.AddListener((bool isOn) =>
				{
					if (isOn)
					{
						curHandlerIndex = idx;
						EventSystem.current.SetSelectedGameObject(this.gameObject);
					}
				});
			}

			// Turning the first row on runs its listener, which sets curHandlerIndex to 0.
			settingsToggles[0].isOn = true;
        }

        void OnEnable()
        {
            // preData refers to the saved object itself, and curData is a copy, so edits stay
            // apart until Save.
            preData = PrefsUtil.SaveData.Settings;
            curData = preData.Clone();

            musicVol.value = preData.MusicVolume;
            soundVol.value = preData.SoundVolume;
            Resolution res = new Resolution { width = preData.Width, height = preData.Height, refreshRate = preData.RefreshRate };
            UpdateResolution(res);
            UpdateFullscreen();
            ChangeLanguageTo(preData.Language);
            SetLanguageUI();
            // Resets the save button's animation because nothing has been edited yet.
            saveAnimator.SetTrigger("Normal");
            AkSoundEngine.PostEvent("Play_UI_Menu", gameObject);
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        void OnDisable()
        {
            AkSoundEngine.PostEvent("Play_UI_ESC", gameObject);
        }

        /// <summary>
        /// Waits one frame, then runs DoCancel.
        /// </summary>
        IEnumerator CoCancel()
        {
            yield return null;

            DoCancel();
        }

        public void HandleMove(MoveDirection dir)
        {
            switch (dir)
            {
                case MoveDirection.None:
                    break;
                case MoveDirection.Up:
                    UIHelper.FocusPrevOrNext(group, -1);
                    break;
                case MoveDirection.Down:
                    UIHelper.FocusPrevOrNext(group, 1);
                    break;
                case MoveDirection.Left:
                    HorizontalMove(-1);
                    break;
                case MoveDirection.Right:
                    HorizontalMove(1);
                    break;
            }
        }

        public void OnCancel(BaseEventData eventData)
        {
            Cancel();
            eventData.Use();
        }

        public void OnMove(AxisEventData eventData)
        {
            HandleMove(eventData.moveDir);
        }

        public void OnSubmit(BaseEventData eventData)
        {
            eventData.Use();
            // The first five rows have no-op confirm handlers, so Submit does nothing visible on
            // them.
            confirmHandlers[curHandlerIndex]();
        }

        public void OnDestroy()
        {
            if (CtrlMapper)
            {
                CtrlMapper.ScreenOpenedEvent -= OnControlMapperOpen;
                CtrlMapper.ScreenClosedEvent -= OnControlMapperClose;
            }
            Share<MessageCenter>.shared.UnRegister(UIEvents.changeLang, SetLanguageUI);
            Share<MessageCenter>.shared.UnRegister(UIEvents.changeLang, SetFullscreenUI);
        }

        public ControlMapper CtrlMapper { get; set; }

        private CanvasGroup canvasGroup = null;
        /// <summary>
        /// Hides the panel through alpha while the Control Mapper is open. The close handler
        /// restores it and selects this object again.
        /// </summary>
        private void OnControlMapperOpen()
        {
            if (canvasGroup)
                canvasGroup.alpha = 0;
            SoundUtil.Play("ui_menu", this.gameObject);
        }

        private void OnControlMapperClose()
        {
            if (canvasGroup)
                canvasGroup.alpha = 1;
            SoundUtil.Play("ui_esc", this.gameObject);
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }

        public void Cancel()
        {
            StartCoroutine(CoCancel());
        }

        public void HorizontalMove(int delta)
        {
            // Turning on the toggle that holds the current selection makes its row current before
            // the handler runs.
            GameObject go = EventSystem.current.currentSelectedGameObject;
            if (go)
            {
                Toggle tog = go.GetComponentInParent<Toggle>();
                if (tog) tog.isOn = true;
            }

            // The save button changes state only when an edit flips whether curData equals
            // preData. The first volume step from saved values sets Highlighted, and stepping back
            // to them sets Normal.
            bool equalPre = curData.Equals(preData);
            horizontalHandlers[curHandlerIndex](delta);
            bool equalCur = curData.Equals(preData);

            if (equalCur != equalPre)
            {
                saveAnimator.SetTrigger(equalCur ? "Normal" : "Highlighted");
            }

            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// Message names sent through MessageCenter when a setting changes.
        /// </summary>
        public class UIEvents : Share<UIEvents>
        {
            public const string changeMusicVolume = "UI_CHANGE_MUSIC_VOLUME";
            public const string changeSfxVolume = "UI_CHANGE_SOUND_EFFECT_VOLUME";
            public const string changeScreenRes = "UI_CHANGE_SCREEN_RESOLUTION";
            public const string changeFullScreen = "UI_CHANGE_FULLSCREEN_SETTINGS";
            public const string changeLang = "UI_CHANGE_LANGUAGE_SETTINGS";
            public const string saveSettings = "UI_SAVE_SETTINGS";
            public const string discardSettings = "UI_DISCARD_SETTINGS";
        }

        /// <summary>
        /// Raised by Save and by the cancel path after the panel is hidden.
        /// </summary>
        [SerializeField]
        private UnityEvent OnClose;
    }
}
