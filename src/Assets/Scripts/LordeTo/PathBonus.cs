/*
 * Runs one bonus pickup at a camp. Start picks a route (the inspector value, else the player's
 * choice, else a random one), spawns that route's effect and waits until the local player unit
 * exists. FlashWhite plays a one-shot flash whose end event calls ShowSelection, which opens a
 * three-way relic picker through CreateRelics3in1. Choosing an entry hands the matching item copy
 * to the player and destroys this object. bonusGranted lets the picker open at most once, and
 * SetAsEmpty sets it in advance.
 */
using BehaviorDesigner.Runtime;
using Mivador;
using MoonSharp.Interpreter;
using SCBUI;
using SeldaVan;
using NorviLor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnitSpawn;
using UnityEngine;
using UnityEngine.UI;

namespace LordeTo
{
    public class PathBonus : MonoBehaviour, ISerializedObject
    {
        [SerializeField] ProceduralDungeon.CampRoute predefinedRoute;
        [SerializeField] ParticleSystem weapon;
        [SerializeField] ParticleSystem resource;
        [SerializeField] ParticleSystem ability;
        [SerializeField] Animator flashWhiteAnim;
        [SerializeField] GameObject[] resources;

        /// <summary>
        /// Item instances in the order their options were offered; a selection index reads straight
        /// from this list. Each Show*UI method and CreateRelics3in1 replaces it.
        /// </summary>
        List<GameObject> itemsToChoose;
        /// <summary>
        /// Set by the first CreateRelics3in1 call or by SetAsEmpty; once set, further calls only
        /// give control back to the player.
        /// </summary>
        bool bonusGranted = false;
        GameObject player;
        Func<IEnumerable<Toggle>> showUI;
        bool flashed;

        IEnumerator Start()
        {
            ParticleSystem vfx = null;

            // A default inspector value defers to ProceduralDungeon.Route.PlayerChoice; if that is
            // also default, a random route is drawn below.
            var overrided = (predefinedRoute == default(ProceduralDungeon.CampRoute)) ?
                                                                 ProceduralDungeon.Route.PlayerChoice : predefinedRoute;
            // Skip(1) leaves the first value returned by Enum.GetValues out of the random draw.
            var remainings = Enum.GetValues(typeof(ProceduralDungeon.CampRoute)).Cast<ProceduralDungeon.CampRoute>().Skip(1);
            if (overrided == default(ProceduralDungeon.CampRoute))
            {
                overrided = remainings.ElementAt(UnityEngine.Random.Range(0, remainings.Count()));

                // In the editor the random pick is always replaced by Resource.
                if (Application.isEditor)
                    overrided = ProceduralDungeon.CampRoute.Resource;
            }

            // Routes other than Ability and Resource leave vfx null and showUI unset, so no effect
            // is spawned.
            switch (overrided)
            {
                case ProceduralDungeon.CampRoute.Ability:
                    vfx = ability;
                    showUI = ShowRelicsUI;
                    break;
                case ProceduralDungeon.CampRoute.Resource:
                    vfx = resource;
                    showUI = ShowResourceUI;
                    break;

            }
            
            
            if (vfx)
                Instantiate(vfx, transform).transform.localPosition = Vector3.zero;

            // Falls back to the white-flash prefab from Resources when none is assigned;
            // FlashWhite instantiates it.
            if (!flashWhiteAnim)
                flashWhiteAnim = Resources.Load<Animator>("PathBonus/relic_3in1_01_whiteLight/mask_whiteLight");

            // Polls once per frame until the unit for this client's index exists; CreateRelics3in1
            // needs player to be set.
            do
            {
                player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
                yield return null;
            } while (!player);

            KillBehaviorTreeInParent();
        }

        void KillBehaviorTreeInParent()
        {
            // Only a parent named exactly "pillar" has its BehaviorTree removed; any other parent
            // is left as is.
            if (transform.parent && transform.parent.name.Equals("pillar"))
            {
                var bt = transform.parent.GetComponent<BehaviorTree>();
                if (bt)
                    Destroy(bt);
            }
        }

        IEnumerable<Toggle> ShowRelicsUI()
        {
            List<Toggle> uis = new List<Toggle>(3);
            itemsToChoose = new List<GameObject>(3);
            var skillOptions = player.GetComponent<PlayerAbility>().GetVolatileSkillOptions();
            foreach (var option in skillOptions)
            {
                PassiveSkill_ItemPickUp skill;
                var item = option.Create(out skill);
                if (item)
                {
                    uis.Add(item);
                    // A copy of each offered skill object is kept for selection; an option whose
                    // Create returns no toggle gets neither a toggle nor a copy.
                    itemsToChoose.Add(Instantiate(skill.gameObject));
                }
            }

            return uis;
        }


        IEnumerable<Toggle> ShowResourceUI()
        {
            List<Toggle> uis = new List<Toggle>(3);
            itemsToChoose = new List<GameObject>(3);
            // Every one of the random prefabs is instantiated into itemsToChoose, even when it has
            // no ItemBase or no toggle was made for it.
            foreach (var prefab in resources.TakeRandom(3).ToList()) //choose 3
            {
                var item = prefab.GetComponentInChildren<ItemBase>();
                if (item)
                {
                    var ui = item.CreateInfoPanel("UI/CommonItemDescToggle");
                    if (ui)
                        uis.Add(ui.GetComponent<Toggle>());
                }

                itemsToChoose.Add(Instantiate(prefab));                
            }


            return uis;
        }

        public GameObject CreateRelics3in1(UIRelicSelector.BackgroundMode mode)
        {
            // A second call, or any call after SetAsEmpty, opens nothing and only restores input
            // and player control.
            if (bonusGranted)
            {
                SCBUtility.UnitUtility.EnableInput(true, "Dialog");
                SCBUtility.UnitUtility.EnablePlayer(true);
                return null;
            }
            bonusGranted = true;

            itemsToChoose = new List<GameObject>(3);
            var skillOptions = player.GetComponent<PlayerAbility>().GetVolatileSkillOptions();
            foreach (var option in skillOptions)
            {
                var resource = Resources.Load<PassiveSkill_ItemPickUp>(option.PrefabPath);
                // Copies start inactive and are activated only when chosen.
                var copy = Instantiate(resource.gameObject);
                copy.SetActive(false);

                itemsToChoose.Add(copy);
            }

            var widget = Instantiate(Resources.Load<UIRelicSelector>("UI/Relics3in1"));
            // idx indexes itemsToChoose, which was filled in skillOptions order, the same
            // collection passed to Initialize below; the chosen copy is moved onto the player,
            // activated and picked up.
            widget.OnItemSelected += (idx) =>
            {
                var config = itemsToChoose[idx];
                config.transform.position = player.transform.position;
                config.SetActive(true);

                var pick = player.GetComponentInChildren<ItemPick>();
                if (pick)
                {
                    pick.PickUp(config, -1);
                    pick.ShowDivineLight();
                    AkSoundEngine.PostEvent("Play_UI_complete_2", player);                    
                }

                SCBUtility.UnitUtility.EnableInput(true, "Dialog");
                SCBUtility.UnitUtility.EnablePlayer(true);

                Destroy(gameObject);
            };

            widget.Background = mode;
            // The first child transform is handed to the widget together with the options.
            widget.Initialize(skillOptions, transform.GetChild(0));

            return widget.gameObject;
        }

        public void ShowSelection() => CreateRelics3in1(UIRelicSelector.BackgroundMode.Pillar);

        public void FlashWhite()
        {
            // Guard so the flash, and the picker it triggers, start at most once.
            if (flashed)
                return;
            flashed = true;

            //play animation and flash white in the end
            var vfxIns = Instantiate(flashWhiteAnim, transform);
            vfxIns.transform.localPosition = Vector3.zero;
            // The flash prefab must carry a FlashWhiteEvent; when its Event fires, ShowSelection
            // opens the relic picker.
            vfxIns.GetComponent<SCBUtility.FlashWhiteEvent>().Event.AddListener(ShowSelection);
        }

        public void SetAsEmpty()
        {
            // Marking granted first makes any later CreateRelics3in1 call return null without
            // offering relics.
            bonusGranted = true;

            var interaction = GetComponent<Interaction>();
            if(interaction)
                Destroy(interaction);

            KillBehaviorTreeInParent();
        }
    }
}
