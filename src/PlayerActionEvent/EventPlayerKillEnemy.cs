/*
 * Triggers the actions when UnitAKillUnitB reports a kill whose damage source is the owning unit
 * and whose victim sits on a layer in EnemyLayers.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class EventPlayerKillEnemy : PassiveSkillMonitorBase
    {
        [Header("Layer组别")] public LayerMask EnemyLayers;

        protected override void OnActive(UnitController uc)
        {
            Share<MessageCenter>.shared.Register(this);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this);
        }

        [OnMessage("UnitAKillUnitB")]
        void OnMsg(object w, object l)
        {
            var udp = w as UnitDamageParam;
            var unit = l as UnitController;

            if (udp == null || unit == null)
                return;

            if (_UC == udp.Source)
            {
                // Layer 8 becomes mask bit 256; the kill counts only if that bit is set in
                // EnemyLayers.
                var checkLayer = (1 << unit.gameObject.layer);

                if ((checkLayer & EnemyLayers) == 0)
                    return;
                TriggerActions();
            }
        }
    }
}
