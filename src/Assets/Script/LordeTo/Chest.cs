/*
 * Runs a chest: entering its trigger sets the behavior tree's enter flag and the room camera size.
 * Picking it up sets the tree's open flag and broadcasts OPEN_CHEST, after an optional gold morph
 * animation. OnGenerateItem creates up to ExtraCount + 1 items, parks them at zero scale with an
 * effect on each spawn point, and CoThrowItemsOut makes them follow the spawn bones while the
 * chest animation plays, then releases them. The static ExtraCount and GoldMorph apply to every
 * chest at once.
 */
using Mivador;
using LordeTo;
using SeldaVan;
using NorviLor;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordeTo
{
    public class Chest : MonoBehaviour, IItemPickUp, IMapMark, ISerializedObject
    {
        /// <summary>
        /// Copied into PickUpPriority in Awake; OnPickUp later drops PickUpPriority to -1.
        /// </summary>
        public int ItemPickUpPriority = 100;
        public bool Golden;
        public float CameraSize = 2f;

        /// <summary>
        /// When empty, Generate asks for a weapon of Grade; otherwise it generates the object for
        /// this key.
        /// </summary>
        public string ChestKey;
        public bool KeepItemLayer;
        /// <summary>
        /// Index i holds item i and its effect, and the length caps the item count.
        /// </summary>
        public Transform[] SpawnPositions;
        public GameObject ChestEffect;
        public bool Opened { get; private set; }
        public WeaponGradeEnum Grade = WeaponGradeEnum.BLUE;

        public UnitController TriggerUnitController { get; set; }
        [SerializeField] private Sprite icon;
        public Sprite Icon => icon;
        public bool Available => !Opened;
        public bool ShowAlways => false;
        public Renderer Renderer => null;
        public int PickUpPriority { get; protected set; }

        /// <summary>
        /// In the iron set, closed and shine use the same animation.
        /// </summary>
        const string anim_closed = "chest_iron_standby";
        const string anim_shine = "chest_iron_standby";
        const string anim_open = "chest_iron";
        const string anim_empty = "chest_iron_opened";

        const string gold_closed = "chest_standby";
        const string gold_shine = "chest_shine";
        const string gold_open = "chest_blue";
        const string gold_empty = "chest_opened";

        /// <summary>
        /// Extra items beyond the first. With ExtraCount 2 and two spawn positions, min(3, 2) gives
        /// 2 items.
        /// </summary>
        public static int ExtraCount { get; set; }
        /// <summary>
        /// When set, a chest that is not Golden, or was marked wooden, plays the gold morph before
        /// it opens.
        /// </summary>
        public static bool GoldMorph { get; set; }

        public static event Action OnMorphed;
        public static event Action OnExtraItem;

        /// <summary>
        /// Maps each thrown item to its effect. It is non-empty only while an opening is in
        /// progress, and it is cleared at the end of CoThrowItemsOut.
        /// </summary>
        protected Dictionary<GameObject, GameObject> itemFxMap;
        /// <summary>
        /// Scale of each item before it was zeroed, by spawn index; CoThrowItemsOut restores it.
        /// </summary>
        private Vector3[] initialScales;
        private GameObject[] generatedItems;
        private Interaction interaction;
        /// <summary>
        /// Set by ApplyAnimVariables(false). It lets the morph run even on a Golden chest.
        /// </summary>
        private bool wooden;

        private void Awake()
        {
            PickUpPriority = ItemPickUpPriority;

            itemFxMap = new Dictionary<GameObject, GameObject>();
            // Each spawn point that has a SkeletonUtilityBone gets a BoneFollower for the
            // same-named bone instead, local scale included, so its transform follows this chest's
            // skeleton.
            foreach (var bone in SpawnPositions)
            {
                var bn = bone.GetComponent<SkeletonUtilityBone>();
                if (bn)
                {
                    GameObject.Destroy(bn);
                    var follow = bone.gameObject.AddComponent<BoneFollower>();
                    follow.boneName = bone.name;
                    follow.followLocalScale = true;
                    follow.SkeletonRenderer = GetComponent<SkeletonRenderer>();
                }
            }
            interaction = GetComponentInParent<Interaction>();
            initialScales = new Vector3[SpawnPositions.Length];
        }

        private void Start()
        {
            MiniMap.AddMark(this, GetComponentInParent<Area>());

        }

        private void OnDisable()
        {
            if (itemFxMap.Count > 0)
            {
                OnChestOpen();
            }
        }
        public void ToggleInteraction(bool canOpen)
        {
            // Interaction comes from the parent in Awake; while Disabled, OnTriggerEnter2D ignores
            // contacts.
            if (interaction)
            {
                interaction.Disabled = !canOpen;
            }
        }
        #region IPickup
        public bool ShowSfx => false;
        public bool Equippable => false;
        public bool DestroyAfterPickup => false;
        public HighlightMode HighlightMode => HighlightMode.FilledOnly;
        #endregion
        /// <summary>
        /// Builds the chest item key from the layout's ChestIndex, padded to two digits. For
        /// example, golden with index 3 gives GoldenChestL03; with no Config the index is 1, so a
        /// plain chest gives MiniChestL01.
        /// </summary>
        public static string FormatKey(bool golden)
        {
            var gl = golden ? "Golden" : "Mini";
            var ch = string.Format("L{0:D2}", ProceduralDungeon.LayoutMgr.Config ? ProceduralDungeon.LayoutMgr.Config.ChestIndex : 1);
            return string.Format("{0}Chest{1}", gl, ch);
        }

        public void OnConsume() { }
        /// <summary>
        /// Nothing but the priority change happens without a BehaviorTree. The morph path switches
        /// the tree's animation names to the gold set first, and defers sendMsg until the morph
        /// animation raises its replace event.
        /// </summary>
        public void OnPickUp()
        {
            var bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            if (bt != null)
            {
                Action sendMsg = () =>
                {
                    var vr = bt.GetVariable("open");
                    if (vr != null)
                    {
                        vr.SetValue(true);
                    }
                    Share<MessageCenter>.shared.SendMessage("OPEN_CHEST", this);
                };
                var mr = GetComponent<MeshRenderer>();
                if (GoldMorph && (!Golden || wooden) && mr && mr.enabled)
                {
                    SetAnimVariables(bt, true);
                    StartCoroutine(CoMorphGoldenChest(sendMsg));
                }
                else
                {
                    sendMsg();
                }
            }
            PickUpPriority = -1;
        }
        /// <summary>
        /// Plays the morph prefab as a child at the chest's origin. Its replace event triggers the
        /// open callback, and the morph object destroys itself when the animation completes. It
        /// draws one sorting order above the chest on the same layer.
        /// </summary>
        IEnumerator CoMorphGoldenChest(Action callback)
        {
            var morphPrefab = Resources.Load<SkeletonAnimation>("Misc/GoldChestMorph");
            var spine = Instantiate(morphPrefab, transform);
            spine.transform.localScale = Vector3.one;
            spine.transform.localPosition = Vector3.zero;
            OnMorphed?.Invoke();

            yield return null;

            var track = spine.AnimationState.SetAnimation(0, "change", false);
            track.Event += (TrackEntry trackEntry, global::Spine.Event e) =>
            {
                if (e.Data.Name.Equals("replace"))
                {
                    callback.Invoke();
                }
            };
            track.Complete += delegate (TrackEntry entry)
            {
                Destroy(spine.gameObject);
            };

            var chestRenderer = GetComponent<Renderer>();
            var morphRenderer = spine.GetComponent<Renderer>();
            if (chestRenderer && morphRenderer)
            {
                morphRenderer.sortingLayerID = chestRenderer.sortingLayerID;
                morphRenderer.sortingOrder = chestRenderer.sortingOrder + 1;
            }
        }
        /// <summary>
        /// Only PlayerUnit contacts set the tree's enter flag and widen the room camera to
        /// CameraSize.
        /// </summary>
        public void OnTriggerEnter2D(Collider2D other)
        {
            if (interaction && interaction.Disabled)
            {
                return;
            }
            if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit"))
            {
                var bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
                if (bt != null)
                {
                    var vr = bt.GetVariable("enter");
                    if (vr != null)
                    {
                        vr.SetValue(true);
                    }
                }
                SetCameraSize(CameraSize);
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            // Keeps the camera while items are being thrown; CoThrowItemsOut resets it to 3 itself
            // when done.
            if (itemFxMap.Count == 0)
            {
                if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit"))
                {
                    SetCameraSize(3f);
                }
            }
        }
        /// <summary>
        /// Has no effect when the chest is not inside a Room.
        /// </summary>
        void SetCameraSize(float size)
        {
            var room = GetComponentInParent<Room>();
            if (room)
            {
                room.CameraSize = size;
            }
        }
        public void OnDropOff() { }

        /// <summary>
        /// Checks every frame; once any mapped item is destroyed or inactive, it destroys that
        /// item's effect and ends after the current pass.
        /// </summary>
        IEnumerator CoPickup()
        {
            var loop = true;
            do
            {
                yield return null;
                foreach (var it in itemFxMap)
                {
                    var gonjiam = it.Key == null || !it.Key.activeInHierarchy;
                    if (gonjiam)
                    {
                        if (it.Value != null)
                        {
                            Destroy(it.Value);
                        }
                        loop = false;
                    }
                }
            } while (loop);
        }

        /// <summary>
        /// After 1.5 seconds, turns on every Collider2D of the items the map holds at that moment.
        /// </summary>
        IEnumerator CoEnableWeapon()
        {
            yield return new WaitForSeconds(1.5f);
            foreach (var item in itemFxMap.Keys)
            {
                var colliders = item.GetComponentsInChildren<Collider2D>();
                if (colliders != null)
                {
                    foreach (var col in colliders)
                    {
                        col.enabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// Marks the chest opened even when there are no spawn points. Slots whose Generate call
        /// returned null stay empty and get no effect. The sound event is Play_IN_JBX for golden
        /// chests and Play_IN_MBX otherwise.
        /// </summary>
        public void OnGenerateItem()
        {
            var baserenderer = GetComponent<Renderer>();
            Opened = true;

            if (SpawnPositions.Length == 0)
            {
                Debug.LogError("Chest has no spawn points!");
                return;
            }
            // Sized to all spawn points, not max, so slots past max stay null.
            generatedItems = new GameObject[SpawnPositions.Length];

            var max = Mathf.Min(ExtraCount + 1, SpawnPositions.Length);
            for (int i = 0; i < max; i++)
            {
                var item = Generate(baserenderer.sortingOrder);
                if (item == null) continue;
                generatedItems[i] = item;
                initialScales[i] = item.transform.localScale;
                item.transform.localPosition = Vector3.zero;
                // Zero scale hides the item until CoThrowItemsOut moves it onto its spawn bone.
                item.transform.localScale = Vector3.zero;
                var fx = CreateFx(baserenderer.sortingOrder, i);
                itemFxMap.Add(item, fx);
            }

            if (ExtraCount > 0)
            {
                OnExtraItem?.Invoke();
            }
            StartCoroutine(CoThrowItemsOut(max));
            AkSoundEngine.PostEvent(string.Format("Play_IN_{0}BX", Golden ? 'J' : 'M'), gameObject);
        }
        public void OnChestOpen() { }

        /// <summary>
        /// Waits 0.1 seconds, then, while track 0 of the chest skeleton is playing, snaps item i to
        /// spawn i every frame. The item is scaled by the bone's local y scale over the chest's
        /// world y scale: 0.5 over 2 gives 0.25. Without a skeleton or a current track it goes
        /// straight to release.
        /// </summary>
        public IEnumerator CoThrowItemsOut(int count)
        {
            yield return new WaitForSeconds(0.1f);
            var anim = GetComponent<SkeletonAnimation>();
            if (anim)
            {
                var track = anim.AnimationState.GetCurrent(0);
                if (track != null)
                {
                    while (!track.IsComplete)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            if (!generatedItems[i]) continue;
                            var itemTransform = generatedItems[i].transform;
                            itemTransform.position = SpawnPositions[i].position;
                            itemTransform.localScale = Vector3.one * (SpawnPositions[i].localScale.y / transform.lossyScale.y);
                        }
                        yield return null;
                    }
                }
            }
            // Release: destroys the effects and re-enables the item colliders. This can happen
            // before the 1.5-second CoEnableWeapon does.
            foreach (KeyValuePair<GameObject, GameObject> p in itemFxMap)
            {
                GameObject.Destroy(p.Value);
                if (p.Key)
                {
                    try
                    {
                        var colliders = p.Key.GetComponentsInChildren<Collider2D>();
                        if (colliders != null)
                        {
                            foreach (var col in colliders)
                            {
                                col.enabled = true;
                            }
                        }
                    }
                    catch { }
                }
            }
            // Disables all behavior trees on the chest, so it no longer reacts once emptied.
            foreach (var t in GetComponents<BehaviorDesigner.Runtime.BehaviorTree>())
            {
                t.enabled = false;
            }
            foreach (var spawn in SpawnPositions)
            {
                spawn.DetachChildren();
            }
            // Puts back the scales saved in OnGenerateItem, which the bone-driven scaling had
            // overwritten.
            for (int i = 0; i < generatedItems.Length; i++)
            {
                var go = generatedItems[i];
                if (go)
                {
                    go.transform.localScale = initialScales[i];
                }
            }
            itemFxMap.Clear();
            SetCameraSize(3f);
        }
        /// <summary>
        /// Swaps in the ChestBehavior external tree from Resources and sets its animation names.
        /// wooden is set even when the chest has no tree.
        /// </summary>
        public void ApplyAnimVariables(bool gold)
        {
            var tree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            if (tree)
            {
                tree.ExternalBehavior = Resources.Load<BehaviorDesigner.Runtime.ExternalBehavior>("Data/ChestBehavior");
                SetAnimVariables(tree, gold);
            }
            wooden = !gold;
        }
        /// <summary>
        /// keys and anims pair by index: open, empty, shine, then closed.
        /// </summary>
        private void SetAnimVariables(BehaviorDesigner.Runtime.BehaviorTree tree, bool gold)
        {
            var keys = new[] { "anim_open", "anim_empty", "anim_shine", "anim_closed" };
            var anims = gold ?
                new[] { gold_open, gold_empty, gold_shine, gold_closed } :
                new[] { anim_open, anim_empty, anim_shine, anim_closed };
            for (var i = 0; i < keys.Length; ++i)
            {
                tree.SetVariableValue(keys[i], anims[i]);
            }
        }
        /// <summary>
        /// Places the effect at spawn point idx and divides its scale by the chest's world x scale.
        /// Each child renderer's order is offset by the chest's order, so the effect keeps its
        /// internal layering above the chest.
        /// </summary>
        private GameObject CreateFx(int sortingOrder, int idx)
        {
            var fx = Instantiate(ChestEffect);
            fx.transform.SetParent(SpawnPositions[idx]);
            fx.transform.localPosition = Vector3.zero;
            fx.transform.localScale = Vector3.one / transform.lossyScale.x;
            try
            {
                var renderers = fx.GetComponentsInChildren<Renderer>();
                if (renderers != null)
                {
                    foreach (var renderer in renderers)
                    {
                        renderer.sortingOrder += sortingOrder;
                    }
                }
            }
            catch { }
            return fx;
        }

        /// <summary>
        /// Returns null both when generation fails and when the item's ChestOpenConfig sets
        /// NoChestOpenEffect. In the second case the item is left at the chest's position without
        /// being thrown, gets no effect, and is not tracked.
        /// </summary>
        private GameObject Generate(int sortingOrder)
        {
            var insOb = string.IsNullOrEmpty(ChestKey) ?
                WeaponDataProviderMgr.shared.GenerateWeapon(Grade) :
                WeaponDataProviderMgr.shared.GenerateGameObject(ChestKey);
            if (!insOb)
            {
                Debug.LogError(string.Format("failed to generate item from chest: key={0} graed={1}", ChestKey, Grade));
                return null;
            }
            var w = insOb.GetComponent<WeaponBase>();
            if (w != null)
            {
                WeaponDataProviderMgr.shared.usedWeapon.Add(w.WeaponTitle, 1);
            }
            // Disables this chest's own trigger colliders, not the item's, so it stops taking
            // trigger contacts after opening.
            var colliders = GetComponentsInChildren<Collider2D>();
            if (colliders != null)
            {
                foreach (var col in colliders)
                {
                    if (col.isTrigger)
                    {
                        col.enabled = false;
                    }
                }
            }
            var cfg = insOb.GetComponent<ChestOpenConfig>();
            if (cfg != null && cfg.NoChestOpenEffect)
            {
                insOb.transform.position = transform.position;
                insOb.transform.localScale = Vector3.one / transform.localScale.x;
                return null;
            }
            else
            {
                // Item colliders stay off until CoEnableWeapon or the end of CoThrowItemsOut,
                // whichever comes first.
                foreach (var col in insOb.GetComponentsInChildren<Collider2D>())
                {
                    col.enabled = false;
                }
                StartCoroutine(CoEnableWeapon());
            }
            CoroutineUtil.shared.StartCoroutine(CoPickup());
            if (!KeepItemLayer)
            {
                SortOrder(insOb, sortingOrder);
            }
            return insOb;
        }
        /// <summary>
        /// Moves every renderer to the Unit layer, above the chest: MeshRenderers get +2 and others
        /// +3. For a chest at order 10, that gives 12 and 13.
        /// </summary>
        public static void SortOrder(GameObject item, int sortingOrder)
        {
            var renderers = item.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers)
            {
                try
                {
                    renderer.sortingLayerName = "Unit";
                    renderer.sortingOrder = sortingOrder + (renderer is MeshRenderer ? 2 : 3);
                }
                catch { }
            }
        }
        public bool Highlight(bool focus) { return true; }
        /// <summary>
        /// Shows a chest as already opened. Opened is set, the Interaction on this object is
        /// removed (the local hides the field), the tree is disabled, trigger colliders are
        /// destroyed, and the empty animation is applied.
        /// </summary>
        public void SetAsEmpty()
        {
            Opened = true;
            var interaction = GetComponent<Interaction>();
            if (interaction)
            {
                Destroy(interaction);
            }
            var tree = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            if (tree)
            {
                tree.enabled = false;
            }
            foreach (var triggerCollider in GetComponents<Collider2D>().Where(m => m.isTrigger))
            {
                Destroy(triggerCollider);
            }
            CoroutineUtil.shared.StartCoroutine(CoSetEmpty());
        }
        /// <summary>
        /// Ends at once without a SkeletonAnimation, otherwise waits frame by frame for its
        /// AnimationState. The empty animation is chosen by Golden, not by wooden.
        /// </summary>
        IEnumerator CoSetEmpty()
        {
            var anim = GetComponent<SkeletonAnimation>();
            while (!anim)
            {
                yield break;
            }
            while (anim.AnimationState == null)
            {
                yield return null;
            }
            anim.AnimationName = Golden ? gold_empty : anim_empty;
        }
    }

}
