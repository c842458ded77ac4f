/*
 * Behavior Designer action that records the player's safe position on start. The
 * PlayerProgrammableObstacle is searched under InitTest.Player first, then under
 * CameraFollower.active, and cached, so later runs skip the search; if neither holds one, nothing
 * is recorded.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("Decrease player's roll count")]
    public class BdPlayerRcordRevivePosition : BehaviorDesigner.Runtime.Tasks.Action
    {
        private PlayerProgrammableObstacle _prc;

        public override void OnStart()
        {
            if (!_prc && InitTest.Player)
            {
                _prc = InitTest.Player.GetComponentInChildren<PlayerProgrammableObstacle>();
            }

            if (!_prc && CameraFollower.active)
            {
                _prc = CameraFollower.active.GetComponentInChildren<PlayerProgrammableObstacle>();
            }

            if (_prc)
            {
                _prc.RecordSafePosition();
            }
        }
    }
}
