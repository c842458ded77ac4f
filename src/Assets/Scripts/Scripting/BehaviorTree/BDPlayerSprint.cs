/*
 * Behavior Designer action that holds the player's roll window open for a countdown and turns it
 * into a sprint when Atk is pressed with a qualifying weapon. duration counts down from
 * NormalRollDuration, or a shorter value from SetDuration, and the task succeeds when it runs out
 * or the sprint fires. ReadyToResprint and SetDuration let BDPlayerSprintAgain chain a new sprint,
 * and OnReset restores the countdown. With DoEndAction set, the task instead succeeds at once and
 * OnEnd hides the line effect and turns the ghost trail off.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using NorviLor;
using Spine.Unity.Modules;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    public class BDPlayerSprint : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedFloat NormalRollDuration = 0.333f;
        public SharedFloat ExtraMoveDuration = 0.2f;
        public SharedFloat Range = 1f;

        public SharedBool IsSprintTriggerd;

        float duration;
        float total_duration;

        UnitController uc;

        bool triggered;

        /// <summary>
        /// Shared by every instance; loaded and created hidden by whichever instance wakes first.
        /// </summary>
        static GameObject line;

        public bool ReadyToResprint
        {
            get
            {
                // True in the last tenth of the window; with total_duration 0.333 that is once
                // duration drops below 0.0333.
                return duration < total_duration * 0.1f;
            }
        }

        public float Duration
        {
            get
            {
                return duration;
            }
        }

        /// <summary>
        /// Static, so all sprint tasks read the same set of categories.
        /// </summary>
        public static HashSet<string> WeaponCategories = new HashSet<string>();

        public bool CheckWeaponCategories(string weapon_category)
        {
            // Two-handed categories also need SingleHandSword: with only Hammer in the set, Hammer
            // fails; with Hammer and SingleHandSword, it passes. Any other name just has to be in
            // the set.
            switch(weapon_category)
            {
                case "SingleHandSword":
                case "Foot":
                    return WeaponCategories.Contains(weapon_category);
                case "TwoHandSword":
                case "Hammer":
                    if(WeaponCategories.Contains(weapon_category))
                    {
                        return WeaponCategories.Contains("SingleHandSword");
                    }
                    break;
                default:
                    return WeaponCategories.Contains(weapon_category);
            }
            return false;
        }

        public static event System.Action OnPlayerSprint;

        public override void OnAwake()
        {
            if(line == null)
            {
                var lineRes = Resources.Load<GameObject>("VisualEffect/SprintLine");
                if(lineRes)
                {
                    line = GameObject.Instantiate(lineRes);
                    line.SetActive(false);
                }
            }
        }

        public override void OnStart()
        {
            OnReset();
            uc = GetComponent<UnitController>();
            if (IsSprintTriggerd != null)
            { 
                IsSprintTriggerd.Value = false;
            }

        }

        public bool DoEndAction;

        public override TaskStatus OnUpdate()
        {
            if (DoEndAction)
            {
                // Marking triggered lets OnEnd turn the ghost trail off.
                triggered = true;
                return TaskStatus.Success;
            }

            var weapon = uc.Weapons.CurWeapon();
            if (!triggered 
                && CheckWeaponCategories(weapon.CategoryName)
                && SCBInput.InputMgr.shared.GetButtonDown("Atk"))
            {
                var direction = new Vector2(SCBInput.InputMgr.shared.Horizontal, SCBInput.InputMgr.shared.Vertical);

                if (IsSprintTriggerd != null)
                {
                    IsSprintTriggerd.Value = true;
                }
                Sprint();
                if(OnPlayerSprint != null)
                {
                    OnPlayerSprint();
                }
                // Zeroing duration after Sprint makes ReadyToResprint true straight away.
                duration = 0f;
                return TaskStatus.Success;
            }
            

            // Without a sprint, the window just counts down and succeeds once it is spent.
            duration -= Time.deltaTime;
            if(duration <= 0)
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }

        public override void OnEnd()
        {
            if (DoEndAction)
            {
                if (line)
                {
                    line.SetActive(false);
                }
                if (triggered)
                {
                    EnableGhost(false);
                }
            }
        }

        private void Sprint()
        {
            triggered = true;

            duration += ExtraMoveDuration.Value;

            EnableGhost(true);

            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("PLAYER_SPRINT");
        }

        public override void OnReset()
        {
            triggered = false;
            duration = NormalRollDuration.Value;
            total_duration = duration;
        }

        public void SetDuration(float time)
        {
            // Example: NormalRollDuration 0.333 and time 0.1 give a 0.233 window, and
            // ReadyToResprint then uses 0.0233 as its threshold.
            total_duration = NormalRollDuration.Value - time;
            duration = total_duration;
        }

        private void EnableGhost(bool enabled)
        {
            // Looked up on each call, so a missing SkeletonGhost just leaves the trail unchanged.
            var ghost = uc.GetComponentInChildren<SkeletonGhost>();
            if(ghost)
            {
                ghost.ghostingEnabled = enabled;
            }
        }
    }
}
