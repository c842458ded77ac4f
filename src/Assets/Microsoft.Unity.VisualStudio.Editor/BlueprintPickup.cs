/*
 * Records OtherId in the player's blueprint set on first collection and broadcasts pickup or
 * unlock messages; the unlock payload is the id's cover-flow name.
 */
using System;
using Mivador;
using UnityEngine;
using UnityEngine.Serialization;

namespace NorviLor
{
    /// <summary>
    /// UI图鉴
    /// </summary>
    public class BlueprintPickup : ItemBase
    {
        public const string PickupMessage = "Player_Pickup_Blueprint";
        public const string UnlockMessage = "Player_Unlock_Blueprint";
        public static bool Prohibited => true;

        public int OtherId { get; set; }

        protected override bool ShowCountTip { get { return false; } }

        public string CoverFlowName => FormatCoverFlowName(OtherId);

        public override void OnPickUp()
        {
            // Ids of zero or below, or ones already owned, are skipped, so the message fires once
            // per blueprint; base pickup handling runs either way.
            if (OtherId > 0 && !SeldaVan.PlayerAbility.Blueprints.Contains(OtherId))
            {
                SeldaVan.PlayerAbility.Blueprints.Add(OtherId);
                MessageCenter.shared.SendMessage(PickupMessage, this, null);
            }
            base.OnPickUp();
        }

        /// <summary>
        /// For example, id 12 gives "B12".
        /// </summary>
        static string FormatCoverFlowName(int id) => $"B{id}";
        public static void SendUnlockMessage(int id) => MessageCenter.shared.SendMessage(UnlockMessage, FormatCoverFlowName(id), null);
    }
}
