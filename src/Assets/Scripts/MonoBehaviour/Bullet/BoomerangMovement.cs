/*
 * Drives the boomerang outward along Direction and then back. Speed changes by Acceleration each
 * physics step. Once the speed drops to zero or below, or the optional MaxDistance is covered, the
 * boomerang enters backward mode: it disables the sibling BoomerangDamage and enables
 * BackwardDetection. Hitting a wall on the way out cuts the speed and also enables
 * BackwardDetection.
 */
using System.Collections;
using UnityEngine;


[RequireComponent(typeof(Rigidbody2D))]
public class BoomerangMovement : MonoBehaviour {
    public Transform TheParent;
    public Vector2 Direction;
    public float Speed;
    public float Acceleration;
    public float? MaxDistance;
    
	
	private bool MaxDistanceReached {
	    get { return MaxDistance.HasValue && MaxDistance.Value <= totalDistance; }
	}
    public GameObject BackwardDetection;
    private Rigidbody2D _Rigid2d;
	private float _speed;

    IEnumerator Start () {
        _speed = Speed;
		_Rigid2d = GetComponent<Rigidbody2D>();
        yield return new WaitForSeconds(0.5f);
        BackwardDetection.SetActive(true);
    }
	
	void FixedUpdate () {
        if (!_damageMode)
            _speed += Acceleration * Time.fixedDeltaTime;
        var parent = transform.parent;
        transform.parent = null;
        TheParent.transform.position = this.transform.position;
        transform.parent = parent;
        var vec = Direction * _speed * Time.fixedDeltaTime;
		_Rigid2d.MovePosition(_Rigid2d.position + vec);
	    if (MaxDistance.HasValue) {
	        totalDistance += vec.magnitude;
	        // Runs once, because StartBackward below sets _backward in the same step. The speed is
	        // cut to a third and Acceleration doubled only on the step where the limit is crossed.
	        if (MaxDistanceReached && !_backward) {
	            _speed /= 3f;
	            Acceleration *= 2;
	        }
        }
        
        StartBackward();

    }

    void OnCollisionEnter2D(Collision2D other) {
        // A hit while returning fast, with speed below -2, breaks the boomerang. A hit on the way
        // out cuts the speed to a third.
        if (_backward && _speed < -2) {
            GetComponentInParent<Boomerang>().RemoveGameobject(true);
        }
        if (_speed > 0) {
            _speed /= 3f;
            StartBackward();
            BackwardDetection.SetActive(true);
        }
    }

    void StartBackward() {
        if (_backward) return;
        if ((_speed <= 0 || MaxDistanceReached)) {
            _backward = true;
            _damageMode = false;
            StartCoroutine(CoBackward());
        }
    }

    private bool _damageMode;
    private float totalDistance;
    private bool _backward;

    IEnumerator CoBackward() {
        var damageComp = transform.parent.GetComponentInChildren<BoomerangDamage>();
        if (damageComp) {
            damageComp.gameObject.SetActive(false);
        }
        BackwardDetection.SetActive(true);
        yield break;
    }

    public void SetDamageMode() {
        _speed = 0.5f;
        _damageMode = true;
        // Slows to 0.5, stops acceleration and allows 0.5 more units of travel. At a 0.02 s fixed
        // step that is 0.01 units per step, so about 50 steps pass before the limit turns it back.
        MaxDistance = totalDistance + 0.5f;
    }
}
