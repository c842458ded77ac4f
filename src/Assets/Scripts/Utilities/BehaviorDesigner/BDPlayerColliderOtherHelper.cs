/*
 * Each physics step, tests a circle slightly ahead of the unit's movement for solid colliders that
 * belong to no unit and are outside the programmable-obstacle layer, and sets CollideWithOthers
 * when it finds one; LateUpdate clears the flag every frame.
 */
using UnityEngine;

[RequireComponent(typeof(SeldaVan.UnitController))]
public class BDPlayerColliderOtherHelper : MonoBehaviour
{
  public bool CollideWithOthers = false;

  void OnEnable()
  {
    CollideWithOthers = false;
  }

  void FixedUpdate()
  {
    // only test player
    var uc = GetComponent<SeldaVan.UnitController>();
    // Shifting the circle 0.1 along the movement direction probes where the unit is heading.
    var posDelta = uc.UnitMovementDirection * 0.1f;
    var thisCollider2D = uc.GetComponent<CircleCollider2D>();
    var center = uc.transform.position + (Vector3)thisCollider2D.offset + posDelta;
    var characters = Physics2D.OverlapCircleAll(center, thisCollider2D.radius);
    foreach (var v in characters)
    {
      if (v.isTrigger) { continue; }
      if (v == thisCollider2D) { continue; }
      var suc = v.transform.GetComponentInParent<SeldaVan.UnitController>();
      if (suc != null) { continue; }

      if (v.gameObject.layer != SeldaVan.UnitController.ProgrammableObstacleLayer)
      {
        CollideWithOthers = true;
      }
    }
  }

  void LateUpdate()
  {
    CollideWithOthers = false;
  }
}
