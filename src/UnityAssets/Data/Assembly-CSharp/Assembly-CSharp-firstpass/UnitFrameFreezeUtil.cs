/*
 * Freezes the whole game for the configured duration when this trigger touches a hit collider on a
 * player layer that belongs to a unit with an action manager.
 */
using UnityEngine;

public class UnitFrameFreezeUtil : MonoBehaviour
{
  [SerializeField]
  private float duration;

  void OnTriggerEnter2D(Collider2D other)
  {
    if (other.gameObject.GetComponent<SeldaVan.UnitHit>() == null)
      return;

    // 只有player和player打到enemy的时候才需要做hit stun
    if (other.gameObject.layer!= LayerMask.NameToLayer("PlayerUnitDefence")
        && other.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
      return;

    var uc = other.GetComponentInParent<SeldaVan.UnitController>();
    if (uc == null || uc.ActionMgr == null)
      return;

    PlayerFrameFreeze.shared.FreezeGame(this.duration);
  }
}
