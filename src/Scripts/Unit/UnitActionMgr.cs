/*
 * Keeps a unit's set of action groups and tracks which one is active. In Awake, each configured
 * item's group class is created by reflection, given the item's animations plus the shared ones
 * and the Spine skeletons, and initialised; item 0 is then activated. Update feeds the active
 * group's CheckInput every frame. Switching groups deactivates the old one before activating the
 * new one.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Mivador;

namespace SeldaVan
{
    public class UnitActionMgr : MonoBehaviour {
        public SkeletonAnimation SpineAnim;

        public List<SkeletonAnimation> ListSpineAnimAssociated = new List<SkeletonAnimation> ();
        public List<SkeletonAnimation> ListSpineAnimAssociatedDetachOwner = new List<SkeletonAnimation> ();

        public List<UnitSpineAnimScriptObject> ListAnimsShared = new List<UnitSpineAnimScriptObject>();
        public List<UnitActionMgrItem> AllActionCategories = new List<UnitActionMgrItem>();
        /// <summary>
        /// Null until an activation succeeds; ActiveActionCategory then returns its group, or null.
        /// </summary>
        UnitActionMgrItem ActiveActionMgrItem;

        public IUnitActionGroup ActiveActionCategory {
            get {
                if (ActiveActionMgrItem == null || ActiveActionMgrItem.actionGroup == null)
                    return null;
                return ActiveActionMgrItem.actionGroup;
            }
        }

        void Awake()
        {
            SpineAnim = SpineAnim ?? GetComponentInChildren<SkeletonAnimation>();
            foreach (var item in AllActionCategories) {
                if (!string.IsNullOrEmpty(item.ActionGroupClassName)) {
                    // The class name is resolved inside the SeldaVan namespace; a name that fails
                    // to resolve, or a type that is not an IUnitActionGroup, leaves the item
                    // without a group.
                    var idGroupClass = Type.GetType("SeldaVan." + item.ActionGroupClassName);
                    if (idGroupClass != null) {
                        var group = System.Activator.CreateInstance( idGroupClass ) as IUnitActionGroup;
                        if (group != null ) {
                            // Shared animations are appended to each created group's own list, so
                            // both sets reach Init.
                            if (ListAnimsShared.Count > 0) item.ListAnims.AddRange(ListAnimsShared);

                            item.actionGroup = group;
                            var init = new IUnitActionGroupInit();
                            init.anims = item.ListAnims;
                            init.spineAnim = SpineAnim;
                            init.listSpineAnimAssociated = ListSpineAnimAssociated;
                            init.listSpineAnimAssociatedDetachOwner = ListSpineAnimAssociatedDetachOwner;
                            init.D2O = item.CustomDirection2Orientation;

                            group.Owner = this.gameObject;
                            group.Init( init );
                        }
                    }
                }
            }
            // With no items this does nothing and ActiveActionCategory stays null; if item 0 has
            // no group, it becomes active but there is no group to activate.
            ActivateActionCategory(0);
        }

        void Update() {
            if (ActiveActionMgrItem == null || ActiveActionMgrItem.actionGroup == null)
                return;

            // Only the active group receives input each frame.
            ActiveActionMgrItem.actionGroup.CheckInput(Time.deltaTime);
        }

        public void ActivateActionCategory(string actionCategoryClassName) {
            // An unknown class name gives FindIndex -1, which the int overload rejects, so the
            // active group stays unchanged.
            ActivateActionCategory(AllActionCategories.FindIndex(m => m.ActionGroupClassName == actionCategoryClassName));
        }

        public void ActivateActionCategoryByWeapon(string weaponCategoryName) {
            int idx = AllActionCategories.FindIndex(m => m.WeapoonCategoryName == weaponCategoryName);
            if (idx >= 0)
                ActivateActionCategory(idx);
        }

        public void ActivateActionCategory(int index) {
            // Out-of-range indexes leave the current group active.
            if (index < 0 || index >= AllActionCategories.Count)
                return;
            // Re-activating the current index deactivates its group and then activates it again.
            if (ActiveActionMgrItem != null && ActiveActionMgrItem.actionGroup != null) {
                ActiveActionMgrItem.actionGroup.Activate(false);
            }

            ActiveActionMgrItem = AllActionCategories[index];
            if (ActiveActionMgrItem != null && ActiveActionMgrItem.actionGroup != null) {
                ActiveActionMgrItem.actionGroup.Activate(true);
            }
        }

        public bool HasAnimation(string animation) {
            return ActiveActionMgrItem.actionGroup.HasAnimation(animation);
        }

        /// <summary>
        /// The query is lazy, so it reflects the list at the time it is enumerated, and it yields
        /// null for items whose group was not created.
        /// </summary>
        public IEnumerable<IUnitActionGroup> FindAllAcionGroups( string weaponCategory ) {
            return AllActionCategories.Where(m=>m.WeapoonCategoryName.Equals(weaponCategory))
                .Select(m=>m.actionGroup);
        }
    }

    [Serializable]
    public class UnitActionMgrItem {
        public string ActionGroupClassName;
        public string WeapoonCategoryName;
        public List<UnitSpineAnimScriptObject> ListAnims = new List<UnitSpineAnimScriptObject>();
        [HideInInspector]
        public IUnitActionGroup actionGroup;

        [Header(" Convert unit direction (angle in degree) to orientation ( such as UP DOWN UPLEFT)")]
        public SODirection2Orientation CustomDirection2Orientation ;
    }
}
