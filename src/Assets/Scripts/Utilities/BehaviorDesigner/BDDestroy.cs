/*
 * Behavior Designer action that destroys the shared Behavior object on start.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class BDDestroy : Action {
  public SharedObject Behavior;

  public override void OnStart() {
    UnityEngine.Object.Destroy(Behavior.Value);
  }
}
