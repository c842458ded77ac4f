/*
 * Runs a small weapon shop. Once the local player's unit exists, it builds three to five offers,
 * hides them and prices each one. It then spawns one toggle per offer in a scroll list, disables
 * player input and movement, and turns the first toggle on. Up and down step through the toggle
 * group under a short repeat lock. Submit buys the selected weapon if the coins cover it and marks
 * it sold out. Cancel gives control back and hides the shop. Predefined weapons count only if they
 * are added before Start finds the player.
 */
using DorlavanL;
using LordeTo;
using SeldaVan;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SCBUI;
using SCBUtility;
using NorviLor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MoonSharp.Interpreter;
using UnitSpawn;

public class UIWeaponShopSelector : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
{
    #region Inspector
    public GameObject ItemIconPrefab;

    [SerializeField]
    private AK.Wwise.Event naviSound = new AK.Wwise.Event();

    [SerializeField]
    private AK.Wwise.Event confirmSound = new AK.Wwise.Event();

    [SerializeField]
    private AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    public RectTransform itemListRect;

    /// <summary>
    /// Called during CoCancel, before input is given back to the player.
    /// </summary>
    public Action OnCancel;
    /// <summary>
    /// Receives the bought weapon before the payment is taken.
    /// </summary>
    public Action<WeaponBase> OnSubmit;
    #endregion

    /// <summary>
    /// Prefabs from AddPredefinedItems; only copies of them become offers.
    /// </summary>
    private List<WeaponBase> preItems = new List<WeaponBase> ();
    /// <summary>
    /// Offers in display order, matching ItemPanels by index; a sold offer becomes null.
    /// </summary>
    private List<WeaponBase> BaseItems = new List<WeaponBase> ();
    public List<Toggle> ItemPanels = new List<Toggle> ();

    /// <summary>
    /// Stays -1 until the first toggle is turned on.
    /// </summary>
    private int selectedIndex = -1;
    /// <summary>
    /// Set when cancel begins and reset on enable; blocks move, submit and cancel.
    /// </summary>
    private bool finished;

    private UnityEngine.UI.ScrollRect scrollRect;
    private ToggleGroup toggleGroup;

    private Vector3 moveTarget;
    private Vector3 startPosition;
    private bool moveList;
    private float moveDuration = 0.2f;
    private float moveElapsedTime;

    /// <summary>
    /// After each move, further moves are ignored until LateUpdate has counted more than lockTime
    /// (0.2 s).
    /// </summary>
    private bool lockMove;
    private float lockTime = 0.2f;
    private float lockElapsedTime;

    private UnitController playerUC;
    private ItemSwitchAndConsume itemSwitch;

    /// <summary>
    /// Runs as a coroutine, polling each frame until the local player's unit has a UnitController.
    /// </summary>
    private IEnumerator Start ()
    {
        GameObject player;
        do
        {
            player = Mivador.Singleton<UnitMgr>.shared.GetUnit (Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex);
            playerUC = player ? player.GetComponent<UnitController> () : null;
            yield return null;
        } while (!playerUC);

        var allPreWeapons = preItems.ToList ();

        // The integer Range excludes its upper bound, so the shop offers 3, 4 or 5 weapons.
        int random = UnityEngine.Random.Range (3, 6);

        // Generated weapons fill only the shortfall left by the predefined ones, and TakeRandom
        // fills the remaining slots from them. E.g. 2 predefined and random 4: generate 2, take
        // both; 6 predefined: generate none, take 4.
        GenerateFromKey (BaseItems, random - allPreWeapons.Count);
        foreach (var weapon in allPreWeapons.TakeRandom (random - BaseItems.Count))
        {
            var w = Instantiate (weapon);
            yield return new WaitForEndOfFrame ();
            BaseItems.Add (w);
        }

        yield return null;

        foreach (var item in BaseItems)
        {
            // Each offer is hidden and given a price from CalculatePrice.
            item.gameObject.SetActive (false);
            item.Price = CalculatePrice (item.Grade);
        }

        Initialize (player);
    }

    /// <summary>
    /// Scales the grade price by a random factor in [0.8, 1], so 200 gives 160 to 200.
    /// </summary>
    private int CalculatePrice (WeaponGradeEnum grade)
    {
        var price = Mivador.Singleton<WeaponDataProviderMgr>.shared.GetPrice (grade);
        return Mathf.RoundToInt (UnityEngine.Random.Range (0.8f, 1f) * price);
    }

    /// <summary>
    /// Makes at most 100 attempts to produce count weapons from a chest key. Failed spawns are
    /// retried, an object already in the list is destroyed instead of added, and any shortfall is
    /// logged as an error.
    /// </summary>
    private void GenerateFromKey (List<WeaponBase> list, int count)
    {
        if (count <= 0)
        {
            return;
        }

        string key = Chest.FormatKey (true);
        int i = 0;
        // The i++ in the condition also counts attempts that end in continue.
        while (i++ < 100 && count > 0)
        {
            var wpn = Mivador.Singleton<WeaponDataProviderMgr>.shared.GenerateGameObject (key, m => m.GetComponent<WeaponBase> ());
            if (!wpn)
            {
                continue;
            }

            var weapon = wpn.GetComponent<WeaponBase> ();
            if (list.Contains (weapon))
            {
                Destroy (wpn);
            }
            else
            {
                list.Add (weapon);
                count--;
            }
        }
        if (count > 0)
        {
            Debug.LogError (string.Format ("failed to generate {0} weapons with key: {1}", count, key));
        }
    }

    private void PopulateFromDB (List<WeaponBase> prefabs)
    {
        List<string> prefabStrs = new List<string> ();
        var curWeapons = playerUC.Weapons.AllWeapons ().Cast<WeaponBase> ().Select (m => m.WeaponDisplayNameID);
        string query = "select name, prefab from weapon where sale > 0";
        DbUtil.active?.Read (query, (reader) =>
        {
            var nvln = reader.GetString (0);
            if (curWeapons.Contains (nvln))
            {
                return;
            }

            var pfb = reader.GetString (1);
            prefabStrs.Add (pfb);
        });

        foreach (var str in prefabStrs)
        {
            var prefab = Resources.Load<WeaponBase> ("Weapon/" + str);
            if (prefab && prefab.Grade >= WeaponGradeEnum.D)
            {
                prefabs.Add (prefab);
            }
        }
    }

    private void OnEnable ()
    {
        finished = false;
    }

    private void LateUpdate ()
    {
        // Lock move key
        if (lockElapsedTime > lockTime)
        {
            lockElapsedTime = 0;
            lockMove = false;
        }
        else if (lockMove)
        {
            lockElapsedTime += Time.deltaTime;
        }

        // Move item list
        if (moveList)
        {
            if (!itemListRect.localPosition.Equals (moveTarget))
            {
                var end = itemListRect.localPosition;

                moveElapsedTime += Time.deltaTime;
                // Lerp clamps its factor, so once elapsed time passes moveDuration the position
                // stops changing and the equality check ends the slide.
                itemListRect.localPosition = Vector3.Lerp (startPosition, moveTarget, moveElapsedTime / moveDuration);

                if (end.Equals (itemListRect.localPosition))
                {
                    moveElapsedTime = 0;
                    moveList = false;
                    moveTarget = itemListRect.localPosition;
                }
            }
            else
            {
                moveElapsedTime = 0;
                moveList = false;
            }
        }

        // check switch
        if (itemSwitch)
        {
            itemSwitch.Switch ();
        }
    }

    /// <summary>
    /// Builds one toggle per offer under the scroll content. Each toggle's listener selects its
    /// captured index and refocuses this object. Input and the player are then disabled, and
    /// turning on the first toggle selects index 0 through that listener.
    /// </summary>
    private void Initialize (GameObject player)
    {
        itemSwitch = player.GetComponent<ItemSwitchAndConsume> ();
        var pw = player.GetComponent<PlayerWallet> ();

        ItemPanels.Clear ();

        scrollRect = GetComponentInChildren<ScrollRect> ();
        toggleGroup = scrollRect.content.GetComponent<ToggleGroup> ();

        // instantiate toggles
        int counter = 0;
        foreach (var item in BaseItems)
        {
            var go = Instantiate (ItemIconPrefab);
            go.transform.SetParent (scrollRect.content);
            go.transform.localScale = Vector3.one;
            go.GetComponent<MiniShopWeapon> ().Setup (item, pw);

            // Copied per iteration so each listener keeps its own index.
            var index = counter++;
            var toggle = go.GetComponent<Toggle> ();
            toggle.onValueChanged.AddListener (isOn =>
            {
                if (isOn)
                {
                    SelectIndex (index);
                    EventSystem.current.SetSelectedGameObject (gameObject);
                }
            });
            go.SetActive (true);
            ItemPanels.Add (toggle);
        }

        UnitUtility.EnableInput (false, "ItemShop");
        UnitUtility.EnablePlayer (false);

        if (ItemPanels.Count > 0)
        {
            ItemPanels[0].isOn = true;
        }

        EventSystem.current.SetSelectedGameObject (gameObject);
    }

    public void AddPredefinedItems (IEnumerable<WeaponBase> list)
    {
        preItems.AddRange (list);
    }

    /// <summary>
    /// Scrolls the chosen toggle into view, unless it is already selected.
    /// </summary>
    private void SelectIndex (int index)
    {
        if (selectedIndex == index)
        {
            return;
        }
        selectedIndex = index;
        SCBUI.UIHelper.FocusContent (scrollRect, index);
    }

    /// <summary>
    /// Sets finished at once so no other input is handled, waits a frame, then plays the sound,
    /// calls OnCancel, re-enables input and the player, hides the shop and clears UI focus.
    /// </summary>
    private IEnumerator CoCancel ()
    {
        finished = true;
        yield return null;

        cancelSound.Post (playerUC.gameObject);

        OnCancel?.Invoke ();

        UnitUtility.EnableInput (true, "Dialog");
        UnitUtility.EnablePlayer (true);

        gameObject.SetActive (false);
        EventSystem.current.SetSelectedGameObject (null);
    }

    /// <summary>
    /// Stops silently if the slot is sold (null) or the coins fall short. Otherwise it calls
    /// OnSubmit, pays and marks the panel sold out; a frame later it nulls the slot, so later
    /// submits stop at the null check.
    /// </summary>
    private IEnumerator CoGrantItem ()
    {
        var item = BaseItems[selectedIndex];
        if (!item)
        {
            yield break;
        }

        var wallet = playerUC.gameObject.GetComponent<PlayerWallet> ();

        if (!wallet.Afford (item.Price, PlayerWallet.Currency.Coin))
        {
            yield break;
        }

        OnSubmit?.Invoke (item);

        wallet.Pay (item.Price, PlayerWallet.Currency.Coin);

        confirmSound.Post (playerUC.gameObject);

        var ms = ItemPanels[selectedIndex].GetComponent<MiniShopWeapon> ();
        if (ms)
        {
            ms.Soldout ();
        }

        yield return null;
        BaseItems[selectedIndex] = null;
    }

    #region Implements for IMoveHandler
    /// <summary>
    /// Up and down step the toggle group by one; any move, left or right included, is consumed,
    /// starts the lock and plays the navigation sound.
    /// </summary>
    public void OnMove (AxisEventData eventData)
    {
        if (finished || lockMove)
        {
            return;
        }

        switch (eventData.moveDir)
        {
            case MoveDirection.Up:
                SCBUI.UIHelper.FocusPrevOrNext (toggleGroup, -1);
                break;
            case MoveDirection.Down:
                SCBUI.UIHelper.FocusPrevOrNext (toggleGroup, 1);
                break;
        }
        eventData.Use ();
        lockMove = true;
        naviSound.Post (playerUC.gameObject);
    }
    #endregion

    #region Implements for ISubmitHandler, ICancelHandler
    /// <summary>
    /// Implemented explicitly because the public fields OnSubmit and OnCancel already use those
    /// names.
    /// </summary>
    void ISubmitHandler.OnSubmit (BaseEventData eventData)
    {
        Submit ();
        eventData.Use ();
    }

    void ICancelHandler.OnCancel (BaseEventData eventData)
    {
        Cancel ();
        eventData.Use ();
    }

    /// <summary>
    /// Ignored once cancel has begun; otherwise buying runs as a coroutine.
    /// </summary>
    public void Submit ()
    {
        if (finished)
        {
            return;
        }

        StartCoroutine (CoGrantItem ());
    }

    public void Cancel ()
    {
        if (finished)
        {
            return;
        }

        StartCoroutine (CoCancel ());
    }
    #endregion
}
