/*
 * Sets the enabled flag of CameraFollower.active to the enable value once at task start, and does
 * nothing when there is none.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace SeldaVan
{
    public class BDEnableCameraFollower : Action
    {
        public SharedBool enable;
        public override void OnStart()
        {
            if (CameraFollower.active)
                CameraFollower.active.enabled = enable.Value;
        }
    }
}
