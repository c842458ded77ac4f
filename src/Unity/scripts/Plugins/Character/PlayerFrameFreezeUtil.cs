/*
 * When this collider touches a UnitHit on an enemy layer whose parent UnitController has an
 * ActionMgr, freezes the whole game. The length is the current weapon's freeze duration, with
 * forced unpause at the end.
 */
using UnityEngine;
using SeldaVan;

public class PlayerFrameFreezeUtil : MonoBehaviour {
  public PlayerFrameFreeze PFF;
  private UnitController _uc;

  void Awake() {
    _uc = GetComponentInParent<UnitController> ();
  }

  void OnTriggerEnter2D(Collider2D other) {
    UnitHit target = other.gameObject.GetComponent<UnitHit> ();
    if (target == null)
      return;
    if (other.gameObject.layer != LayerMask.NameToLayer ("EnemyUnitDefence") && other.gameObject.layer != LayerMask.NameToLayer ("EnemyUnit")) {
      return;
    }
    UnitController enemy = other.GetComponentInParent<UnitController> ();
    if (enemy == null || enemy.ActionMgr == null) {
      return;
    }
    float duration = this.PFF.CurrentFreezeDuration (target);
    this.PFF.FreezeGame(duration, false, true);
  }
}
