/*
 * Runs the camp stop of a dungeon run: Fungus flowchart commands call its public methods to record
 * the chosen route and bonus, open shop panels and complete purchases. The route choice, bonus,
 * initial-gift flag, price multiplier and last selected option index are static, so they outlast
 * any one Route and persist until Reset. Start loads every passive-skill pickup, then rolls three
 * supply offers and three weapon or item offers. A purchase usually takes two steps: a Show method
 * opens a panel whose pick stores lastSelectedIndex and runs a flowchart block, and that block
 * calls the matching Buy method. The Buy method checks the index against its list, charges coins
 * where it does, spawns the item at a pivot and clears the index.
 */
using Fungus;
using MoonSharp.Interpreter;
using LordeTo;
using NorviLor;
using SeldaVan;
using SCBUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivador;
using UnitSpawn;
using System.Data;

namespace ProceduralDungeon
{
    /// <summary>
    /// Derives from InGameEvents, which supplies the GetPlayer, ShowFx and PrayBeforeSacredStatue
    /// calls used below.
    /// </summary>
    public class Route : InGameEvents
    {
        /// <summary>
        /// Inspector-set pairing of a supply prefab with its base price; Start scales Price by
        /// PriceMultiplier when it rolls offers.
        /// </summary>
        [Serializable]
        private class SupplyItem
        {
            public GameObject Prefab;
            public int Price;
        }

        /// <summary>
        /// Camp bonus set through SetBonus; being static, it carries across Route instances until
        /// Reset returns it to Chat.
        /// </summary>
        static CampBonus state;
        /// <summary>
        /// Every route passed to SetRoute since the last Reset, in order; repeated choices of one
        /// route are all kept, which GetRouteCount relies on.
        /// </summary>
        static Queue<CampRoute> choiceQueue;
        static float priceMultiplier = 1;
        /// <summary>
        /// The setter only ever raises the multiplier: setting 1.5 and then 1.2 leaves 1.5. Only
        /// Reset lowers it, by writing the field directly back to 1.
        /// </summary>
        static public float PriceMultiplier
        {
            get { return priceMultiplier; }
            set
            {
                if (priceMultiplier < value) priceMultiplier = value;
            }
        }

        public static bool InitialGift { get; set; }
        public static CampRoute PlayerChoice { get; set; }

        /// <summary>
        /// Filled in Start with every pickup under Resources/PassiveSkill that has a skill prefab,
        /// mapped to that prefab's PassiveSkillBase; AddRelicOption and GetAvailableAbilities read
        /// it, so they need Start to have run.
        /// </summary>
        private Dictionary<PassiveSkill_ItemPickUp, PassiveSkillBase> allRelics;
        /// <summary>
        /// BuySelectedRelics picks from this by enumeration position and removes the bought key.
        /// </summary>
        private Dictionary<PassiveSkill_ItemPickUp, PassiveSkillBase> relicsForSale;
        private List<AquirableOption> aquirableOptionsForSale;

        /// <summary>
        /// Kept parallel to the toggles built in ShowAbilityOptions, so a selected toggle index is
        /// also an index into this list.
        /// </summary>
        private List<PassiveSkill_ItemPickUp> abilityForSale;

        private UIWeaponEnhance weaponEnhancePanel;
        [SerializeField]
        ItemBase[] predefinedItems;
        [SerializeField]
        Transform[] weaponSpawnPositions;
        /// <summary>
        /// Last used slot in weaponSpawnPositions; the weapon shop advances it before each spawn.
        /// </summary>
        int weaponSpawnIndex = 0;
        List<GameObject> weaponItemsToBuy;
        GameObject itemShop;
        GameObject weaponShop;

        public GameObject[] SupplyItems;
        [SerializeField]
        SupplyItem[] SupplyOptions;
        /// <summary>
        /// Three supply offers rolled in Start, keyed by the SupplyPickUp inside each prefab and
        /// holding the scaled price; positional indexes follow the dictionary's enumeration order.
        /// </summary>
        Dictionary<SupplyPickUp, int> supplyItemsToBuy;
        /// <summary>
        /// Coin cost of a non-weapon item in BuySelecetedWeaponOrItem and of PayToRecoverHp.
        /// </summary>
        const int defaultPrice = 50;

        /// <summary>
        /// Option last picked in any panel, shared by all Buy methods. Null means nothing is
        /// pending; int.MaxValue, set when ShowOptions opens a panel, fails every bounds check, so
        /// a Buy called before a pick does nothing.
        /// </summary>
        static int? lastSelectedIndex;

        /// <summary>
        /// The queue must exist before Reset runs, because Reset clears it.
        /// </summary>
        static Route()
        {
            choiceQueue = new Queue<CampRoute>();
            Reset();
        }

        /// <summary>
        /// Runs as a coroutine, and the one-frame yield separates loading relics from rolling
        /// offers. Supply prices are rounded after scaling: a price of 40 with multiplier 1.25
        /// becomes 50. If two picked options resolved to the same SupplyPickUp, ToDictionary would
        /// throw. Methods that read these collections before Start gets this far find them still
        /// null.
        /// </summary>
        IEnumerator Start()
        {
            allRelics = Resources.LoadAll<PassiveSkill_ItemPickUp>("PassiveSkill")
                .Where(m => m.PassiveSkillPrefab)
                .ToDictionary(m => m, m => m.PassiveSkillPrefab.GetComponent<PassiveSkillBase>());

            yield return null;

            // supply items
            supplyItemsToBuy = SupplyOptions.TakeRandom(3)
                .ToDictionary(m => m.Prefab.GetComponentInChildren<SupplyPickUp>(), m => Mathf.RoundToInt(m.Price * PriceMultiplier));

            // prepare weapon and items for sale
            var key = "IH_sc01";
            // Draws three prefabs at random from the weapon and item group with this fixed key.
            weaponItemsToBuy = GetAvailableWeaponAndItems(key)
                .TakeRandom(3)
                .ToList();
        }

        /// <summary>
        /// Restores all static camp state; static fields otherwise keep their values across scenes
        /// and Route instances.
        /// </summary>
        public static void Reset()
        {
            InitialGift = true;
            priceMultiplier = 1;
            state = CampBonus.Chat;
            PlayerChoice = CampRoute.None;
            choiceQueue.Clear();
        }

        /// <summary>
        /// The parse ignores case, so "shop" and "Shop" both match; an unknown name is logged and
        /// leaves the route unchanged.
        /// </summary>
        public void SetRoute(string route)
        {
            CampRoute r;
            if (Enum.TryParse(route, true, out r))
                SetRoute(r);
            else
                Debug.LogErrorFormat("failed to parse CampRoute from string: {0}", route);
        }

        /// <summary>
        /// Records the latest choice and also appends it to the history that GetRouteCount reads.
        /// </summary>
        public void SetRoute(CampRoute route)
        {
            PlayerChoice = route;
            choiceQueue.Enqueue(route);
        }

        public string GetRoute()
        {
            return PlayerChoice.ToString();
        }

        /// <summary>
        /// Unlike SetRoute, this parse is case-sensitive, so the name must match a CampBonus member
        /// exactly; on failure the current bonus is kept.
        /// </summary>
        public void SetBonus(string bonus)
        {
            CampBonus b;
            if (Enum.TryParse(bonus, out b))
                state = b;
            else
                Debug.LogErrorFormat("failed to parse CampBonus from string: {0}", bonus);
        }

        public string GetBonus()
        {
            return state.ToString();
        }

        public bool GetInitialGift()
        {
            return InitialGift;
        }

        public void SetInitialGift(bool gift)
        {
            InitialGift = gift;
        }

        /// <summary>
        /// Gives how many times the route was chosen since Reset; an unparsable name yields 0
        /// rather than an error.
        /// </summary>
        public int GetRouteCount(string route)
        {
            CampRoute choice;
            return Enum.TryParse(route, true, out choice) ?
                choiceQueue.Count(m => m == choice) : 0;
        }

        /// <summary>
        /// Lists ability pickups the player can still gain: flagged PlayerAbility, not already held
        /// by skill ID, and passing PassiveSkillShop's prerequisite check against the held IDs.
        /// Held IDs go through int.Parse, so they must be numeric strings. The result is a lazy
        /// query that is evaluated again on each enumeration.
        /// </summary>
        IEnumerable<PassiveSkill_ItemPickUp> GetAvailableAbilities()
        {
            var player = GetPlayer<UnitController>();
            var possessed = player.ThePassiveSkillMgr.AllSkills();
            var possessedIds = possessed.Select(m => int.Parse(m.ID));

            return allRelics
                .Where(m => m.Key.PlayerAbility)
                .Where(m => !possessed.Any(n => n.ID.Equals(m.Value.ID)))
                .Where(m => PassiveSkillShop.FilterPrerequisite(m.Value, possessedIds))
                .Select(m => m.Key);
        }

        /// <summary>
        /// Counts the query, then enumerates it again to reach a random index in [0, count); with 4
        /// candidates idx is 0 to 3. Returns null when nothing is available.
        /// </summary>
        GameObject GrantRandomAbility()
        {
            var available = GetAvailableAbilities();
            var count = available.Count();

            GameObject result = null;

            if (count > 0)
            {
                var idx = UnityEngine.Random.Range(0, count);
                result = available.ElementAt(idx).gameObject;
            }

            return result;
        }

        /// <summary>
        /// Spawns nothing when no ability is available, because GrantRandomAbility then returns
        /// null.
        /// </summary>
        public void SpawnRandomAbility(Transform pivot)
        {
            var ability = GrantRandomAbility();
            if (ability)
            {
                CreateItem(ability, pivot);
            }
        }

        /// <summary>
        /// The fill callback rebuilds abilityForSale alongside the toggles and adds a pickup only
        /// when its toggle was created, so the indexes stay aligned. If the local client has no
        /// unit, the panel opens empty. A pick returns control to the player before the flowchart
        /// block runs.
        /// </summary>
        public void ShowAbilityOptions(Flowchart flowchart, string block)
        {
            Action<IList<Toggle>> action = toggles =>
            {
                abilityForSale = new List<PassiveSkill_ItemPickUp>();

                var player = Mivador.Singleton<UnitMgr>.shared.GetUnit(Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex);
                if (player)
                {
                    var ability = player.GetComponent<PlayerAbility>();
                    foreach (var o in ability.GetVolatileSkillOptions())
                    {
                        PassiveSkill_ItemPickUp pickup;
                        var toggle = o.Create(out pickup);

                        if (toggle)
                        {
                            toggles.Add(toggle);
                            abilityForSale.Add(pickup);
                        }
                    }
                }
            };

            ShowOptions(flowchart, block, action,
                sel => { UnitUtility.EnableInput(true, "Dialog"); UnitUtility.EnablePlayer(true); }, null);
        }

        /// <summary>
        /// Pickups not found in allRelics are skipped without any log.
        /// </summary>
        public void AddRelicOption(IList<Toggle> list, PassiveSkill_ItemPickUp p)
        {
            PassiveSkillBase relic;
            if (allRelics.TryGetValue(p, out relic))
            {
                var toggle = CreateRelicOption(p, relic);
                list.Add(toggle);
            }
        }

        /// <summary>
        /// Builds a priced info toggle that is green and interactable when the wallet can afford
        /// PassiveSkillShop.RelicPrice, and red and disabled otherwise. When the pickup has a
        /// sprite, that sprite first becomes the relic's icon.
        /// </summary>
        Toggle CreateRelicOption(PassiveSkill_ItemPickUp pickup, PassiveSkillBase relic)
        {
            var player = GetPlayer<PlayerWallet>();
            var affordable = player.Afford(PassiveSkillShop.RelicPrice, PlayerWallet.Currency.Coin);
            var color = affordable ? Color.green : Color.red;

            var sprite = pickup.GetComponentInChildren<SpriteRenderer>();
            if (sprite)
            {
                relic.Icon = sprite.sprite;
            }

            var panel = relic.CreateInfoPanel("UI/PassiveSkillPriceToggle");

            var detailPanel = panel.GetComponent<UIPanelItemTooltips>();
            // Discount is a fraction: with Discount 0.25 and a relic price of 100, the discount
            // panel shows 75 and "- 25%". Zero or less shows the plain price. Affordability is
            // judged against the full price in both branches.
            if (player.Discount <= 0)
            {
                if (detailPanel && detailPanel.Price)
                    detailPanel.Price.text = string.Format("<color=#{1}>{0}</color>", PassiveSkillShop.RelicPrice, ColorUtility.ToHtmlStringRGB(color));
            }
            else
            {
                if (detailPanel && detailPanel.DiscountPanel)
                {
                    detailPanel.PricePanel.SetActive(false);
                    detailPanel.DiscountPanel.SetActive(true);
                    var discountPrice = (1 - player.Discount) * PassiveSkillShop.RelicPrice;
                    detailPanel.discountPrice.text = string.Format("<color=#{1}>{0}</color>", discountPrice,
                        ColorUtility.ToHtmlStringRGB(color));

                    var extraPercentage = player.Discount * 100;
                    detailPanel.discount.text = string.Format("- {0}%", extraPercentage);
                }
            }

            var toggle = panel.GetComponent<Toggle>();
            toggle.interactable = affordable;

            return toggle;
        }

        /// <summary>
        /// Only opens the panel; the flowchart block runs when the panel closes, whatever happened
        /// inside it.
        /// </summary>
        public void ShowRelicsOptions(Flowchart flowchart, string block)
        {
            var prefabPath = "UI/DrugDealerCanvas";

            var obj = Resources.Load<UIDrugDealerPanel>(prefabPath);
            var panel = UnityEngine.Object.Instantiate(obj);
            panel.OnPanelClosed += () => { flowchart.ExecuteBlock(block); };
        }

        /// <summary>
        /// Consumes the index set by a ShowOptions pick. A failed payment leaves the ability listed
        /// but still clears the selection, so a retry needs a new pick.
        /// </summary>
        public void BuySelectedAbility(Transform pivot)
        {
            if (!lastSelectedIndex.HasValue) return;

            var idx = lastSelectedIndex.Value;
            if (idx >= abilityForSale.Count) return;

            var ability = abilityForSale[idx].GetComponent<PassiveSkill_ItemPickUp>();

            var player = GetPlayer<PlayerWallet>();
            if (player.Pay(PassiveSkillShop.RelicPrice, PlayerWallet.Currency.Coin))
            {
                abilityForSale.RemoveAt(idx);
                CreateItem(ability.gameObject, pivot);
            }

            lastSelectedIndex = null;
        }

        /// <summary>
        /// Returns the stock left after the attempt, so the flowchart can tell when it is gone; it
        /// also returns 0 when no valid selection is pending.
        /// </summary>
        public int BuySelectedRelics(Transform pivot)
        {
            if (!lastSelectedIndex.HasValue) return 0;

            var idx = lastSelectedIndex.Value;
            if (idx >= relicsForSale.Count) return 0;

            var relic = relicsForSale
                .ElementAt(idx)
                .Key;

            var player = GetPlayer<PlayerWallet>();
            if (player.Pay(PassiveSkillShop.RelicPrice, PlayerWallet.Currency.Coin))
            {
                relicsForSale.Remove(relic);
                CreateItem(relic.gameObject, pivot);
            }

            lastSelectedIndex = null;

            return relicsForSale.Count;
        }

        /// <summary>
        /// Charges no coins here. The option is removed first and then learned by the first
        /// PlayerAbility found in the scene, with an effect at its position; if no PlayerAbility
        /// exists, the option is still removed.
        /// </summary>
        public int BuySelectedAquirableOption(Transform pivot)
        {
            if (!lastSelectedIndex.HasValue) return 0;

            var idx = lastSelectedIndex.Value;
            if (idx >= aquirableOptionsForSale.Count) return 0;

            var option = aquirableOptionsForSale[idx];
            aquirableOptionsForSale.RemoveAt(idx);

            var ability = FindObjectOfType<PlayerAbility>();
            if (ability)
            {
                ability.Learn(option);
                ShowFx(ability.transform.position);
            }

            lastSelectedIndex = null;

            return aquirableOptionsForSale.Count;
        }

        /// <summary>
        /// A null dictionary counts as having stock, so this reports true before the relic list is
        /// ever built.
        /// </summary>
        public bool HasRelicsForSale()
        {
            return relicsForSale == null || relicsForSale.Count > 0;
        }

        /// <summary>
        /// Generates from the chest group that Chest.FormatKey(true) names, keeping only weapons or
        /// items. The object is placed at the pivot's position but, unlike CreateItem, is not
        /// parented to it.
        /// </summary>
        public void SpawnRandomWeaponOrItem(Transform pivot)
        {
            var key = Chest.FormatKey(true);
            var obj = Singleton<WeaponDataProviderMgr>.shared.GenerateGameObject(key, m =>
                m.GetComponent<WeaponBase>() || m.GetComponent<ItemBase>());
            if (obj)
            {
                obj.transform.position = pivot.position;
            }
        }

        /// <summary>
        /// Collects every prefab in groups whose key matches exactly, across all their items, drops
        /// duplicate prefabs, and keeps those with WeaponBase or ItemBase.
        /// </summary>
        public static IEnumerable<GameObject> GetAvailableWeaponAndItems(string key)
        {
            return Singleton<WeaponDataProviderMgr>.shared.ListGroup
                .Where(m => m.key.Equals(key))
                .SelectMany(m => m.Items)
                .SelectMany(m => m.ListPrefabs)
                .Distinct()
                .Where(m => m.GetComponent<WeaponBase>() || m.GetComponent<ItemBase>());
        }

        /// <summary>
        /// The canvas is created once and kept in itemShop; later calls reactivate it, lock player
        /// input and give it UI focus. Cancelling runs the "End" block.
        /// </summary>
        public void ShowItemShopOptions(Flowchart flowchart, string block)
        {
            if (itemShop)
            {
                itemShop.SetActive(true);
                UnitUtility.EnableInput(false, "Dialog");
                UnitUtility.EnablePlayer(false);
                EventSystem.current.SetSelectedGameObject(itemShop);
            }
            else
            {
                var prefab = Resources.Load("UI/ItemShopCanvas") as GameObject;
                itemShop = UnityEngine.Object.Instantiate(prefab);

                var panel = itemShop.GetComponent<UIItemShopSelector>();
                panel.AddPredefinedItems(predefinedItems);
                panel.OnCancel.AddListener(delegate ()
                {
                    flowchart.ExecuteBlock("End");
                });
            }
        }

        /// <summary>
        /// Each submitted weapon is thrown from this object to the next slot in rotation. With
        /// three slots and the index starting at 0, successive purchases land at slots 1, 2, 0 and
        /// 1.
        /// </summary>
        public void ShowWeaponShop(Flowchart flowchart, string endBlock)
        {
            if (weaponShop)
            {
                weaponShop.SetActive(true);
                UnitUtility.EnableInput(false, "Dialog");
                UnitUtility.EnablePlayer(false);
                EventSystem.current.SetSelectedGameObject(weaponShop);
            }
            else
            {
                var resourceName = "UI/WeaponShopCanvas";
                var prefab = Resources.Load<GameObject>(resourceName);
                weaponShop = UnityEngine.Object.Instantiate(prefab);

                var panel = weaponShop.GetComponent<UIWeaponShopSelector>();
                panel.OnSubmit += delegate (WeaponBase wp)
                {
                    var index = (weaponSpawnIndex + 1) % weaponSpawnPositions.Length;
                    var pivot = weaponSpawnPositions[index];
                    weaponSpawnIndex = index;

                    SpawnItem.ThrowOut(wp.gameObject, transform, pivot, false);
                };

                panel.OnCancel += delegate ()
                {
                    flowchart.ExecuteBlock(endBlock);
                };
            }
        }

        public void EnablePlayerInput(bool enable)
        {
            UnitUtility.EnableInput(enable, "Dialog");
            UnitUtility.EnablePlayer(enable);
        }

        /// <summary>
        /// The enhance canvas is created on first use and then reused. When it finishes, block runs
        /// if at least one weapon was enhanced, otherwise "End" runs. If the prefab fails to load,
        /// nothing opens and input stays enabled.
        /// </summary>
        public void ShowEquippedWeapons(Flowchart flowchart, string block)
        {
            if (!weaponEnhancePanel)
            {
                var prefabPath = "UI/WeaponEnhanceCanvas";
                var prefab = Resources.Load<UIWeaponEnhance>(prefabPath);

                if (prefab)
                {
                    var panel = Instantiate(prefab);
                    panel.OnFinished += enhanceCount =>
                    {
                        flowchart.ExecuteBlock(enhanceCount > 0 ? block : "End");
                    };

                    weaponEnhancePanel = panel;
                }
            }

            if (weaponEnhancePanel)
            {
                weaponEnhancePanel.gameObject.SetActive(true);

                UnitUtility.EnableInput(false, "Dialog");
                UnitUtility.EnablePlayer(false);
            }
        }

        /// <summary>
        /// Weapons cost the grade price from WeaponDataProviderMgr, and anything without WeaponBase
        /// costs defaultPrice. The item is spawned before RemoveAt, which would otherwise shift it
        /// out of idx.
        /// </summary>
        public void BuySelecetedWeaponOrItem(Transform pivot)
        {
            if (!lastSelectedIndex.HasValue) return;

            var idx = lastSelectedIndex.Value;
            if (idx >= weaponItemsToBuy.Count) return;

            var player = GetPlayer<PlayerWallet>();
            var price = defaultPrice;

            var target = weaponItemsToBuy[idx].GetComponent<WeaponBase>();
            if (target)
            {
                price = Singleton<WeaponDataProviderMgr>.shared.GetPrice(target.Grade);
            }

            if (player.Pay(price, PlayerWallet.Currency.Coin))
            {
                CreateItem(weaponItemsToBuy[idx], pivot);
                weaponItemsToBuy.RemoveAt(idx);
            }

            lastSelectedIndex = null;
        }

        [Obsolete("Weapon Enhance is handled in UIWeaponEnhance")]
        public void EnhanceSelectedWeapon()
        {

        }

        /// <summary>
        /// Returns the number of offers shown; with none, it jumps straight to "End" and opens
        /// nothing. A pick restores input, stores the index for BuySelectedResource and runs block.
        /// </summary>
        public int ShowResourceOptions(Flowchart flowchart, string block)
        {
            if (supplyItemsToBuy.Count == 0)
            {
                flowchart.ExecuteBlock("End");
                return 0;
            }

            var prefabPath = "UI/FoodShopCanvas";
            var prefab = Resources.Load<UIFoodShopSelector>(prefabPath);
            var panel = UnityEngine.Object.Instantiate(prefab);

            panel.AddPredefinedItems(supplyItemsToBuy);
            panel.OnItemSelected += index =>
            {
                UnitUtility.EnableInput(true, "Dialog");
                UnitUtility.EnablePlayer(true);

                lastSelectedIndex = index;
                flowchart.ExecuteBlock(block);
            };

            panel.OnCancel.AddListener(delegate ()
            {
                flowchart.ExecuteBlock("End");
            });

            return supplyItemsToBuy.Count;
        }

        /// <summary>
        /// Charges no coins itself. The key is a SupplyPickUp inside the prefab, so its root object
        /// is instantiated to spawn the whole prefab.
        /// </summary>
        public int BuySelectedResource(Transform pivot)
        {
            if (!lastSelectedIndex.HasValue) return 0;

            var idx = lastSelectedIndex.Value;
            if (idx >= supplyItemsToBuy.Count) return 0;

            var target = supplyItemsToBuy.ElementAt(idx);
            supplyItemsToBuy.Remove(target.Key);

            var obj = target.Key.transform.root.gameObject;
            CreateItem(obj, pivot);

            lastSelectedIndex = null;

            return supplyItemsToBuy.Count;
        }

        /// <summary>
        /// Calls PrayBeforeSacredStatue only when defaultPrice coins are paid; with no wallet,
        /// nothing happens.
        /// </summary>
        public void PayToRecoverHp()
        {
            var player = GetPlayer<PlayerWallet>();
            if (player)
            {
                if (player.Pay(defaultPrice, PlayerWallet.Currency.Coin))
                {
                    PrayBeforeSacredStatue();
                }
            }
        }

        /// <summary>
        /// Returns true only when a wallet exists and the payment goes through, and only then
        /// spawns the prefab at the pivot.
        /// </summary>
        public bool BuyItem(GameObject prefab, int price, Transform pivot)
        {
            PlayerWallet player = GetPlayer<PlayerWallet>();
            if (player)
            {
                if (player.Pay(price, PlayerWallet.Currency.Coin))
                {
                    CreateItem(prefab, pivot);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Presetting int.MaxValue makes every Buy method's bounds check fail until the player
        /// actually picks, so an index left from an earlier panel cannot be spent. A throwing
        /// fillOptions is logged, and the panel still opens with the toggles added so far. A pick
        /// runs onSelect and then block; cancel runs onCancel and then "End".
        /// </summary>
        public static UIPanelItemSelector ShowOptions(Flowchart flowchart, string block, Action<IList<Toggle>> fillOptions,
            Action<int> onSelect = null, Action onCancel = null)
        {
            lastSelectedIndex = int.MaxValue;

            var groupOptions = new List<Toggle>();
            try
            {
                fillOptions(groupOptions);
            }
            catch (Exception x)
            {
                Debug.LogException(x);
            }

            var prefabPath = "UI/ItemSelector";
            var prefab = Resources.Load<UIPanelItemSelector>(prefabPath);
            var panel = UnityEngine.Object.Instantiate(prefab);

            panel.OnItemSelected.AddListener(idx =>
            {
                lastSelectedIndex = idx;
                if (onSelect != null) onSelect(idx);
                flowchart.ExecuteBlock(block);
            });

            panel.OnCancel.AddListener(() =>
            {
                if (onCancel != null) onCancel();
                flowchart.ExecuteBlock("End");
            });

            panel.EnableCancel();
            panel.Initialize(groupOptions, false);

            return panel;
        }

        /// <summary>
        /// Variant without a flowchart: it leaves lastSelectedIndex untouched, wires only the
        /// callbacks supplied and returns the panel's GameObject.
        /// </summary>
        public static GameObject ShowOptions(Action<IList<Toggle>> fillOptions, Action<int> onSelect = null, Action onCancel = null)
        {
            var groupOptions = new List<Toggle>();
            try
            {
                fillOptions(groupOptions);
            }
            catch (Exception x)
            {
                Debug.LogException(x);
            }

            var prefabPath = "UI/ItemSelector";
            var prefab = Resources.Load<UIPanelItemSelector>(prefabPath);
            var panel = UnityEngine.Object.Instantiate(prefab);

            if (onSelect != null) panel.OnItemSelected.AddListener(new UnityAction<int>(onSelect));
            if (onCancel != null) panel.OnCancel.AddListener(onCancel.Invoke);

            panel.EnableCancel();
            panel.Initialize(groupOptions, false);

            return panel.gameObject;
        }

        /// <summary>
        /// Adds a cancel entry that leads to the named block; no entry is added if the flowchart
        /// lacks that block.
        /// </summary>
        void AddCancelOption(Flowchart flowchart, MenuDialog dialog, string block)
        {
            var doneBlock = flowchart.FindBlock(block);

            if (doneBlock)
            {
                dialog.AddOption("取消", true,
                    false, doneBlock);
            }
        }

        /// <summary>
        /// The copy is parented to pivot with zero local position, so it sits on the pivot and
        /// moves with it.
        /// </summary>
        public void CreateItem(GameObject prefab, Transform pivot)
        {
            var obj = UnityEngine.Object.Instantiate(prefab, pivot);
            obj.transform.localPosition = Vector3.zero;
        }
    }
}
