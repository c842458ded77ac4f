/*
 * Runs the title menu. Awake spawns the persistent AutoLoad prefabs, reads the version line, and
 * collects three button groups (main, play, language) as MenuButton-to-Animator maps. Start then
 * works over several frames: it loads settings, picks demo or boss mode from the version prefix,
 * registers input, shows the buttons and finally turns gameplay input off. The menu itself stays
 * the EventSystem's selected object, so OnMove, OnSubmit and OnCancel drive whichever group
 * `buttons` points at, with buttonIndex as the cursor. PushGroup and PopGroup hide and restore
 * that group. Language changes go out as the "UI_CHANGE_LANGUAGE_SETTINGS" message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AK.Wwise;
using ProceduralDungeon;
using Rewired;
using Rewired.UI.ControlMapper;
using Mivador;
using SCBInput;
using SCBUtility;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace SCBUI
{
    public class Menu : MonoBehaviour, IMoveHandler, ICancelHandler, ISubmitHandler
    {
        #region InspectorVariables

        /// <summary>
        /// Posted from SelectButton on every cursor change; confirmSound is posted after OnSubmit
        /// has invoked a button.
        /// </summary>
        [SerializeField] private AK.Wwise.Event cursorSound = new AK.Wwise.Event();
        [SerializeField] private AK.Wwise.Event confirmSound = new AK.Wwise.Event();
        /// <summary>
        /// While this object is active, Update returns at once. Start hides it.
        /// </summary>
        [SerializeField] private CanvasGroup healthAdvice = null;
        [SerializeField] private GameObject[] healthGamingAdvice = null;
        [SerializeField] private GameObject[] localizedObjects = null;
        [SerializeField] private LocalizedSpine logo = null;

        [SerializeField] private Texture2D mouse = null;

        /// <summary>
        /// Loaded by GoHome, and by ResumeLastGame when a layout fails to load in a build.
        /// TutorialScene is loaded by Play while the tutorial stage is Pending.
        /// </summary>
        [SerializeField] private string GameScene;

        [SerializeField] private string TutorialScene;

        /// <summary>
        /// Shows the version line. Start checks its prefix for demo and boss builds, and EnableHack
        /// appends a marker to it.
        /// </summary>
        [SerializeField] private Text version;

        [SerializeField] private Text playButton = null;

        /// <summary>
        /// Relabelled by RefreshSaveButton with the 1-based save index.
        /// </summary>
        [SerializeField] private Text saveButton = null;

        [SerializeField] private GameObject steamButton = null;

        [SerializeField] private GameObject menuOptions = null;

        [SerializeField] private GameObject playOptions = null;
        [SerializeField] private GameObject langOptions = null;
        [SerializeField] private UISettings settings = null;

        #endregion


        /// <summary>
        /// Reads the version file on first use and caches the result. An empty result is not
        /// treated as cached, so a missing or empty file is read again on each access.
        /// </summary>
        public static string Version
        {
            get
            {
                if (string.IsNullOrEmpty(_version))
                {
                    _version = GetVersion();
                }

                return _version;
            }
        }

        #region EventFunction

        private void Awake()
        {
            AutoLoad();
            AppConfig.ParseCommandLineArgs();

            _version = GetVersion();
            version.text = _version;
            GetSystemInfo();

            // Must run before the play and language groups are hidden below.
            // GetComponentsInChildren without includeInactive skips inactive objects, so a hidden
            // group would yield an empty map.
            playButtons = FindButtons(playOptions);
            langButtons = FindButtons(langOptions);
            menuButtons = FindButtons(menuOptions);
            buttons = menuButtons;

            playOptions.SetActive(false);
            langOptions.SetActive(false);
            // Update, HackPin, OnMove and Highlight all assume pin and requests are non-null.
            pin = new StringBuilder();
            requests = new Queue<int>();
            settings.CtrlMapper = FindObjectOfType<ControlMapper>();
        }

        /// <summary>
        /// Each yield spreads the setup over a new frame: first settings and build mode, then input
        /// registration, then the buttons are shown, and last gameplay input is disabled.
        /// </summary>
        private System.Collections.IEnumerator Start()
        {
            Share<MessageCenter>.shared.Register(this);
            PrefsUtil.Initialize();

            // A failing settings load is only logged, so the rest of Start still runs.
            try
            {
                UISettings.Load();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // The comparison ignores case. For example, "demo_x" enables demo mode and hides the
            // Steam button, while "boss_x" turns on boss mode and sets RollCut on the current
            // save.
            if (version.text.StartsWith("DEMO_", StringComparison.InvariantCultureIgnoreCase))
            {
                AppConfig.IsDemo = true;
                steamButton.SetActive(false);
            }
            else if (version.text.StartsWith("BOSS_", StringComparison.InvariantCultureIgnoreCase))
            {
                AppConfig.SetBossMode(true);
                PrefsUtil.CurSaveData.RollCut = true;
            }

            foreach (var item in this.healthGamingAdvice)
            {
                item.SetActive(false);
            }

            healthAdvice.gameObject.SetActive(false);
            UpdateLocalization();

            yield return null;

            Singleton<InputMgr>.shared.RegisterEvents(mouse);
            yield return null;

            // Only buttons that made it into one of the maps are reactivated. An entry without an
            // Animator, or "Steam" while HideSteamOption is set, stays hidden from FindButtons.
            var activeObjects = new HashSet<MenuButton>(menuButtons.Keys);
            activeObjects.UnionWith(playButtons.Keys);
            activeObjects.UnionWith(langButtons.Keys);

            foreach (var item in activeObjects)
            {
                item.gameObject.SetActive(true);
            }
            
            if (buttons.Count > 0)
            {
                buttons.First().Value.SetTrigger("Highlighted");
            }

            yield return null;
            UnitUtility.EnableInput(false, "Menu");
        }

        /// <summary>
        /// Nothing past the first check runs while the health advice is shown. After that, nothing
        /// runs until Rewired's player 0 has been fetched.
        /// </summary>
        private void Update()
        {
            if (healthAdvice.gameObject.activeSelf)
            {
                return;
            }

            // A request queued by Highlight survives only until this frame's Update. While any
            // request is queued, OnMove ignores input and the player lookup waits a frame.
            if (requests.Count > 0)
            {
                requests.Clear();
            }
            else if (ReInput.isReady && player == null)
            {
                player = ReInput.players.GetPlayer(0);
            }

            if (player == null)
            {
                return;
            }

            if (!PlayerHPTest.IsHackEnabled)
            {
                HackPin();
            }

            // Selection is pulled back to the menu whenever something else takes it; otherwise
            // OnMove, OnSubmit and OnCancel would stop arriving here.
            if (buttonGroup.interactable)
            {
                if (EventSystem.current.currentSelectedGameObject != gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(gameObject);
                }
            }
        }

        private void OnDestroy()
        {
            Share<MessageCenter>.shared.UnRegister(this);
        }

        #endregion


        #region Function

        /// <summary>
        /// Every MenuButton found is deactivated, whether or not it is added. Buttons without an
        /// Animator are left out of the map.
        /// </summary>
        private Dictionary<MenuButton, Animator> FindButtons(GameObject root)
        {
            var dict = new Dictionary<MenuButton, Animator>();
            foreach (var item in root.GetComponentsInChildren<MenuButton>())
            {
                var anim = item.GetComponent<Animator>();
                if (anim)
                {
                    if (!item.name.Equals("Steam") || !AppConfig.HideSteamOption)
                    {
                        dict.Add(item, anim);
                    }
                }

                item.gameObject.SetActive(false);
            }

            return dict;
        }

        /// <summary>
        /// Typed characters accumulate across frames, and whitespace-only input is ignored. Escape
        /// clears the buffer, and only an exact match with the fixed string calls EnableHack, so a
        /// stray character blocks any match until Escape is pressed.
        /// </summary>
        private void HackPin()
        {
            if (!string.IsNullOrWhiteSpace(Input.inputString))
            {
                pin.Append(Input.inputString);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                pin.Clear();
            }

            if (pin.ToString().Equals("sikuruimu"))
            {
                EnableHack();
            }
        }

        /// <summary>
        /// Runs once, because Update stops calling HackPin once the flag is set.
        /// </summary>
        private void EnableHack()
        {
            PlayerHPTest.IsHackEnabled = true;
            version.text = $"{version.text} [hack]";
        }

        // button event
        public void Play()
        {
            // Outside boss mode, a save whose tutorial is still Pending goes to the tutorial
            // scene; any other save goes to the game scene. Disabling the menu stops Update and
            // makes Highlight ignore further requests.
            if (!AppConfig.IsBoss && PrefsUtil.CurSaveData.TutorialStage == LordeTo.Tutorial.Stage.Pending)
            {
                LoadingImageEffect.LoadScene(TutorialScene, true, null);
                enabled = false;
                return;
            }

            GoHome();
        }
        /// <summary>
        /// In the editor this only disables the menu. A built player mutes all audio before
        /// quitting.
        /// </summary>
        public void Quit()
        {
            if (!Application.isEditor)
            {
                AudioListener.volume = 0.0f;
                Application.Quit();
            }

            enabled = false;
        }


        public void ShowSettings()
        {
            this.menuOptions.SetActive(false);
            this.settings.gameObject.SetActive(true);
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        private void ShowPlayOptions()
        {
            playOptions.SetActive(true);
            menuOptions.SetActive(false);
            buttons = playButtons;
            SelectButton(0);
        }
        
        /// <summary>
        /// Switching `buttons` redirects OnMove and OnSubmit to the language entries, and
        /// SelectButton(0) keeps buttonIndex within that group.
        /// </summary>
        public void ShowLanguageOptions()
        {
            langOptions.SetActive(true);
            menuOptions.SetActive(false);
            buttons = langButtons;
            SelectButton(0);
        }
        
        public void SetLanguage(string lang)
        {
            // The suffix is changed first because UpdateLocalization and the message handlers read
            // LocalizeUtil.Suffix.
            LocalizeUtil.ChangeSuffix(lang);
            UISettings.ChangeLanguage(lang);

            // Fungus receives the code upper-cased, for example "en" becomes "EN".
            Fungus.SetLanguage.mostRecentLanguage = lang.ToUpper();

            UpdateLocalization();
            // Closes the language list and returns to the main group before listeners are
            // notified.
            OnCancel(new BaseEventData(EventSystem.current));
            Share<MessageCenter>.shared.SendMessage("UI_CHANGE_LANGUAGE_SETTINGS");
        }

        private void UpdateLocalization()
        {
            foreach (var item in localizedObjects)
            {
                item.LocalizeText();
            }

            logo.Refresh();
            RefreshSaveButton();
        }

        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        private void OnLanguageChanged(object w, object l)
        {
            UpdateLocalization();
        }

        /// <summary>
        /// Player data is assigned before the layout loads. If either step throws, a build falls
        /// back to the game scene, while the editor just disables the menu.
        /// </summary>
        public void ResumeLastGame()
        {
            var layout = PrefsUtil.CurSaveData.Layout;
            try
            {
                InitTest.PlayerData = PrefsUtil.CurSaveData.PlayerData;
                LayoutMgr.Load(layout);
            }
            catch (Exception)
            {
                if (!Application.isEditor)
                {
                    GoHome();
                }
            }

            enabled = false;
        }

        public void GoHome()
        {
            LoadingImageEffect.LoadScene(GameScene, false, null);
            enabled = false;
        }

        private void RefreshSaveButton()
        {
            var suffix = LocalizeUtil.Suffix;
            var save = LocalizeUtil.GetLocalized("localization", suffix, "en", "Save");
            var file = LocalizeUtil.GetLocalized("localization", suffix, "en", "File");
            // With save index 0 and English text this reads "Save: File 1".
            saveButton.text = $"{save}: {file} {PrefsUtil.SaveData.Index + 1}";
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (scene.name.Equals(GameScene))
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                SceneManager.UnloadSceneAsync(currentScene);
            }
        }

        /// <summary>
        /// Receives a MenuButton's sibling index. Requests are queued only while the menu is
        /// enabled.
        /// </summary>
        public void Highlight(int buttonIndex)
        {
            if (enabled)
            {
                requests.Enqueue(buttonIndex);
            }
        }

        /// <summary>
        /// Reads the first line of a file named "version" in the working directory. Any exception
        /// leaves the string empty and is logged only outside the editor.
        /// </summary>
        private static string GetVersion()
        {
            var version = string.Empty;
            try
            {
                version = File.OpenText("version").ReadLine();
                if (!string.IsNullOrEmpty(version))
                {
                    Debug.Log($"--- Version: {version} ---");
                }
            }
            catch (Exception e)
            {
                if (!Application.isEditor)
                {
                    Debug.LogError($"failed to get version!\n{e.Message}");
                }
            }

            return version;
        }

        private void GetSystemInfo()
        {
            var sb = new StringBuilder();
            sb.AppendLine("System Information");
            sb.AppendLine(
                $"DEV: {SystemInfo.deviceName} | {SystemInfo.deviceType} | {SystemInfo.deviceModel}");
            sb.AppendLine($"OS: {SystemInfo.operatingSystem} | {SystemInfo.operatingSystemFamily}");
            sb.AppendLine(
                $"CPU: {SystemInfo.processorType} | {SystemInfo.processorCount} | {SystemInfo.processorFrequency}");
            sb.AppendLine($"MEM: {SystemInfo.systemMemorySize}");
            Debug.Log(sb.ToString());
        }

        /// <summary>
        /// Each prefab under Resources/AutoLoad is instantiated and kept alive across scene loads.
        /// </summary>
        private void AutoLoad()
        {
            var objs = Resources.LoadAll<GameObject>("AutoLoad");
            foreach (var item in objs)
            {
                DontDestroyOnLoad(Instantiate(item));
            }
        }

        /// <summary>
        /// Walks the current group in enumeration order. The chosen entry gets HighlightLoop with
        /// Normal reset, and every other entry gets the reverse, so no stale trigger fires later.
        /// For example, btnIdx 1 in a group of three sets Normal on entries 0 and 2.
        /// </summary>
        private void SelectButton(int btnIdx)
        {
            for (var idx = 0; idx < buttons.Count; idx++)
            {
                var kv = buttons.ElementAt(idx);
                if (idx == btnIdx)
                {
                    kv.Value.ResetTrigger("Normal");
                    kv.Value.SetTrigger("HighlightLoop");
                }
                else
                {
                    kv.Value.SetTrigger("Normal");
                    kv.Value.ResetTrigger("HighlightLoop");
                }
            }

            buttonIndex = btnIdx;
            cursorSound.Post(gameObject);
        }

        #endregion


        #region UIEvent

        public void OnMove(AxisEventData eventData)
        {
            // Input is ignored while highlight requests are queued.
            if (requests.Count > 0)
            {
                return;
            }

            int increment = 0;
            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    increment = -1;
                    break;
                case MoveDirection.Down:
                    increment = 1;
                    break;
            }

            // fixed scroll only by y axis
            int index = Mathf.Clamp(buttonIndex + increment, 0, buttons.Count - 1);
            // With buttonIndex 0 and three buttons, Down gives 1, and Up clamps to 0 and changes
            // nothing. In an empty group the clamp range is 0 to -1, so Down yields -1, which this
            // check rejects.
            if (index >= 0 && index != buttonIndex)
            {
                SelectButton(index);
            }

            eventData.Use();
        }


        /// <summary>
        /// An open play or language list returns to the main group with its first entry selected.
        /// Otherwise PopGroup restores a group hidden by PushGroup. The event is consumed in every
        /// case.
        /// </summary>
        public void OnCancel(BaseEventData eventData)
        {
            if (playOptions.activeSelf)
            {
                playOptions.SetActive(false);
                menuOptions.SetActive(true);
                buttons = menuButtons;
                SelectButton(0);
            }
            else if (langOptions.activeSelf)
            {
                langOptions.SetActive(false);
                menuOptions.SetActive(true);
                buttons = menuButtons;
                SelectButton(0);
            }
            else
            {
                PopGroup();
            }

            eventData.Use();
        }


        /// <summary>
        /// Does nothing while the group is hidden. buttonIndex stays valid because every group
        /// switch resets it with SelectButton(0).
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (!buttonGroup.interactable)
            {
                return;
            }

            buttons.ElementAt(buttonIndex).Key.Button.onClick.Invoke();
            confirmSound.Post(gameObject);
            eventData.Use();
        }

        /// <summary>
        /// Hides the buttons and blocks OnSubmit. Update also stops reclaiming the selection.
        /// </summary>
        public void PushGroup()
        {
            buttonGroup.alpha = 0.0f;
            buttonGroup.interactable = false;
        }

        /// <summary>
        /// Restores visibility and input, retakes the selection and relabels the save button.
        /// </summary>
        public void PopGroup()
        {
            buttonGroup.alpha = 1.0f;
            buttonGroup.interactable = true;
            EventSystem.current.SetSelectedGameObject(gameObject);
            RefreshSaveButton();
        }

        #endregion


        [SerializeField] private CanvasGroup buttonGroup;

        private int currentScene;
        /// <summary>
        /// Position in the current group's enumeration order.
        /// </summary>
        private int buttonIndex;

        private Player player;

        private Queue<int> requests;

        /// <summary>
        /// Aliases one of the three group maps below; it is never a copy of one.
        /// </summary>
        private Dictionary<MenuButton, Animator> buttons;
        private Dictionary<MenuButton, Animator> menuButtons;
        private Dictionary<MenuButton, Animator> playButtons;
        private Dictionary<MenuButton, Animator> langButtons;

        private StringBuilder pin;
        private static string _version;
    }
}
