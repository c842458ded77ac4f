/*
 * A modal list of toggles that the player steps through with navigation input and then confirms or
 * cancels. Initialize takes the toggles and disables player input. It then starts a coroutine that
 * reparents the toggles under the child ToggleGroup, adds a horizontal or vertical layout a frame
 * later, and selects the first toggle. While open, the panel keeps itself as the EventSystem's
 * selected object so it receives move, submit and cancel events. Confirming or cancelling sets
 * finished, waits half a real-time second, fires OnItemSelected or OnCancel, re-enables input and
 * destroys the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using System.Linq;
public class UIPanelItemSelector : MonoBehaviour, IMoveHandler, IEventSystemHandler, ISubmitHandler, ICancelHandler
{
    [SerializeField]
    private Text rupeeLabel;

    [SerializeField]
    private GameObject cancelTip;

    /// <summary>
    /// Replaced by Initialize; SelectItem and CoGrantItem read the toggles from the group's
    /// children instead.
    /// </summary>
    public Toggle[] toggles;

    /// <summary>
    /// Receives the index of the chosen toggle within the group.
    /// </summary>
    public UIPanelItemSelector.SelectEvent OnItemSelected;

    public UnityEvent OnCancel;

    /// <summary>
    /// Position among the group's children, clamped on every move.
    /// </summary>
    private int selectedIndex;

    private float nextSelectionTime;

    /// <summary>
    /// Once a result coroutine has started, this blocks further move, submit and cancel; OnEnable
    /// clears it.
    /// </summary>
    private bool finished;

    private bool enableRupee;

    private bool enableCancel;

    private string axis;

    /// <summary>
    /// When false, only up and down navigate.
    /// </summary>
    private bool horizontal;

    private ToggleGroup toggleGroup;

    /// <summary>
    /// Found by type in Initialize; RefreshRupee does nothing without it.
    /// </summary>
    private PlayerWallet wallet;

    [SerializeField]
    private AK.Wwise.Event confirmSound = new AK.Wwise.Event();

    [SerializeField]
    private AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    public void Initialize(IEnumerable<Toggle> items, bool horizontal)
    {
        this.wallet = UnityEngine.Object.FindObjectOfType<PlayerWallet>();
        this.toggles = items.ToArray<Toggle>();
        Toggle[] array = this.toggles;
        for (int i = 0; i < array.Length; i++)
        {
            // A toggle switched on, for example by pointer, hands selection back to the panel so
            // navigation events keep arriving here.
            array[i].onValueChanged.AddListener(delegate(bool isOn)
            {
                if (isOn)
                {
                    EventSystem.current.SetSelectedGameObject(base.gameObject);
                }
            });
        }
        this.horizontal = horizontal;
        // Input stays disabled until CoGrantItem or CoCancel turns it back on.
        global::SCBUtility.UnitUtility.EnableInput(false, "Dialog");
        global::SCBUtility.UnitUtility.EnablePlayer(false);
        base.StartCoroutine(this.AddLayout(horizontal));
    }

    public void EnableRupee()
    {
        this.enableRupee = true;
        this.RefreshRupee();
    }

    public void EnableCancel()
    {
        this.enableCancel = true;
        this.cancelTip.SetActive(true);
    }

    /// <summary>
    /// The two end-of-frame waits let the reparented toggles settle before the layout group is
    /// added, and let that layout apply before the first selection.
    /// </summary>
    private IEnumerator AddLayout(bool horizontalLayout)
    {
        Toggle[] array = this.toggles;
        foreach (Toggle toggle in array)
        {
            toggle.transform.SetParent(this.toggleGroup.transform);
            toggle.transform.localScale = Vector3.one;
            toggle.group = this.toggleGroup;
        }
        yield return new WaitForEndOfFrame();
        HorizontalOrVerticalLayoutGroup layoutGroup;
        if (horizontalLayout)
        {
            layoutGroup = this.toggleGroup.gameObject.AddComponent<HorizontalLayoutGroup>();
        }
        else
        {
            layoutGroup = this.toggleGroup.gameObject.AddComponent<VerticalLayoutGroup>();
        }
        layoutGroup.spacing = 20f;
        layoutGroup.childControlWidth = false;
        layoutGroup.childControlHeight = false;
        layoutGroup.childForceExpandWidth = false;
        layoutGroup.childForceExpandHeight = false;
        layoutGroup.childAlignment = TextAnchor.MiddleCenter;
        if (horizontalLayout)
        {
            this.UpdateHorizontalSize(layoutGroup);
        }
        yield return new WaitForEndOfFrame();
        // SelectItem(0) selects the current selectedIndex after clamping, which is 0 on a fresh
        // panel.
        this.SelectItem(0);
        EventSystem.current.SetSelectedGameObject(base.gameObject);
    }

    /// <summary>
    /// Sets the group's height to the tallest toggle and removes each toggle's ContentSizeFitter so
    /// the layout group can size it. The group then controls child width and height and fits its
    /// own height to its preferred size.
    /// </summary>
    private void UpdateHorizontalSize(HorizontalOrVerticalLayoutGroup layoutGroup)
    {
        float maxHeight = 0f;
        Toggle[] array = this.toggles;
        foreach (Toggle toggle in array)
        {
            RectTransform rt = toggle.GetComponent<RectTransform>();
            if (maxHeight < rt.sizeDelta.y)
            {
                maxHeight = rt.sizeDelta.y;
            }
            ContentSizeFitter sizeFitter = toggle.GetComponent<ContentSizeFitter>();
            if ((bool)sizeFitter)
            {
                UnityEngine.Object.Destroy(sizeFitter);
            }
        }
        RectTransform groupTransform = this.toggleGroup.GetComponent<RectTransform>();
        Vector2 size = groupTransform.sizeDelta;
        size.y = maxHeight;
        groupTransform.sizeDelta = size;
        layoutGroup.childControlWidth = true;
        layoutGroup.childControlHeight = true;
        ContentSizeFitter groupFitter = this.toggleGroup.gameObject.AddComponent<ContentSizeFitter>();
        groupFitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        groupFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
    }

    private void Awake()
    {
        this.rupeeLabel.gameObject.SetActive(false);
        this.toggleGroup = base.GetComponentInChildren<ToggleGroup>();
        EventSystem.current.SetSelectedGameObject(base.gameObject);
    }

    /// <summary>
    /// Battle time is paused 0.5 s of scaled time after the panel starts.
    /// </summary>
    private IEnumerator Start()
    {
        yield return new WaitForSeconds(0.5f);
        TimeUtil.Pause(PauseLevel.Battle);
    }

    private void OnEnable()
    {
        this.finished = false;
    }

    /// <summary>
    /// Disabling also happens when the panel is destroyed, so the pause is always released then.
    /// </summary>
    private void OnDisable()
    {
        TimeUtil.Unpause(PauseLevel.Battle, false, false);
    }

    /// <summary>
    /// Moves the selection by delta, clamped to the group's children (index 0 with -1 stays 0),
    /// then switches on exactly the toggle at that position.
    /// </summary>
    private void SelectItem(int delta)
    {
        this.selectedIndex = Mathf.Clamp(this.selectedIndex + delta, 0, this.toggleGroup.transform.childCount - 1);
        int index = 0;
        Toggle[] componentsInChildren = this.toggleGroup.GetComponentsInChildren<Toggle>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].isOn = (index++ == this.selectedIndex);
        }
        this.nextSelectionTime = Time.time + 0.5f;
    }

    private void RefreshRupee()
    {
        if ((bool)this.wallet)
        {
            this.rupeeLabel.gameObject.SetActive(this.enableRupee);
            this.rupeeLabel.text = this.wallet.Relics.ToString();
        }
    }

    private IEnumerator CoGrantItem()
    {
        // Nothing happens when there are no toggles or the toggle that is on is not interactable;
        // the panel stays open. If no toggle is on, the panel still closes without firing
        // OnItemSelected.
        List<Toggle> toggles = this.toggleGroup.GetComponentsInChildren<Toggle>().ToList<Toggle>();
        if (toggles.Count == 0)
        {
            yield break;
        }
        int idx = toggles.FindIndex((Toggle m) => m.isOn);
        if (idx >= 0 && !toggles.ElementAt(idx).interactable)
        {
            yield break;
        }
        this.finished = true;
        yield return new WaitForSecondsRealtime(0.5f);
        if (idx >= 0)
        {
            this.OnItemSelected.Invoke(idx);
        }
        this.RefreshRupee();
        global::SCBUtility.UnitUtility.EnableInput(true, "Dialog");
        global::SCBUtility.UnitUtility.EnablePlayer(true);
        UnityEngine.Object.Destroy(base.gameObject);
    }

    private IEnumerator CoCancel()
    {
        this.finished = true;
        yield return new WaitForSecondsRealtime(0.5f);
        this.OnCancel.Invoke();
        global::SCBUtility.UnitUtility.EnableInput(true, "Dialog");
        global::SCBUtility.UnitUtility.EnablePlayer(true);
        UnityEngine.Object.Destroy(base.gameObject);
    }

    public void OnMove(AxisEventData eventData)
    {
        if (this.finished)
        {
            return;
        }
        // Up and down always step; left and right step only in a horizontal layout. The event is
        // consumed in every case.
        switch (eventData.moveDir)
        {
        case MoveDirection.Up:
            this.SelectItem(-1);
            break;
        case MoveDirection.Down:
            this.SelectItem(1);
            break;
        case MoveDirection.Left:
            if (this.horizontal)
            {
                this.SelectItem(-1);
            }
            break;
        case MoveDirection.Right:
            if (this.horizontal)
            {
                this.SelectItem(1);
            }
            break;
        }
        eventData.Use();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        if (this.finished)
        {
            return;
        }
        // The confirm sound is skipped while the rupee display is on.
        if (!this.enableRupee)
        {
            this.confirmSound.Post(CameraFollower.active.gameObject);
        }
        eventData.Use();
        base.StartCoroutine(this.CoGrantItem());
    }

    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        // Cancel is ignored unless EnableCancel was called.
        if (this.finished || !this.enableCancel)
        {
            return;
        }
        this.cancelSound.Post(CameraFollower.active.gameObject);
        eventData.Use();
        base.StartCoroutine(this.CoCancel());
    }

    /// <summary>
    /// Serializable so the int event can be wired in the inspector.
    /// </summary>
    [Serializable]
    public class SelectEvent : UnityEvent<int>
    {
    }
}
