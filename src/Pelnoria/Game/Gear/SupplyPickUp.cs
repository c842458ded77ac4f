/*
 * Implements a pickup that changes the stats of the unit that collects it: HP, max HP, energy,
 * roll count, currencies, element immunities and property boosts that are either permanent or
 * timed. Awake places the pickup under an area and registers a minimap mark. It also subscribes to
 * language changes and, when RandomEffectCount is positive, rolls a random set of effects whose
 * localized lines are appended to the item description. OnPickUp runs Apply, which either invokes
 * the rolled actions or applies each configured field. It then removes the Parent object, spawns
 * Effect on the unit and posts Sound. Timed boosts and immunities use Duration and a LeanTween
 * timer to undo themselves.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Mivador;
using SeldaVan;
using SCBUtility;
using MoonSharp.Interpreter;

namespace NorviLor
{
    public class SupplyPickUp : ItemBase, IMapMark
    {
        /// <summary>
        /// Each key is both a row id in the "item_buff" localization table and a case label in
        /// GetBuffDescription. The _Duration variant of a key is chosen when Duration &gt; 0, and
        /// its format string receives Duration as an extra argument.
        /// </summary>
        public class SupplyBuff {
            public const string IncreaseMaxHP = "IncreaseMaxHP";
            public const string IncreaseHP = "IncreaseHP";
            public const string IncreaseStaminaRecoverSpeed = "IncreaseStaminaRecoverSpeed";
            public const string IncreaseStaminaRecoverSpeed_Duration = "IncreaseStaminaRecoverSpeed_Duration";
            public const string IncreaseMaxStamina = "IncreaseMaxStamina";
            public const string IncreaseMovingSpeedAndAttackSpeed = "IncreaseMovingSpeedAndAttackSpeed";
            public const string IncreaseMovingSpeedAndAttackSpeed_Duration = "IncreaseMovingSpeedAndAttackSpeed_Duration";
            public const string IncreaseMovingSpeed = "IncreaseMovingSpeed";
            public const string IncreaseMovingSpeed_Duration = "IncreaseMovingSpeed_Duration";
            public const string IncreaseAttackSpeed = "IncreaseAttackSpeed";
            public const string IncreaseAttackSpeed_Duration = "IncreaseAttackSpeed_Duration";
            public const string IncreaseBasicAttackDamagePercentage = "IncreaseBasicAttackDamagePercentage";
            public const string IncreaseBasicAttackDamagePercentage_Duration = "IncreaseBasicAttackDamagePercentage_Duration";
            public const string ElementImmune_Frozen = "ElementImmune_Frozen";
            public const string ElementImmune_Frozen_Duration = "ElementImmune_Frozen_Duration";
            public const string ElementImmune_Fire = "ElementImmune_Fire";
            public const string ElementImmune_Fire_Duration = "ElementImmune_Fire_Duration";
            public const string ElementImmune_Poison = "ElementImmune_Poison";
            public const string ElementImmune_Poison_Duration = "ElementImmune_Poison_Duration";
            public const string ElementImmune_Electricty = "ElementImmune_Electricty";
            public const string ElementImmune_Electricty_Duration = "ElementImmune_Electricty_Duration";
            public const string DecreaseBasicAttackDamagePercentage = "DecreaseBasicAttackDamagePercentage";
            public const string DecreaseBasicAttackDamagePercentage_Duration = "DecreaseBasicAttackDamagePercentage_Duration";
        }
        /// <summary>
        /// Sent on pickup only when showCD was set, which happens when a timed boost or immunity
        /// was applied.
        /// </summary>
        public const string BoostMessage = "SYSTEM_PLAYER_EAT_FOOD";
        /// <summary>
        /// Optional wrapper object. Awake reparents it instead of this transform, and OnPickUp
        /// destroys it.
        /// </summary>
        public UnityEngine.GameObject Parent;
        public UnityEngine.GameObject Effect;
        /// <summary>
        /// Added to current HP through AddHp, so a unit on a diet gains coins instead.
        /// </summary>
        public int HP;
        public int Energy;
        /// <summary>
        /// Raises both the HP cap and current HP by this amount. The property boost gets HPMax /
        /// 20.
        /// </summary>
        public int HPMax;
        public int EnergyMax;
        public int RollCountMax;
        public int GoldCoins;
        public int Relics;
        public int Hourglass;
        /// <summary>
        /// Lifetime in seconds of boosts and immunities. Zero or less makes them permanent and
        /// leaves showCD false.
        /// </summary>
        public float Duration;
        public bool FireProof;
        public bool IceProof;
        public bool PoisonProof;
        public bool ElectricityProof;

        public bool Cooked { get; set; }
        public float RollRecoveryBoost;
        public float MoveSpeedBoost;
        public float AttackBoost;
        public float AttackSpeedBoost;
        /// <summary>
        /// When positive, Apply ignores the fixed fields and runs only the rolled effects. A count
        /// of 1 draws from a four-entry pool; any other count draws from a nine-entry pool.
        /// </summary>
        public int RandomEffectCount;
        public AK.Wwise.Event Sound;
        public bool OneTimeTooltip;

        /// <summary>
        /// Static, so it is shared by every instance for the whole run. An ID is added when a
        /// pickup with OneTimeTooltip is destroyed, and later pickups with that ID start with
        /// ShowItemFlag set.
        /// </summary>
        protected static HashSet<string> oneTimeIds = new HashSet<string>();
        protected bool showCD = false;
        protected override bool ShowCountTip => false;
        protected LordeTo.Area parent;
        public const string SUPPLY_BUFF_TABLE = "item_buff";
        protected IEnumerable<Action> randomActions;
        protected string randomEffectDesc;
        /// <summary>
        /// Rebuilds the text when it is empty or when the localization suffix differs from the one
        /// stored at the last rebuild. For a pickup without rolled effects the rebuild leaves the
        /// field empty, so this returns an empty string and UpdateItemDescription falls back to
        /// Description.
        /// </summary>
        protected string RandomEffectDesc {
            get {
                if(string.IsNullOrEmpty(randomEffectDesc) || currentSuffix != LocalizeUtil.Suffix) {
                    UpdateBuffListDescription();
                    currentSuffix = LocalizeUtil.Suffix;
                }
                if (!string.IsNullOrEmpty(randomEffectDesc)) {
                    return randomEffectDesc;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// True when any effect field counted here is set. Energy, EnergyMax, GoldCoins, Relics and
        /// Hourglass do not count, so a pickup that only gives currency reports false.
        /// </summary>
        public override bool ShowSfx {
            
            get { 
                return HP > 0 ||
                       HPMax > 0 ||
                       RollCountMax > 0 ||
                       FireProof || 
                       IceProof ||
                       PoisonProof || 
                       ElectricityProof ||
                       RollRecoveryBoost > 0 ||
                       MoveSpeedBoost > 0 ||
                       AttackBoost > 0 ||
                       AttackSpeedBoost > 0 ||
                       RandomEffectCount > 0;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // If no Area exists among the ancestors but a current area exists, Parent (or this
            // object when there is none) is moved under that area. The move keeps its world
            // position because worldPositionStays is true.
            var area = GetComponentInParent<LordeTo.Area>();
            if(!area && LordeTo.Area.Current) {
                area = LordeTo.Area.Current;
                if(Parent) {
                    Parent.transform.SetParent(area.transform, true);
                } else  {
                    transform.SetParent(area.transform, true);
                }
            }

            // The area is stored only when one is found, and OnDestroy removes the minimap mark
            // only in that case.
            if(area) {
                parent = area;
                MiniMap.AddMark(this, area);
            }

            // Unregistered in OnDestroy with the same handler.
            MessageCenter.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", UpdateBuffListDescription);
            // Effects are rolled here, before pickup, so the description can list them while the
            // item lies on the ground.
            if(RandomEffectCount > 0) {
                randomActions = GetRandomActions(RandomEffectCount);
            }
            ShowItemFlag |= oneTimeIds.Contains(ID);
        }

        public override bool OnConsumeBtnDown()
        {
            return true;
        }

        public override bool OnConsumeBtnUp()
        {
            return true;
        }

        /// <summary>
        /// Apply runs first because it is what sets showCD, which the boost message check reads
        /// next.
        /// </summary>
        public override void OnPickUp()
        {
            Apply();

            if(showCD) {
                MessageCenter.shared.SendMessage(BoostMessage, this, null);
            }

            // ItemGameObject is detached before Parent is destroyed, so it is not destroyed along
            // with Parent if it sits under it.
            ItemGameObject.transform.SetParent(null);
            if (Parent != null)
            {
                UnityEngine.Object.Destroy(Parent);
            }

            // Any exception from spawning Effect is swallowed, so the sound and base.OnPickUp
            // still run.
            try
            {
                if (Effect != null)
                {
                    // The effect is spawned as a child of the collecting unit at its local origin,
                    // so it follows the unit.
                    var eff = UnityEngine.Object.Instantiate(Effect);
                    eff.transform.SetParent(TriggerUnitController.gameObject.transform);
                    eff.transform.localPosition = UnityEngine.Vector3.zero;
                }
            }
            catch
            {
            }

            Sound.Post(gameObject);
            base.OnPickUp();
        }

        protected override void OnDestroy() {
            
            base.OnDestroy();
            // The ID is recorded at destruction, not at pickup, so it only affects pickups created
            // after this one is gone.
            if(OneTimeTooltip) {
                oneTimeIds.Add(ID);
            }

            if(parent) {
                MiniMap.RemoveMark(this, parent);
            }

            MessageCenter.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", UpdateBuffListDescription);
        }

        public override bool DestroyAfterPickup => true;

        public bool Available => true;
        public bool ShowAlways => true;

        /// <summary>
        /// Shows the rolled effect list when one exists, otherwise the plain Description.
        /// </summary>
        protected override string UpdateItemDescription()
        {
            if (!string.IsNullOrEmpty(RandomEffectDesc)) {
                return RandomEffectDesc;
            }
            return Description;
        }

        /// <summary>
        /// Works in one of two exclusive modes. In random mode each rolled action runs and EAT_FOOD
        /// is sent with amount 0; the rolled HP actions send their own EAT_FOOD. In fixed mode
        /// every positive field is applied in turn.
        /// </summary>
        private void Apply()
        {
            if (randomActions != null)
            {
                foreach(var act in randomActions) {
                    act.Invoke();
                }
                MessageCenter.shared.SendMessage("EAT_FOOD", 0, Cooked);
                return;
            }

            if (HP > 0)
            {
                AddHp(HP);
            }

            if (HPMax > 0)
            {
                // The cap increase itself is permanent; only the IncreaseHpMax property boost
                // follows Duration. HPMax / 20 is integer division: 50 gives 2, and 19 gives 0.
                TriggerUnitController.HPMAX += HPMax;
                AddHp(HPMax);
                ApplyBoost("IncreaseHpMax", HPMax / 20);
            }

            if (EnergyMax > 0)
            {
                // Current energy is raised together with the cap, so the new slots start full.
                TriggerUnitController.MaxEnergyCount += EnergyMax;
                TriggerUnitController.CurEnergyCount += EnergyMax;
            }

            if (RollCountMax > 0) {
                // The triggering unit must carry a PlayerRollController here. RollMax is raised
                // permanently, while the matching boost follows Duration.
                var rc = TriggerUnitController.GetComponent<PlayerRollController>();
                rc.RollMax += RollCountMax;
                ApplyBoost("IncreaseRollMax", RollCountMax);
            }

            // Each currency branch expects a PlayerWallet on the unit, and Hourglass is paid in
            // the Deluxe currency.
            if (GoldCoins > 0) {
                var wallet = TriggerUnitController.GetComponent<PlayerWallet>();
                wallet.Gain(GoldCoins, PlayerWallet.Currency.Coin);
            }

            if (Relics > 0) {
                var wallet = TriggerUnitController.GetComponent<PlayerWallet>();
                wallet.Gain(Relics, PlayerWallet.Currency.Relic);
            }
            if(Hourglass > 0) {
                var wallet = TriggerUnitController.GetComponent<PlayerWallet>();
                wallet.Gain(Hourglass, PlayerWallet.Currency.Deluxe);
            }

            // Each flag adds one immunity entry. SetBuffProof removes it after Duration when
            // Duration is positive.
            if (FireProof) 
                SetBuffProof(BuffMgr.BuffEnum.FIRE);

            if(IceProof)
                SetBuffProof(BuffMgr.BuffEnum.ICE);

            if (PoisonProof)
                SetBuffProof(BuffMgr.BuffEnum.POISON);

            if(ElectricityProof) 
                SetBuffProof(BuffMgr.BuffEnum.ELECTRICITY);

            if(AttackBoost > 0) 
                ApplyBoost("IncreaseBaseDamage", AttackBoost);

            if(AttackSpeedBoost > 0)
                ApplyBoost("IncreaseAttackSpeed", AttackSpeedBoost);

            if(MoveSpeedBoost > 0)
                ApplyBoost("IncreaseMoveSpeed", MoveSpeedBoost);

            if(RollRecoveryBoost > 0)
                ApplyBoost("IncreaseRollIncSpeed", RollRecoveryBoost);

            // Reports the HP gained from both fields together with the Cooked flag. For example,
            // HP 30 and HPMax 20 give 50.
            MessageCenter.shared.SendMessage("EAT_FOOD", HP + HPMax, Cooked);
        }

        /// <summary>
        /// Chooses between healing and coins from the unit's OnDiet property. If OnDiet is
        /// positive, the HP is converted to three coins per point (20 HP gives 60 coins), and
        /// nothing is granted when the unit has no wallet. Otherwise CurrentHP rises by hp.
        /// </summary>
        private void AddHp(int hp) {
             if(TriggerUnitController.GetUnitProperty("OnDiet", 0) > 0) {
                var wallet = TriggerUnitController.GetComponent<PlayerWallet>();
                if(wallet)  {
                    wallet.Gain(hp * 3, PlayerWallet.Currency.Coin);
                }
            } else {
                TriggerUnitController.CurrentHP += hp;
            }
        }

        IEnumerable<Action> GetRandomActions(int count)
        {
            // One coin flip per roll, used only by the base-damage entry. It picks a raise or a
            // cut, the matching localization key and the color.
            var sign = UnityEngine.Random.value < 0.5 ? -1 : 1;
            // Each tuple holds the action to run, the SupplyBuff key for its description and the
            // color for its description line.
            Tuple<Action, string, string>[] items;
            if(count == 1) {
                items = new Tuple<Action, string, string>[] {
                    MakeEffect(() => {
                        TriggerUnitController.HPMAX += HPMax;
                        // CurrentHP is raised directly here, so the OnDiet coin conversion in
                        // AddHp does not apply to this entry. EAT_FOOD is sent with Cooked always
                        // false.
                        TriggerUnitController.CurrentHP += HPMax;
                        ApplyBoost("IncreaseHpMax", HPMax / 20);
                        MessageCenter.shared.SendMessage("EAT_FOOD", HPMax, false);
                    }, SupplyBuff.IncreaseMaxHP, SpecialColor),
                    MakeEffect(() => ApplyBoost("IncreaseRollIncSpeed", RollRecoveryBoost), Duration > 0 ? SupplyBuff.IncreaseStaminaRecoverSpeed_Duration : SupplyBuff.IncreaseStaminaRecoverSpeed, SpecialColor),
                    MakeEffect(() => {
                        var rc = TriggerUnitController.GetComponent<PlayerRollController>();
                        rc.RollMax += RollCountMax;
                        ApplyBoost("IncreaseRollMax", RollCountMax);
                    }, SupplyBuff.IncreaseMaxStamina, SpecialColor),
                    MakeEffect(() => {
                        ApplyBoost("IncreaseMoveSpeed", MoveSpeedBoost);
                        ApplyBoost("IncreaseAttackSpeed", AttackSpeedBoost);
                    }, Duration > 0 ? SupplyBuff.IncreaseMovingSpeedAndAttackSpeed_Duration : SupplyBuff.IncreaseMovingSpeedAndAttackSpeed, SpecialColor),
                };
            } else {
                items = new Tuple<Action, string, string>[] {
                    MakeEffect(() => {
                        // Random.Range with int bounds excludes the maximum, so the heal is
                        // between 1 and HP. For example, HP 10 heals 1 to 10, and HP 0 heals
                        // exactly 1. The message reports HP rather than the amount actually
                        // healed.
                        AddHp(UnityEngine.Random.Range(0, HP) + 1);
                        MessageCenter.shared.SendMessage("EAT_FOOD", HP, false);
                    }, SupplyBuff.IncreaseHP, SpecialColor),
                    MakeEffect(() => ApplyBoost("IncreaseRollIncSpeed", RollRecoveryBoost), Duration > 0 ? SupplyBuff.IncreaseStaminaRecoverSpeed_Duration : SupplyBuff.IncreaseStaminaRecoverSpeed, SpecialColor),
                    MakeEffect(() => ApplyBoost("IncreaseMoveSpeed", MoveSpeedBoost), Duration > 0 ? SupplyBuff.IncreaseMovingSpeed_Duration : SupplyBuff.IncreaseMovingSpeed, SpecialColor),
                    MakeEffect(() => ApplyBoost("IncreaseAttackSpeed", AttackSpeedBoost), Duration > 0 ? SupplyBuff.IncreaseAttackSpeed_Duration : SupplyBuff.IncreaseAttackSpeed, SpecialColor),
                    MakeEffect(() => ApplyBoost("IncreaseBaseDamage", sign * AttackBoost),
                        Duration > 0 ? (sign > 0 ? SupplyBuff.IncreaseBasicAttackDamagePercentage_Duration : SupplyBuff.DecreaseBasicAttackDamagePercentage_Duration) : (sign > 0
                                       ? SupplyBuff.IncreaseBasicAttackDamagePercentage
                                       : SupplyBuff.DecreaseBasicAttackDamagePercentage), sign > 0 ? "#F8A43C" : "#C283FA"),
                    MakeEffect(() => SetBuffProof(BuffMgr.BuffEnum.ICE), Duration > 0 ? SupplyBuff.ElementImmune_Frozen_Duration : SupplyBuff.ElementImmune_Frozen, SpecialColor),
                    MakeEffect(() => SetBuffProof(BuffMgr.BuffEnum.FIRE), Duration > 0 ? SupplyBuff.ElementImmune_Fire_Duration : SupplyBuff.ElementImmune_Fire, SpecialColor),
                    MakeEffect(() => SetBuffProof(BuffMgr.BuffEnum.POISON), Duration > 0 ? SupplyBuff.ElementImmune_Poison_Duration : SupplyBuff.ElementImmune_Poison, SpecialColor),
                    MakeEffect(() => SetBuffProof(BuffMgr.BuffEnum.ELECTRICITY), Duration > 0 ? SupplyBuff.ElementImmune_Electricty_Duration : SupplyBuff.ElementImmune_Electricty, SpecialColor)
                };
            }
            // The chosen entries are sorted by their color string in descending order, so lines
            // sharing a color are listed together.
            currentBuffs = items.TakeRandom(count).OrderByDescending(m => m.Item3);
            // The description is rebuilt immediately, so it shows this roll before the first
            // language change.
            UpdateBuffListDescription();
            // Only the actions are returned for Apply; currentBuffs keeps the keys and colors for
            // later description rebuilds.
            return currentBuffs.Select(m => m.Item1);
        }

        /// <summary>
        /// Null until GetRandomActions runs. While it is null, UpdateBuffListDescription leaves
        /// randomEffectDesc unchanged.
        /// </summary>
        IOrderedEnumerable<Tuple<Action, string, string>> currentBuffs;
        /// <summary>
        /// Looks up the format string for the buff key in the item_buff table under the current
        /// suffix and fills it with the configured values. For example, IncreaseMaxHP with HPMax 60
        /// is filled with 3. A key with no case leaves the value empty, but a bullet line is still
        /// returned. The result starts with a newline and wraps "* value" in a rich-text color tag
        /// built from the tuple's color.
        /// </summary>
        protected string GetBuffDescription(Tuple<Action, string, string> buff) {
            var buffId = buff.Item2;
            var value = string.Empty;
            switch (buffId) {
                case SupplyBuff.IncreaseMaxHP:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMaxHP), HPMax / 20);
                    break;
                    
                case SupplyBuff.IncreaseStaminaRecoverSpeed_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseStaminaRecoverSpeed_Duration), RollRecoveryBoost, Duration);
                    break;

                case SupplyBuff.IncreaseStaminaRecoverSpeed:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseStaminaRecoverSpeed), RollRecoveryBoost);
                    break;

                case SupplyBuff.IncreaseMaxStamina:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMaxStamina), RollCountMax);
                    break;

                case SupplyBuff.IncreaseMovingSpeedAndAttackSpeed_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMovingSpeedAndAttackSpeed_Duration), MoveSpeedBoost, AttackSpeedBoost, Duration);
                    break;

                case SupplyBuff.IncreaseMovingSpeedAndAttackSpeed:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMovingSpeedAndAttackSpeed), MoveSpeedBoost, AttackSpeedBoost);
                    break;

                case SupplyBuff.IncreaseHP:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseHP), HP);
                    break;

                case SupplyBuff.IncreaseMovingSpeed_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMovingSpeed_Duration), MoveSpeedBoost, Duration);
                    break;

                case SupplyBuff.IncreaseMovingSpeed:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseMovingSpeed), MoveSpeedBoost);
                    break;

                case SupplyBuff.IncreaseAttackSpeed_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseAttackSpeed_Duration), AttackSpeedBoost, Duration);
                    break;

                case SupplyBuff.IncreaseAttackSpeed:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseAttackSpeed), AttackSpeedBoost);
                    break;

                case SupplyBuff.IncreaseBasicAttackDamagePercentage_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseBasicAttackDamagePercentage_Duration), AttackBoost, Duration);
                    break;
                
                case SupplyBuff.DecreaseBasicAttackDamagePercentage_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.DecreaseBasicAttackDamagePercentage_Duration), AttackBoost, Duration);
                    break;

                case SupplyBuff.IncreaseBasicAttackDamagePercentage:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.IncreaseBasicAttackDamagePercentage), AttackBoost);
                    break;

                case SupplyBuff.DecreaseBasicAttackDamagePercentage:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.DecreaseBasicAttackDamagePercentage), AttackBoost);
                    break;

                case SupplyBuff.ElementImmune_Frozen_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Frozen_Duration), Duration);
                    break;

                case SupplyBuff.ElementImmune_Frozen:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Frozen));
                    break;

                case SupplyBuff.ElementImmune_Fire_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Fire_Duration), Duration);
                    break;

                case SupplyBuff.ElementImmune_Fire:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Fire));
                    break;

                case SupplyBuff.ElementImmune_Poison_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Poison_Duration), Duration);
                    break;

                case SupplyBuff.ElementImmune_Poison:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Poison));
                    break;

                case SupplyBuff.ElementImmune_Electricty_Duration:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Electricty_Duration), Duration);
                    break;

                case SupplyBuff.ElementImmune_Electricty:
                    value = string.Format(LocalizeUtil.GetLocalized(SUPPLY_BUFF_TABLE, LocalizeUtil.Suffix, "id", SupplyBuff.ElementImmune_Electricty));
                    break;
            }

            // A '#' is prepended to the stored color, so the color string is expected without one.
            return "\n<color=#" + buff.Item3 + ">* " + value + "</color>";
        }

        /// <summary>
        /// The two optional object parameters let the method serve as a message handler as well as
        /// a direct call.
        /// </summary>
        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        protected void UpdateBuffListDescription(object w = null, object l = null)
        {
            // Starts from the plain Description, adds one line per rolled buff and ends with a
            // line break. It returns before assigning when nothing has been rolled.
            var desc = new StringBuilder();
            desc.Append(Description);
            if(currentBuffs is null) return;
            
            foreach(var buff in currentBuffs) {
                desc.Append(GetBuffDescription(buff));
            }
            desc.AppendLine();
            randomEffectDesc = desc.ToString();
        }

        /// <summary>
        /// Packs an action, its description key and its color into the tuple shape that
        /// GetBuffDescription and currentBuffs use.
        /// </summary>
        private Tuple<Action, string, string> MakeEffect(Action action, string desc, string color = "F8A43C")
        {
            return Tuple.Create(action, desc, color);
        }

        /// <summary>
        /// The immunity list accepts repeated entries of the same element. Each timed grant later
        /// removes one matching entry, the last one found, so overlapping grants of the same
        /// element end one at a time. When Duration is zero or less the entry is never removed.
        /// </summary>
        protected void SetBuffProof(BuffMgr.BuffEnum buff)
        {
            TriggerUnitController.TheBuffMgr.Immune.Add(buff);
            if (Duration <= 0.0f)
                return;

            // LeanTween.value is used only as a timer here; the tweened number is ignored and only
            // the completion callback matters.
            LeanTween.value(0.0f, 1.0f, Duration).setOnComplete(() =>
            {
                var index = TriggerUnitController.TheBuffMgr.Immune.LastIndexOf(buff);
                if (index >= 0)
                    TriggerUnitController.TheBuffMgr.Immune.RemoveAt(index);
            });
            showCD = true;
        }

        /// <summary>
        /// Creates a UnitPropBoost for the collecting unit with the value and a flag saying whether
        /// the boost is timed. The boost takes the item's Icon and is attached under the property
        /// name. A timed boost is removed by its Id after Duration seconds, so other boosts on the
        /// same property stay in place.
        /// </summary>
        protected void ApplyBoost(string prop, float value)
        {
            var b = UnitPropBoost.Create(TriggerUnitController, value, Duration > 0);
            b.Icon = Icon;
            TriggerUnitController.AddProperty(prop, b);

            if (Duration <= 0.0f)
                return;
            showCD = true;
            LeanTween.value(0.0f, 1.0f, Duration).setOnComplete(() =>
            {
                TriggerUnitController.RemoveProperty(prop, b.Id);
            });
        }
    }
}
