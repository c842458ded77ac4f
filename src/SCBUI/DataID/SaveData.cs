/*
 * Shows the save slots as a scrolling list of toggle rows and sends menu input through a state
 * object chosen by the selected slot. PopulateRecords rebuilds one SaveRecord row per slot from
 * PrefsUtil.SaveData whenever the object is enabled. Selecting a row runs UpdateTips, which calls
 * Switch to pick the Empty, Normal or CopyPaste state and its tip panel. Update forwards input to
 * the current state and keeps this object selected in the EventSystem, so move, submit and cancel
 * events arrive here. Cancel, Submit and Delete are the entry points that buttons and states use
 * to change the screen.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnitSpawn;
using Mivador;
using SCBUtility;

using SeldaVan;
using LordeTo;

namespace SCBUI
{
    public class SaveDataUI : MonoBehaviour, ICancelHandler, ISubmitHandler, IMoveHandler
    {
        [SerializeField]
        SaveRecord prefab;
        [SerializeField]
        UnityEvent onPlay;
        [SerializeField]
        UnityEvent onCancel;
        [SerializeField]
        GameObject emptyTip;
        [SerializeField]
        GameObject normalTip;
        [SerializeField]
        GameObject deleteTip;
        [SerializeField]
        GameObject duplicateTip;

        ToggleGroup group;
        ScrollRect scrollView;
        VerticalLayoutGroup layoutGroup;

        /// <summary>
        /// Target position for the vertical scrollbar, which Update eases toward; 1 is the first
        /// record's position.
        /// </summary>
        float scrollValue = 1f;

        private SaveUiState state;
        public enum State
        {
            Empty, Normal, Delete, CopyPaste
        }

        /// <summary>
        /// Pairs each State with its input handler and the tip object shown while it is current. It
        /// is built in Awake, so Switch cannot run before Awake.
        /// </summary>
        private Dictionary<State, Tuple<SaveUiState, GameObject>> stateMap;

        /// <summary>
        /// Hides every tip, then shows only the chosen state's tip and makes its handler current,
        /// so exactly one tip is visible afterwards.
        /// </summary>
        public void Switch(State state)
        {
            foreach (var i in stateMap.Values)
            {
                i.Item2.SetActive(false);
            }
            var active = stateMap[state];
            this.state = active.Item1;
            active.Item2.SetActive(true);
        }

        /// <summary>
        /// Returns the position of the toggled-on row among the active toggles, or -1 if none is
        /// on. Inactive objects are skipped, so the hidden prefab is not counted and the index
        /// matches the record index.
        /// </summary>
        public int GetCurrentIndex()
        {
            return group.GetComponentsInChildren<Toggle>().ToList().FindIndex(m => { return m.isOn; });
        }

        /// <summary>
        /// Expects a row to be selected. The stored record at that index is cleared and persisted
        /// first, then the row text is reset to the empty label. UpdateTips then re-evaluates the
        /// state for the now-empty slot.
        /// </summary>
        public void DeleteCurrent()
        {
            var toggles = group.GetComponentsInChildren<Toggle>().ToList();
            var current = toggles.FindIndex(m => { return m.isOn; });

            PrefsUtil.SaveData.Records[current].Clear();
            PrefsUtil.Save();

            // Remove item on the list
            var record = toggles[current].GetComponent<SaveRecord>();
            if (record) { record.Clear(); }
            UpdateTips(true);
        }

        public void SetupDeleteDialog()
        {
            var text = deleteTip.GetComponentInChildren<Text>();
            if (text)
            {
                var index = GetCurrentIndex();
                var suffix = LocalizeUtil.Suffix;
                var delete = LocalizeUtil.GetLocalized("localization", suffix, "en", "Delete");
                var file = LocalizeUtil.GetLocalized("localization", suffix, "en", "File");
                // For the third row (index 2) this reads "Delete: File 3 ?" with the localized
                // words.
                text.text = $"{delete}: {file} {index + 1} ?";
            }
        }

        #region MonoBehaviour Functions

        void Awake()
        {
            // Each state object receives this component so it can call back into Switch, Cancel
            // and the other public methods.
            stateMap = new Dictionary<State, Tuple<SaveUiState, GameObject>>() {
                {State.Empty, Tuple.Create<SaveUiState, GameObject>(new EmptySaveState(this), emptyTip) },
                {State.Normal, Tuple.Create<SaveUiState, GameObject>(new NormalSaveState(this), normalTip) },
                {State.Delete, Tuple.Create<SaveUiState, GameObject>(new ConfirmDeleteState(this), deleteTip) },
                {State.CopyPaste, Tuple.Create<SaveUiState, GameObject>(new CopySaveState(this), duplicateTip) },
            };
        }

        void OnEnable()
        {
            // Rebuilding on every enable makes the list reflect saves that changed while the menu
            // was hidden.
            PopulateRecords();
        }

        // Update is called once per frame
        void Update()
        {
            // state is set only once Switch has run, which happens through UpdateTips when a row
            // becomes selected.
            state.HandleInput();

            // ADMIN export
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.S))
            {
                PrefsUtil.Export();
            }

            // scrollview for mouse wheel
            if (scrollView)
            {
                var scroll = scrollView.verticalScrollbar;
                // Moves 10% of the remaining distance each frame, giving an eased scroll; going
                // from 1 toward 0.5 it reads 0.95, then 0.905.
                scroll.value = Mathf.Lerp(scroll.value, scrollValue, 0.1f);
            }

            // Reclaiming selection every frame keeps OnMove, OnSubmit and OnCancel routed to this
            // object even after a click selects something else.
            if(EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        #endregion

        void PopulateRecords()
        {
            // The component references are cached on the first call only, with scrollView serving
            // as the marker.
            if (!scrollView)
            {
                scrollView = GetComponent<ScrollRect>();
                group = GetComponentInChildren<ToggleGroup>();
                layoutGroup = GetComponentInChildren<VerticalLayoutGroup>();
            }

            var save = PrefsUtil.SaveData;
            var records = new SaveRecord[SaveData.RecordCount];
            foreach (var old in scrollView.content.GetComponentsInChildren<SaveRecord>(true))
            {
                if (old == prefab) { continue; }
                // Destroy is deferred to the end of the frame, so detaching first removes the old
                // rows from the content and toggle group at once. Later lookups then see only the
                // new rows.
                old.transform.SetParent(null, false);
                Destroy(old.gameObject);
            }
            for (int i = 0; i < SaveData.RecordCount; i++)
            {
                // Instantiate
                var clone = Instantiate<SaveRecord>(prefab, scrollView.content);
                clone.gameObject.SetActive(true);
                records[i] = clone;
                // Slots beyond the stored record count get null data and display as empty.
                clone.Setup(i + 1, (i < save.Records.Count) ? save.Records[i] : null);
                clone.SetActive(i + 1, i == save.Index);

                // A double-click confirms through the current state and then fires onPlay.
                clone.OnDoubleClicked += delegate ()
                {
                    state.Confirm();
                    onPlay.Invoke();
                };
                clone.OnSelected += UpdateTips;
            }

            // Each row is assumed to be 180 units tall plus spacing; with 5 slots and spacing 20
            // the content becomes 1000 units high.
            var height = (layoutGroup.spacing + 180f) * SaveData.RecordCount;
            var size = scrollView.content.sizeDelta;
            size.y = height;
            scrollView.content.sizeDelta = size;

            // Hide prefab
            prefab.gameObject.SetActive(false);

            // select current active item
            records[save.Index].Select();
        }

        void UpdateTips(bool isOn)
        {
            // The toggle-off half of a selection change is ignored; only the newly selected row
            // drives the state.
            if (!isOn) { return; }
            var index = GetCurrentIndex();
            if (index >= 0)
            {
                var gameStats = PrefsUtil.SaveData.Records[index];
                // Copy mode is kept while moving between rows. Otherwise a missing or empty record
                // gives Empty, and anything else gives Normal.
                Switch(state is CopySaveState ? State.CopyPaste : (gameStats == null || gameStats.Empty) ? State.Empty : State.Normal);
                UpdateScrollArea(index);
            }

        }

        /// <summary>
        /// Marks the row at index as the active save (check mark, green) and every other row as
        /// inactive.
        /// </summary>
        public void UpdateActiveRecords(int index)
        {
            var children = group.GetComponentsInChildren<Toggle>();
            for (int i = 0; i < children.Length; i++)
            {
                var record = children[i].GetComponent<SaveRecord>();
                if (record)
                {
                    record.SetActive(i + 1, i == index);
                }
            }
        }

        // This is for mouse wheel, 
        void UpdateScrollArea(int idx)
        {
            var count = (float)PrefsUtil.SaveData.Records.Count;
            // Maps the first row to 1 and the last to 0; with 5 records, index 2 gives 1 - 2/4 =
            // 0.5.
            var value = 1f - idx / (count - 1f);
            this.scrollValue = value;
        }

        #region Input Event

        public void OnMove(AxisEventData eventData)
        {
            // group may not be cached yet if a move arrives before PopulateRecords has run.
            if (group == null)
            {
                group = GetComponentInChildren<ToggleGroup>();
            }

            switch (eventData.moveDir)
            {
                case MoveDirection.Up:
                    UIHelper.FocusPrevOrNext(group, -1); break;
                case MoveDirection.Down:
                    UIHelper.FocusPrevOrNext(group, 1); break;
            }
        }

        public void OnCancel(BaseEventData eventData)
        {
            Cancel();
            eventData.Use();
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Submit();
            eventData.Use();
        }

        #endregion

        #region API For State transition

        public void Cancel()
        {
            // The current state returns true when it handled the cancel itself. Only otherwise
            // does onCancel fire and the menu hide.
            if (state.Cancel()) { return; }

            onCancel.Invoke();
            gameObject.SetActive(false);
        }

        public void Submit()
        {
            state.Confirm();
        }

        public void Delete()
        {
            // The dialog text is built from the selected index before the Delete state and its tip
            // become visible.
            SetupDeleteDialog();
            Switch(State.Delete);
        }

        #endregion
    }
}
