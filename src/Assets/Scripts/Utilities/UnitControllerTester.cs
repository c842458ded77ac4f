/*
 * Adds MoveSpeed to the sibling unit's IncreaseMoveSpeed property once, ignoring any error, then
 * removes itself.
 */
using UnityEngine;

public class UnitControllerTester : MonoBehaviour {
    public float MoveSpeed = 0.25f;
    void Start() {
	    try {
	        var uc = GetComponent<SeldaVan.UnitController>();
	        uc.AddUnitProperty("IncreaseMoveSpeed", MoveSpeed);
	    }
	    catch {}
	    Destroy(this);
    }
    
    void Update() {}
}
