/*
 * Tracks one game unit's hit points, movement, numeric properties and death, and drops loot when
 * it dies. Awake finds or adds the buff, passive-skill and shield managers, wires the weapon, item
 * and gear helpers, equips any default weapon and registers the unit with the unit manager;
 * OnDestroy unregisters it. Damage goes from UnderAttack through the shield's Block into the
 * CurrentHP setter. That setter drains the current HP segment, fires phase events, lets OnCalcHp
 * override the result and calls NotifyDeath on reaching zero. NotifyDeath raises the static
 * OnUnitDead, and every instance's handler on that event runs its own DropThings. Max-HP values
 * and movement read the "HpMaxLock" property and other property keys, so they depend on both
 * property dictionaries.
 */
using Mivador;
using Pathfinding.RVO;
using LordeTo;
using SeldaVan;
using LORVIRAUtility;
using NorviLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnitSpawn;
using UnityEngine;
using SCBUtility;

namespace SeldaVan
{
    using UnityEngine.Events;
    using UnitSpawn;

    public class UnitController : MonoBehaviour, IMapMark
    {
        /// <summary>
        /// Layer indices are cached statically; they stay -1 until the first Awake resolves them by
        /// name, and later instances reuse the values.
        /// </summary>
        public static int PlayerUnitLayer { get; private set; } = -1;
        public static int ProgrammableObstacleLayer { get; private set; } = -1;

        public bool SimpleMode = false;
        public int MaxWeaponCount = 2;
        [Header("最大力比多数量")]
        public int MaxEnergyCount = 60;
        [Header("初始力比多数量")]
        public int CurEnergyCount = 20;
        public bool ShowHPLoss = true;
        public UnitCategory EnemyType = UnitCategory.None;
        /// <summary>
        /// Multiplies every delta passed to UnitMove and UnitMoveForKnockBack, together with the
        /// transform's x scale.
        /// </summary>
        [HideInInspector] public float UnitMoveSpeedScale = 1;
        [HideInInspector] public string SustainedActionName;
        [HideInInspector] public bool SustainedActionLoop;
        public UnitController ReferenceUnitController;

        /// <summary>
        /// Becomes false only in NotifyDeath; DropThings and CoNotifyDeath read it to tell dead
        /// units from living ones.
        /// </summary>
        public bool Alive { get; private set; } = true;
        public int UnitInstanceID = -1;

        /// <summary>
        /// The helper managers get their owner reference in Awake, before the default weapon is
        /// added through Weapons.
        /// </summary>
        public UnitWeaponMgr Weapons = new UnitWeaponMgr();

        public UnitItemMgr Items = new UnitItemMgr();

        public UnitGearMgr Gear = new UnitGearMgr();

        [TextArea]
        public string comments = "endure 霸体无法击退\\nneutral 中立单位，不影响开门";
        public List<string> SpecialProperties = new List<string>();
        public GameObject DefaultWeapon;
        public MeshRenderer UnitMeshRenderer;
        /// <summary>
        /// Holds the last positive _MinBrightness seen by WalkInShadow so that WalkOutShadow can
        /// restore it.
        /// </summary>
        private float DefaultBrightness;
        [HideInInspector] public float UnitMoveSpeed;
        [HideInInspector] public Vector3 UnitMovementDirection;
        public float damageDecreaseFactor = 1;
        private UnityEngine.Vector3 _MoveFixedDelta = Vector3.zero;
        private UnitOrientation _Orientation;

        /// <summary>
        /// orientation
        /// </summary>
        public UnitOrientation Orientation
        {
            get => _Orientation;

            // The active action category is told about a change only when the value really differs
            // and an action manager exists; otherwise the value is just stored.
            set
            {
                if(_Orientation != value && ActionMgr != null)
                {
                    _Orientation = value;
                    ActionMgr.ActiveActionCategory?.ChangeOrientation(value);
                }
                else
                {
                    _Orientation = value;
                }
            }
        }

        [HideInInspector] public UnitActionMgr ActionMgr;

        public Texture Avatar;
        [SerializeField] private Sprite avatarIcon;
        public int HP;
        [Header("如果设置了多段血条，则忽略HP里的值")]
        [SerializeField] private int[] MultiHp;
        /// <summary>
        /// Index of the segment currently taking damage; it equals hpList.Count once every segment
        /// is drained.
        /// </summary>
        private int hpIndex;
        private List<int> hpList;
        /// <summary>
        /// Max HP is the sum of a base (HP captured in Awake), an enhanced part written by the
        /// HPMAX setter and an unrecoverable part that damage wears down.
        /// </summary>
        private int _hpMaxOrg;
        private int _hpMaxEnhanced;
        /// <summary>
        /// Equipment max HP is stored here but reaches HPMAX only through the HPMAX setter, which
        /// folds it into _hpMaxEnhanced.
        /// </summary>
        private int _hpMaxEquipment;
        /// <summary>
        /// Missing HP remembered when all equipment max HP is removed, so that re-equipping can
        /// subtract it again.
        /// </summary>
        private int _hpLostRecord;
        private int _hpMaxUnrecoverable;

        private Rigidbody2D body;
        private Collider2D _collider2D;
        /// <summary>
        /// One static buffer of 32 hits is shared by all units' move casts; hits beyond 32 are not
        /// reported.
        /// </summary>
        private static RaycastHit2D[] _rayh2d = new RaycastHit2D[32];
        int _moveMask;

        public event Action<int> OnHpPhaseChanged;

        public Sprite Icon
        {
            get { return avatarIcon; }
        }

        public bool Available
        {
            get { return true; }
        }

        public bool ShowAlways
        {
            get { return false; }
        }

        public int MultiHpCount
        {
            get { return MultiHp.Length; }
        }

        public int HPMAXOrg
        {
            get => _hpMaxOrg;
            set => _hpMaxOrg = value;
        }

        public int HPMAX
        {
            // A positive HpMaxLock property replaces the computed maximum and also clamps HP down
            // to it as a side effect, e.g. lock 100 with HP 150 leaves HP at 100.
            get
            {
                float hpMaxLock = GetUnitProperty("HpMaxLock", 0);
                if(hpMaxLock > 0)
                {
                    HP = Mathf.Min(HP, (int)hpMaxLock);
                    return (int)hpMaxLock;
                }
                return _hpMaxOrg + _hpMaxEnhanced + _hpMaxUnrecoverable;
            }
            // Stores the request as the enhanced part and heals by any increase. Example: base
            // 100, enhanced 20 (max 120); setting 150 gives curdiff 50 and diff 30, so enhanced
            // becomes 50 and CurrentHP rises by 30. Setting 110 instead gives enhanced 10 with no
            // heal, and HP is then clamped to 110.
            set
            {
                //允许血条上限保持不变
                if(GetUnitProperty("HpMaxLock", 0) > 0) return;
                int curdiff = value - _hpMaxOrg - _hpMaxUnrecoverable;
                int diff = curdiff - _hpMaxEnhanced;
                _hpMaxEnhanced = curdiff;
                if(diff > 0) CurrentHP += diff;
                if(CurrentHP > HPMAX) CurrentHP = HPMAX;
            }
        }

        public int HpMaxEnhanced
        {
            get => _hpMaxEnhanced;
            set => _hpMaxEnhanced = value;
        }

        /// <summary>
        /// 装备增加生命上限
        /// </summary>
        public int HpMaxEquipment
        {
            get
            {
                //允许血条上限保持不变
                if(GetUnitProperty("HpMaxLock", 0) > 0) return 0;

                return _hpMaxEquipment;
            }
            // Example: equipment 50, max 150, HP 120. Setting 0 records lost 30 because all
            // equipment is removed. lost is then capped to the new equipment value 0, and the max
            // drops to 100, which clamps HP to 100. Setting 50 again raises the max to 150 and
            // heals 50 to 150, then subtracts the recorded 30, leaving HP at 120. A partial drop
            // from 50 to 20 records nothing: lost is min(30, 30) capped to 20, the max becomes 120
            // and HP falls from 120 to 100.
            set
            {
                //允许血条上限保持不变
                if(GetUnitProperty("HpMaxLock", 0) > 0) return;

                int diff = value - _hpMaxEquipment;
                if(diff >= 0)
                {
                    _hpMaxEquipment += diff;
                    HPMAX += diff;
                    if(_hpLostRecord != 0)
                    {
                        CurrentHP -= Mathf.Min(_hpLostRecord, diff);
                        WeakHp -= Mathf.Min(Mathf.Min(_hpLostRecord, diff), WeakHp);
                        _hpLostRecord = 0;
                    }
                }
                else
                {
                    int lost = Mathf.Min(HPMAX - CurrentHP, Mathf.Abs(diff));
                    _hpLostRecord = (_hpMaxEquipment == Mathf.Abs(diff)) ? lost : 0;

                    _hpMaxEquipment += diff;
                    lost = Mathf.Min(lost, _hpMaxEquipment); //for case lost > maxequipment
                    HPMAX += diff;

                    int missing = HPMAX - CurrentHP;
                    CurrentHP -= Mathf.Max(0, lost - missing);
                    WeakHp -= Mathf.Min(Mathf.Max(0, lost - missing), WeakHp);
                }
            }
        }

        public int HpMaxUnrecoverable
        {
            get => _hpMaxUnrecoverable;
            set => _hpMaxUnrecoverable = value;
        }

        /// <summary>
        /// If subscribed, the value returned by the last handler replaces the newly computed HP and
        /// is stored without clamping again.
        /// </summary>
        public event Func<int, int> OnCalcHp;

        public int CurrentHP
        {
            get
            {
                return HP;
            }
            // The request is clamped to 0..HPMAX, and once HP is 0 any positive value is ignored,
            // so only SetHpAfterDeath can raise HP again. A hit that empties a segment is cut to
            // that segment's remainder. Example: segments [100, 200] with segment 0 at 50 and HP
            // 250; setting 150 drains segment 0, moves to segment 1, and leaves HP at 200 instead
            // of 150.
            set
            {
                int oldHp = HP;
                int currentHp = Mathf.Clamp(value, 0, HPMAX);
                if(oldHp == 0 && currentHp > 0)
                {
                    return;
                }
                int diff = oldHp - currentHp;
                if(hpList != null && hpIndex < hpList.Count)
                {
                    if(hpList[hpIndex] - diff <= 0)
                    {
                        diff = hpList[hpIndex];
                        hpList[hpIndex] = 0;
                        hpIndex++;
                        // The behavior tree receives the phase event only while another segment
                        // remains, but OnHpPhaseChanged fires for the last segment too.
                        if(hpIndex < hpList.Count)
                        {
                            BehaviorDesigner.Runtime.BehaviorTree bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
                            if(bt)
                            {
                                bt.SendEvent("UnitChangePhase");
                            }
                        }
                        OnHpPhaseChanged?.Invoke(hpIndex);
                    }
                    else
                    {
                        hpList[hpIndex] -= diff;
                    }
                }
                int newHp = oldHp - diff;
                int? tmp = OnCalcHp?.Invoke(newHp);
                HP = tmp.HasValue ? tmp.GetValueOrDefault() : newHp;
                // Damage first wears down the unrecoverable max bonus. A heal on a Player-tagged
                // object sends a recover message whose payload is the negative diff.
                if(diff > 0 && _hpMaxUnrecoverable > 0)
                {
                    _hpMaxUnrecoverable = Mathf.Max(_hpMaxUnrecoverable - diff, 0);
                }
                else if(diff < 0 && gameObject.CompareTag("Player"))
                {
                    Share<MessageCenter>.shared.SendMessage("PLAYER_RECOVER_HP", this, (object)diff);
                }
                // Death triggers only on a transition to 0. Player-layer units wait
                // DelayBeforeDeath seconds in a coroutine; other units die at once.
                if(oldHp > 0 && HP == 0)
                {
                    if(gameObject.layer == LayerMask.NameToLayer("PlayerUnit"))
                    {
                        StartCoroutine(CoNotifyDeath());
                    }
                    else
                    {
                        NotifyDeath();
                    }
                }
            }
        }

        public float CurrentHpRatio
        {
            // While segments remain, the ratio is the current segment's HP over that segment's
            // initial size; otherwise it is total HP over HPMAX.
            get => hpList != null && hpIndex < hpList.Count ? (float)hpList[hpIndex] / MultiHp[hpIndex] : (float)HP / HPMAX;
        }

        //!!!弱化的HP
        public int WeakHp { get; set; } = 0;

        public bool Elite
        {
            get
            {
                // Uses only the base max HP, so buffs and equipment do not change elite status.
                return HPMAXOrg >= 800;
            }
        }

        public Rigidbody2D Body
        {
            get { return body; }
        }

        public Collider2D Collider
        {
            get { return _collider2D; }
        }

        public Transform SfxPivot
        {
            // The buff manager's follow pivot replaces the unit's transform only when that manager
            // exists and has CustomPivot set.
            get
            {
                if(TheBuffMgr && TheBuffMgr.CustomPivot)
                {
                    return TheBuffMgr.FollowPivot;
                }
                else
                {
                    return transform;
                }
            }
        }

        public Vector3 SfxPos
        {
            get
            {
                if(TheBuffMgr && TheBuffMgr.CustomPivot)
                {
                    return TheBuffMgr.FollowPos;
                }
                else
                {
                    return transform.position;
                }
            }
        }

        [HideInInspector]
        public BuffMgr TheBuffMgr;
        [HideInInspector]
        public NorviLor.PassiveSkillMgr ThePassiveSkillMgr;

        [HideInInspector]
        public NorviLor.ShieldMgr TheShieldMgr;

        private static GameObject prefabNormalDamage;
        private static GameObject prefabHeavyDamage;

        /// <summary>
        /// Two-stage property changes: AddPending queues entries, and ApplyPendingProperties
        /// cancels the current ones before the queued ones become current.
        /// </summary>
        private List<IPendingProp> pendingProperties;
        private List<IPendingProp> currentProperties;


        [Serializable]
        public class UnitProperyEvent : UnityEvent<string, float, float>
        {
        }
        /// <summary>
        /// SetUnitProperty, AddUnitProperty and RemoveUnitProperty invoke this directly with the
        /// key, the old value and the new value.
        /// </summary>
        public UnitProperyEvent OnPropertyChanged;

        private void Awake()
        {
            // Layer names are resolved once; a -1 result from NameToLayer would be retried by the
            // next Awake.
            if(PlayerUnitLayer < 0)
            {
                PlayerUnitLayer = LayerMask.NameToLayer("PlayerUnit");
            }
            if(ProgrammableObstacleLayer < 0)
            {
                ProgrammableObstacleLayer = LayerMask.NameToLayer("ProgrammableObstacle");
            }

            // HP is summed from the segments before _hpMaxOrg is taken from it, so the base max
            // equals the segment total.
            if(MultiHp != null && MultiHp.Length > 0)
            {
                HP = MultiHp.Sum();
                hpList = MultiHp.ToList();
            }
            _hpMaxOrg = HP;

            pendingProperties = new List<IPendingProp>();
            currentProperties = new List<IPendingProp>();

            TheBuffMgr = GetComponentInChildren<BuffMgr>();
            ThePassiveSkillMgr = this.gameObject.GetComponent<NorviLor.PassiveSkillMgr>();
            if(null == ThePassiveSkillMgr)
            {
                ThePassiveSkillMgr = this.gameObject.AddComponent<NorviLor.PassiveSkillMgr>();
            }
            // Alive is still true here, so a BuffMgr is added whenever none exists on this object
            // or its children.
            if(TheBuffMgr == null && Alive)
            {
                TheBuffMgr = this.gameObject.AddComponent<BuffMgr>();
            }
            if(TheBuffMgr != null)
            {
                TheBuffMgr.UC = this;
            }
            TheShieldMgr = GetComponentInChildren<NorviLor.ShieldMgr>();
            if(TheShieldMgr == null)
            {
                TheShieldMgr = gameObject.AddComponent<ShieldMgr>();
            }
            // ActionMgr is fetched before the default weapon is equipped because
            // EquipDefaultWeapon uses it to activate the weapon's action category.
            ActionMgr = GetComponent<UnitActionMgr>();

            Weapons.UC = this;
            Weapons.MaxWeaponCount = MaxWeaponCount;
            Items.UC = this;
            Gear.UC = this;
            if(DefaultWeapon != null)
            {
                EquipDefaultWeapon(DefaultWeapon);
            }
            // OnUnitDead is static, so this handler runs when any unit dies; DropThings filters
            // out units that are still alive.
            OnUnitDead += (obj) =>
            {
                DropThings();
            };

            body = GetComponent<Rigidbody2D>();
            _collider2D = GetComponent<Collider2D>();
            _moveMask = LayerMask.GetMask("Default", "Obstacle", "ProgrammableObstacle", "Destructible");
            Singleton<UnitMgr>.shared.ListMyClientUnit.Add(this);
        }

        private void Start()
        {
            // Only units with an avatar icon appear on the minimap, inside the parent Area if
            // there is one.
            if(avatarIcon)
            {
                MiniMap.AddMark(this, GetComponentInParent<Area>());
            }
        }

        private void EquipDefaultWeapon(GameObject prefab)
        {
            // If the instance has no IWeapon, the method returns early and leaves the instance
            // unparented in the scene.
            GameObject newEquipment = Instantiate(prefab);

            IWeapon weapon = newEquipment.GetComponentInChildren<IWeapon>();
            if(weapon == null) return;

            Weapons.AddWeapon(weapon);
            if(weapon is IItemPickUp item)
            {
                item.OnPickUp();
                if(item.Equippable)
                {
                    // The weapon object is moved under the unit only when the picked-up item
                    // reports it as equippable.
                    newEquipment.transform.SetParent(transform);
                }
            }

            // Club weapons make each collider on the EnemyUnitOffence layer, inactive ones
            // included, report damage through an EnemyDamageNotify bound to this weapon; colliders
            // that already have one are skipped.
            if(weapon is WeaponClub)
            {
                int layer = LayerMask.NameToLayer("EnemyUnitOffence");
                Collider2D[] colliders = GetComponentsInChildren<Collider2D>(true);
                foreach(Collider2D col in colliders)
                {
                    if(col.gameObject.layer == layer && col.GetComponent<EnemyDamageNotify>() == null)
                    {
                        col.gameObject.AddComponent<EnemyDamageNotify>().Weapon = weapon;
                    }
                }
            }
            if(ActionMgr != null)
            {
                ActionMgr.ActivateActionCategoryByWeapon(weapon.CategoryName);
            }
        }

        protected void OnDestroy()
        {
            // Undoes the registration made in Awake and removes the items pause handler.
            Singleton<UnitMgr>.shared.ListMyClientUnit.Remove(this);
            Share<MessageCenter>.shared.UnRegister("PAUSE_GAME", Items.OnGamePaused);
        }

        public static event Action<GameObject> OnUnitDead;

        private void DropThings()
        {
            // `!this` stops components that are already destroyed but whose handlers stay on the
            // static event. Only dead units on the EnemyUnit layer drop anything.
            if(!this || Alive || gameObject.layer != LayerMask.NameToLayer("EnemyUnit")) return;
            if(SpecialProperties.Contains("boss") || SpecialProperties.Contains("penniless")) return;

            // Item, relic and coin drops each have their own flag, so repeated death events drop
            // each kind at most once.
            if(!itemDropped)
            {
                itemDropped = true;
                ItemDrop itemDrop = GetComponent<ItemDrop>();
                if(itemDrop)
                {
                    itemDrop.Drop();
                }
            }
            //掉落uom
            float value;
            if(!rupeeDropped)
            {
                // The flag is set before the roll, so relics are rolled only once even when the
                // roll gives nothing.
                rupeeDropped = true;
                int rupee = 0;
                // Random.value lies in 0..1, so the branches in each tier cover every roll.
                // Example: HPMAX 500 with roll 0.5 drops 3 relics.
                if(HPMAX >= 1000)
                {
                    value = UnityEngine.Random.value;
                    if(value >= 0 && value <= 0.2)
                    {
                        rupee = 4;
                    }
                    else if(value > 0.2 && value <= 0.8)
                    {
                        rupee = 5;
                    }
                    else if(value > 0.8 && value <= 1)
                    {
                        rupee = 6;
                    }
                }
                else if(HPMAX >= 400)
                {
                    value = UnityEngine.Random.value;
                    if(value >= 0 && value <= 0.2)
                    {
                        rupee = 2;
                    }
                    else if(value > 0.2 && value <= 0.6)
                    {
                        rupee = 3;
                    }
                    else if(value > 0.6 && value <= 1)
                    {
                        rupee = 4;
                    }
                }
                else if(HPMAX >= 150)
                {
                    // Between 150 and 399 max HP the chance of one relic scales with max HP, e.g.
                    // 350 gives 350/700 = 0.5; below 150 nothing drops.
                    value = HPMAX / 700.0f;
                    if(value > 0 && UnityEngine.Random.value <= value)
                    {
                        rupee = 1;
                    }
                }
                //最后产生的价格
                if(rupee > 0)
                {
                    DropCoins(PlayerWallet.Currency.Relic, rupee, transform.position);
                }
            }

            if(coinDropped) return;
            // Gold is chosen by base max HP, e.g. 400 gives 60. At 30 or below nothing drops and
            // coinDropped stays false.
            int goldCoin = 0;
            if(HPMAXOrg > 950)
            {
                goldCoin = 130;
            }
            else if(HPMAXOrg > 580)
            {
                goldCoin = 100;
            }
            else if(HPMAXOrg > 420)
            {
                goldCoin = 80;
            }
            else if(HPMAXOrg > 310)
            {
                goldCoin = 60;
            }
            else if(HPMAXOrg > 100)
            {
                goldCoin = 30;
            }
            else if(HPMAXOrg > 30)
            {
                goldCoin = 20;
            }
            if(goldCoin > 0)
            {
                DropCoins(PlayerWallet.Currency.Coin, goldCoin, transform.position);
                coinDropped = true;
            }
        }

        public static float fewThreshold = 20;
        public static float manyThreshold = 50;

        /// <summary>
        /// Gold uses one of three prefabs by count: up to fewThreshold (20) a wallet, up to
        /// manyThreshold (50) a bag, otherwise the plenty prefab, so 30 gives a bag and 60 the
        /// plenty prefab. Relics and deluxe currency each use one prefab.
        /// </summary>
        public static void DropCoins(PlayerWallet.Currency currency, int count, Vector3 position)
        {
            switch(currency)
            {
                case PlayerWallet.Currency.Coin:
                    if(count <= fewThreshold)
                    {
                        SupplyPickUp pick = CreateDrop<SupplyPickUp>("Supply/Pickup_Supply_GoldCoin_Wallet", position);
                        if(pick)
                        {
                            pick.GoldCoins = count;
                        }
                    }
                    else if(count <= manyThreshold)
                    {
                        SupplyPickUp pick = CreateDrop<SupplyPickUp>("Supply/Pickup_Supply_GoldCoin_Bag", position);
                        if(pick)
                        {
                            pick.GoldCoins = count;
                        }
                    }
                    else
                    {
                        SupplyPickUp pick = CreateDrop<SupplyPickUp>("Supply/Pickup_Supply_GoldCoin_Plenty", position);
                        if(pick)
                        {
                            pick.GoldCoins = count;
                        }
                    }
                    break;
                case PlayerWallet.Currency.Relic:
                    {
                        SupplyPickUp pick = CreateDrop<SupplyPickUp>("Supply/Pickup_Supply_Relics_Wallet", position);
                        if(pick)
                        {
                            pick.Relics = count;
                        }
                        break;
                    }
                case PlayerWallet.Currency.Deluxe:
                    {
                        SupplyPickUp pick = CreateDrop<SupplyPickUp>("Supply/Pickup_Supply_Hourglass_Wallet", position);
                        if(pick)
                        {
                            pick.Hourglass = count;
                        }
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Loads the prefab from Resources by path and returns null when it is not found, so
        /// callers skip the amount. The copy is jittered up to 0.1 on x and y so that several drops
        /// don't stack exactly.
        /// </summary>
        private static T CreateDrop<T>(string path, Vector3 position) where T : MonoBehaviour
        {
            T pickUp = Resources.Load<T>(path);
            if(pickUp != null)
            {
                T newPickup = Instantiate<T>(pickUp);
                newPickup.transform.position = position + new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f));
                return newPickup;
            }
            return null;
        }

        public int UnderAttack(int damage, float BlockRatio = 1.0f)
        {
            // BlockRatio scales the damage before the shield sees it, e.g. 40 at 0.5 gives the
            // shield 20. A ratio of 0 or below skips the shield and uses the raw damage. A result
            // of 0 or less never changes HP.
            int dmg = BlockRatio > 0 ? TheShieldMgr.Block(Mathf.RoundToInt(damage * BlockRatio)) : damage;
            if(dmg > 0)
            {
                CurrentHP -= dmg;
            }
            return HP;
        }

        public bool UnitMove(Vector3 from, Vector3 to)
        {
            // Needs a UnitMoveController on the same object and always reports success.
            UnitMoveController UMCtrl = GetComponent<UnitMoveController>();
            UMCtrl.UnitMove(from, to);
            return true;
        }

        private Vector2 _RigidBodyMove(Vector2 dir, float distance, float offset)
        {
            Vector2 normal = dir.normalized;
            Vector2 offsetVec = Vector2.zero;
            // Casts from the current position for the move distance plus a margin. Trigger
            // colliders and the unit's own collider are skipped, as are programmable obstacles
            // while the charging property is above 0.1.
            int n = Physics2D.RaycastNonAlloc(transform.position, dir, _rayh2d, distance + offset, _moveMask);

            bool canCharge = GetUnitProperty("BDPlayerCanCharge_PlayerCharging", 0) > 0.1f;
            n = Mathf.Min(n, _rayh2d.Length);

            if(n > 0)
            {
                for(var i = 0; i < n; i++)
                {
                    RaycastHit2D r2d = _rayh2d[i];
                    if(r2d.collider.isTrigger || r2d.collider == _collider2D)
                    {
                        continue;
                    }
                    if(canCharge && r2d.collider.gameObject.layer == ProgrammableObstacleLayer)
                    {
                        continue;
                    }
                    // The first blocking hit cancels the whole step; only a nudge of 10% of the
                    // requested distance along the hit normal remains.
                    if(r2d.distance < distance + offset)
                    {
                        offsetVec = r2d.normal * distance * 0.1f;
                        distance = 0f;
                        break;
                    }
                }
            }
            return normal * distance + offsetVec;
        }

        private void RaycastMove(Vector2 deltaPos, float offset = 0.1f)
        {
            // Checking the axes separately lets one axis move while the other is blocked. Example:
            // delta (0.2, 0.3) against a wall on x keeps the full 0.3 on y.
            Vector2 vx = new Vector2(deltaPos.x, 0);
            Vector2 vy = new Vector2(0, deltaPos.y);
            vx = _RigidBodyMove(vx, Mathf.Abs(vx.x), offset);
            vy = _RigidBodyMove(vy, Mathf.Abs(vy.y), offset);
            transform.Translate(vx + vy);
        }

        /// <summary>
        /// With onItsOwn, a tiny circle cast from the body position is used; otherwise the unit's
        /// own collider shape is cast. In both cases the whole delta is blocked by the first solid
        /// hit.
        /// </summary>
        private void ColliderCastMove(Vector2 deltaPos, float offset, bool onItsOwn)
        {
            Vector2 offsetVec = Vector2.zero;
            Vector2 normal = deltaPos.normalized;
            float distance = deltaPos.magnitude;

            ContactFilter2D contactFilter = new ContactFilter2D()
            {
                useTriggers = false,
                useLayerMask = true,
                layerMask = _moveMask
            };
            bool canCharge = GetUnitProperty("BDPlayerCanCharge_PlayerCharging", 0) > 0.1f;
            if(canCharge)
            {
                // While charging, programmable obstacles are cleared from the mask so the unit
                // passes through them.
                contactFilter.SetLayerMask(_moveMask & ~(1 << ProgrammableObstacleLayer));
            }

            // Units with the swim property above epsilon ignore colliders tagged Water.
            bool swim = GetUnitProperty("MsgIDCollections.PlayerCanSwim", 0) > Mathf.Epsilon;

            int n = onItsOwn ?
                Physics2D.CircleCastNonAlloc(body.position, 0.01f, normal, _rayh2d, distance + offset, (int)contactFilter.layerMask) :
                _collider2D.Cast(normal, contactFilter, _rayh2d, distance + offset);

            for(var i = 0; i < n; i++)
            {
                RaycastHit2D r2d = _rayh2d[i];
                if(r2d.collider.isTrigger) continue;
                if(swim && r2d.collider.CompareTag("Water"))
                {
                    continue;
                }

                if(r2d.distance < distance + offset)
                {
                    offsetVec = r2d.normal * distance * 0.1f;
                    distance = 0;
                    break;
                }
            }

            Vector2 delta = normal * distance + offsetVec;
            // Translate uses the transform's local axes by default.
            transform.Translate(delta);
        }

        public void RigidBodyMove(Vector3 deltaPos, bool onItsOwn = true)
        {
            // Uses ColliderCastMove with a fixed 0.1 margin.
            ColliderCastMove(deltaPos, 0.1f, onItsOwn);
        }

        public void UnitMove(Vector3 deltaPos, bool changeOrientation = true, bool onItsOwn = true)
        {
            // Example: delta (1, 0) with x scale 2 and speed scale 0.5 stays (1, 0). A zero result
            // returns before direction or orientation change.
            deltaPos *= transform.localScale.x * UnitMoveSpeedScale;

            if(Mathf.Approximately(deltaPos.x, 0) && Mathf.Approximately(deltaPos.y, 0)) return;

            UnitMovementDirection = ((Vector2)deltaPos).normalized;

            if(changeOrientation)
            {
                Orientation = UnitUtility.Direction2UnitOrientation(deltaPos);
            }

            // Orientation still updates, but no movement happens without a simulated body and a
            // collider, and NotifyDeath turns simulation off.
            if(null != body && body.simulated && null != _collider2D)
            {
                RigidBodyMove(deltaPos, onItsOwn);
            }
        }

        /// <summary>
        /// Knockback moves straight by the scaled delta with no collision check and without needing
        /// a body.
        /// </summary>
        public void UnitMoveForKnockBack(Vector3 deltaPos, bool changeOrientation = true)
        {
            if(!this) return;

            deltaPos *= transform.localScale.x * UnitMoveSpeedScale;

            if(Mathf.Approximately(deltaPos.x, 0) && Mathf.Approximately(deltaPos.y, 0)) return;

            UnitMovementDirection = ((Vector2)deltaPos).normalized;

            if(changeOrientation)
            {
                Orientation = UnitUtility.Direction2UnitOrientation(deltaPos);
            }
            transform.Translate(deltaPos);
        }

        public bool LastActionComplete
        {
            get
            {
                // Requires ActionMgr and an active action category.
                return ActionMgr.ActiveActionCategory.IsComplete;
            }
        }

        public bool DoAction(string ActionName, bool loop)
        {
            // Returns false when the active category has no such animation; otherwise the action
            // plays in the current Orientation.
            if(!ActionMgr.ActiveActionCategory.HasAnimation(ActionName))
            {
                return false;
            }
            return ActionMgr.ActiveActionCategory.DoAction(ActionName, Orientation, loop);
        }

        public void WalkInShadow()
        {
            // The value is saved only when it is positive, so entering shadow twice does not
            // overwrite the saved brightness with 0.
            if (UnitMeshRenderer.material.GetFloat("_MinBrightness") > 0.0f)
                DefaultBrightness = UnitMeshRenderer.material.GetFloat("_MinBrightness");
            UnitMeshRenderer.material.SetFloat("_MinBrightness", 0.0f);
        }

        public void WalkOutShadow()
        {
            // If WalkInShadow never saw a positive value, this restores the field's default of 0.
            UnitMeshRenderer.material.SetFloat("_MinBrightness", DefaultBrightness);
        }

        public void SetDamage(int dmg)
        {
            DefaultDamage = dmg;
        }

        [Header("如果单位没有配置武器\n则使用该值作为默认攻击力")]
        public int DefaultDamage = 10;

        /// <summary>
        /// The effect is parented to the unit. With a BuffMgr, center places it halfway toward the
        /// manager's local position and scale sizes it by that position's y. Without one, it keeps
        /// unit scale at the origin.
        /// </summary>
        public void ShowSfx(GameObject sfx, bool center = false, bool scale = false)
        {
            Vector3 offset = Vector3.one;
            Vector3 position = Vector3.zero;
            if(TheBuffMgr)
            {
                Vector3 buffMgrPos = transform.InverseTransformPoint(TheBuffMgr.transform.position);
                if(center)
                {
                    position = buffMgrPos / 2.0f;
                }
                if(scale)
                {
                    offset *= buffMgrPos.y / 0.555f;
                }
            }

            sfx.transform.SetParent(transform);
            sfx.transform.localScale = offset;
            sfx.transform.localPosition = position;

            SpaceArrangement sa = sfx.GetComponent<SpaceArrangement>();
            if(!sa)
            {
                sa = sfx.AddComponent<SpaceArrangement>();
            }

            if(sa)
            {
                sa.OrderOffset = 1;
                sa.Owner = gameObject;
                sa.UpdateEveryFrame = true;
            }
        }

        public void AddSpecialProperty(string property)
        {
            // Keeps each special property at most once.
            if(SpecialProperties.Contains(property))
            {
                return;
            }
            SpecialProperties.Add(property);
        }

        /// <summary>
        /// Base property values; boosts are kept separately in dictProperties and added on read.
        /// </summary>
        protected Dictionary<string, float> _dictUnitProperties = new Dictionary<string, float>();

        /// <summary>
        /// Returns the base value, or the default when absent, plus the sum of all boosts under the
        /// key. Example: base 2 with boosts 1 and 0.5 gives 3.5. A null or empty key returns the
        /// default.
        /// </summary>
        public float GetUnitProperty(string key, float defaultValue = 0f)
        {
            float value = defaultValue;
            if(!string.IsNullOrEmpty(key))
            {
                if(!_dictUnitProperties.TryGetValue(key, out value))
                {
                    value = defaultValue;
                }
                if(dictProperties.TryGetValue(key, out var set))
                {
                    value += set.Sum(m => m.Value);
                }
            }
            return value;
        }

        /// <summary>
        /// Only boosts are summed, skipping null entries; hasTemprary reports whether any boost
        /// under the key is temporary.
        /// </summary>
        public float GetBoostProperty(string key, out bool hasTemprary)
        {
            float value = 0;
            hasTemprary = false;
            if(dictProperties.TryGetValue(key, out var set))
            {
                value = set.Where(m => m != null).Sum(m => m.Value);
                hasTemprary = set.Any(m => m != null && m.Temprary);
            }
            return value;
        }

        /// <summary>
        /// The old value reported is 0 when the key was absent. An empty key stores nothing but
        /// still returns the value passed in.
        /// </summary>
        public float SetUnitProperty(string key, float value)
        {
            float oldValue = 0;
            float newValue = value;
            if(!string.IsNullOrEmpty(key))
            {
                _dictUnitProperties.TryGetValue(key, out oldValue);
                _dictUnitProperties[key] = newValue;
                OnPropertyChanged.Invoke(key, oldValue, newValue);
            }
            return newValue;
        }

        public void RemoveUnitProperty(string key)
        {
            if(!string.IsNullOrEmpty(key) && _dictUnitProperties.ContainsKey(key))
            {
                float old = _dictUnitProperties[key];
                _dictUnitProperties.Remove(key);
                // Removal is reported as a change to 0.
                OnPropertyChanged.Invoke(key, old, 0);
            }
        }

        /// <summary>
        /// Example: Add("x") on an absent key stores 1 and reports (x, 0, 1). An empty key stores
        /// nothing and returns 0.
        /// </summary>
        public float AddUnitProperty(string key, float value = 1f)
        {
            float oldValue;
            float newValue = 0;
            if(!string.IsNullOrEmpty(key))
            {
                _dictUnitProperties.TryGetValue(key, out oldValue);
                newValue = oldValue + value;
                _dictUnitProperties[key] = newValue;
                OnPropertyChanged.Invoke(key, oldValue, newValue);
            }
            return newValue;
        }

        public void AddPending(IPendingProp prop)
        {
            pendingProperties.Add(prop);
        }

        public void ApplyPendingProperties()
        {
            // Current entries are cancelled before the pending ones apply. Calling this with
            // nothing queued cancels every current entry and leaves none active.
            foreach(var one in currentProperties)
            {
                one.Cancel(this);
                Share<MessageCenter>.shared.SendMessage("Player_Recycle_Food_End", one.Name);
            }
            currentProperties.Clear();
            foreach(var one in pendingProperties)
            {
                one.Apply(this);
            }
            currentProperties.AddRange(pendingProperties);
            pendingProperties.Clear();
        }

        private Dictionary<string, List<UnitPropBoost>> dictProperties = new Dictionary<string, List<UnitPropBoost>>();

        /// <summary>
        /// Returns 0 when no boosts exist under any key.
        /// </summary>
        public long GetMaxBoostId()
        {
            IEnumerable<UnitPropBoost> allList = dictProperties.Values.SelectMany(m => m);
            if(!allList.Any())
            {
                return 0;
            }
            return allList.Max(m => m.Id);
        }

        public void AddProperty(string key, UnitPropBoost boost)
        {
            // Lists are created on first use, and the same boost may be added more than once.
            if(!dictProperties.TryGetValue(key, out var set))
            {
                set = new List<UnitPropBoost>();
                dictProperties.Add(key, set);
            }
            set.Add(boost);
        }

        /// <summary>
        /// Removes only the first boost with that id; an emptied list stays in the dictionary.
        /// </summary>
        public void RemoveProperty(string key, long id)
        {
            if(!dictProperties.TryGetValue(key, out var set))
            {
                return;
            }
            int idx = set.FindIndex(m => m.Id == id);
            if(idx < 0)
            {
                return;
            }
            set.RemoveAt(idx);
        }

        public bool HasBoostProperty(string key, UnitPropBoost boost)
        {
            // The key must exist, but the boost is searched for in every key's list, not only the
            // list under this key.
            return dictProperties.ContainsKey(key) && dictProperties.Values.Any(m => m.Contains(boost));
        }

        /// <summary>
        /// 获取所有属性加成产生的图标集合
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public IEnumerable<Sprite> GetBoostIcons(string key)
        {
            // The query is deferred, so it reflects the list when enumerated; null or destroyed
            // icons are filtered out by Unity's bool conversion.
            if(dictProperties.TryGetValue(key, out var set))
            {
                return set.Select(m => m.Icon).Where(m => m);
            }
            return Enumerable.Empty<Sprite>();
        }

        public string MurdererName;
        public string MurdererAction;

        public float DelayBeforeDeath
        {
            get;
            set;
        }

        private IEnumerator CoNotifyDeath()
        {
            //血量到达最低限时，停顿 N 秒后再通知死亡
            yield return new WaitForSeconds(DelayBeforeDeath);

            // HP and Alive are checked again because SetHpAfterDeath may restore HP during the
            // wait, and NotifyDeath may already have run.
            if(HP == 0 && Alive)
            {
                NotifyDeath();
            }
        }

        public void NotifyDeath()
        {
            // Turning off physics simulation also stops UnitMove, and clearing OnHpPhaseChanged
            // drops every phase subscriber.
            Alive = false;
            if(body)
            {
                body.simulated = false;
            }
            OnHpPhaseChanged = null;

            OnUnitDead?.Invoke(gameObject);
        }

        public void SetHpAfterDeath(int hp)
        {
         // Writes HP directly, bypassing the setter's zero lock, clamping, segments and events; it
         // acts only while HP is 0.
         if(HP == 0)
            {
                HP = hp;
            }
        }

        public bool CheckWaterOrCliff()
        {
            if(!Alive || !Collider) return false;

            // A circle collider's radius is used; other collider shapes use 0.1.
            float radius = 0.1f;
            if(Collider is UnityEngine.CircleCollider2D cc)
            {
                radius = cc.radius;
            }
            // Returns true whenever the sink test passes, even when no UnitHit is found to kill
            // the unit.
            if(ProgrammableObstacleWater.Sink(transform.position, radius))
            {
                UnitHit hit = GetComponentInChildren<UnitHit>();
                if(hit)
                {
                    hit.KillBySink();
                }
                return true;
            }
            return false;
        }

        private bool itemDropped = false;
        private bool rupeeDropped = false;
        private bool coinDropped = false;
    }
}
