/*
 * Each frame, enables this object's collider only while the owning unit's UnitHit collider exists
 * and is enabled.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using SeldaVan;

public class PlayerMarsh : MonoBehaviour {
  private UnitHit _uh;
  private Collider2D _selfCol;
	
  void Start () {
    UnitController uc = GetComponentInParent<UnitController>();
    _uh = uc.GetComponentInChildren<UnitHit>();
    _selfCol = GetComponent<Collider2D>();
  }
	
  void Update () {
    var col = _uh.GetComponent<Collider2D>();
    _selfCol.enabled = (col != null && col.enabled);
  }
}
