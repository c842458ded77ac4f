/*
 * Two-handed variant of the hammer combo whose charged heavy attack loops. LoopAttack makes the
 * heavy animation loop, and OnComplete keeps it going while Atk is held and the roll controller
 * holds at least 0.5 charge. PostAction starts the looping weapon sound when a heavy attack
 * begins, and roll recovery stays off during it.
 */
using System;
using BehaviorDesigner.Runtime;
using Mivador;
using SCBInput;
using LORVIRAUtility;
using Spine;
using Spine.Unity;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SeldaVan
{
    public class PlayerTwoHandActionGroup : PlayerHammerActionGroup
    {
        private int counter;
        private PlayerRollController rollCtrl;

        protected override void OnActivate(bool active)
        {
            base.OnActivate(active);
            rollCtrl = _uc.GetComponent<PlayerRollController>();
        }

        protected override void OnComplete(TrackEntry entry)
        {
            if (heavyAttack && InputMgr.shared.GetButton("Atk") && rollCtrl.CurRollCount >= 0.5f)
            {
                // Post-increment check: completions with counter 0 and 1 cost nothing; from the
                // third on each costs 0.5 roll charge, and falling below 0.5 drops the held Atk to
                // end the loop.
                if (counter++ > 1) rollCtrl.Decrease(false, 0.5f);
                
                if(rollCtrl.CurRollCount < 0.5f)
                {
                    InputMgr.shared.ClearButtonHold("Atk");
                }
            }
            else
            {
                heavyAttack = false;
                base.OnComplete(entry);
            }

        }

        /// <summary>
        /// Resets the loop counter, reopens completion and starts the loop sound only when the
        /// looping flag changes from off to on.
        /// </summary>
        protected override void PostAction(string actionName)
        {
            var lastLooping = weaponSoundLooping;
            if (heavyAttack)
            {
                counter = 0;
                _IsComplete = false;
                weaponSoundLooping = true;
            }

            if (!lastLooping && weaponSoundLooping)
            {
                AkSoundEngine.PostEvent("Play_Weapon_Bsword_loop",Owner);
            }
            
        }

        protected override bool LoopAttack => true;
        public override bool DisableRollRecovery => heavyAttack;
    }
}
