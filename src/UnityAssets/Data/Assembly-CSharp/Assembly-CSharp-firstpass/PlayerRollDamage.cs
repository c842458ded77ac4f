/*
 * Turns on a roll hit trigger only when the owning unit's ROLL_DAMAGE property is at least 1.
 * EnableDamage simulates the body while a 0.03 s ease runs, and the ease's finish callback
 * switches it off. Each enemy hitbox entered while the trigger is on shows the passive skill at
 * the enemy's position.
 */
using SCB;
using NorviLor;
using SeldaVan;
using UnityEngine;

public class PlayerRollDamage : MonoBehaviour
{
  SCBEase _ease = new SCBEase();
  IPassiveSkill _ps;
  UnitController _uc;
  Rigidbody2D _body;

  void Start()
  {
    _ps = GetComponent<IPassiveSkill>();
    _uc = GetComponentInParent<UnitController>();
    _body = GetComponent<Rigidbody2D>();
    _body.simulated = false;
    if (_uc == null || _body == null)
    {
      Destroy(this);
    }

    _ease.OnFinish += () => {
      if (_body)
      {
        _body.simulated = false;
      }
    };
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (other.gameObject.layer != LayerMask.NameToLayer("EnemyUnitDefence")
      && other.gameObject.layer != LayerMask.NameToLayer("EnemyUnit"))
      return;

    if (other.GetComponent<UnitHit>() == null) { return; }

    if (_ps != null)
    {
      _ps.Show(other.gameObject.transform.position);
    }
  }

  public void EnableDamage(bool enabled)
  {
    // Cancelling first restarts the window on repeated calls.
    _ease.Cancel();
    if (enabled)
    {
      _body.simulated = _uc.GetUnitProperty("ROLL_DAMAGE", 0) >= 1;
      _ease.StartEasing(duration: 0.03f, ease: SCBEase.EaseType.linear);
    }
    else
    {
      _body.simulated = false;
    }
  }
}
