/*
 * Pushes a Rigidbody2D along Direction with a speed that grows by Acceleration, keeps TheParent on
 * its position, and bounces off colliders.
 */
using UnityEngine;

public class BallPhysicalMovement : MonoBehaviour {

    public Transform TheParent;
    public Vector2 Direction;
    public float Speed;
    public float Acceleration;
    
	private Rigidbody2D _Rigid2d;
    private ContactPoint2D[] _cpoints = new ContactPoint2D[1];
	private float _speed;

	void Start () {
        _speed = Speed;
		_Rigid2d = GetComponent<Rigidbody2D>();
	}
	
	void FixedUpdate () {
        _speed += Acceleration * Time.deltaTime;
        var parent = transform.parent;
        // Unparenting first lets TheParent move onto this object without dragging it along; the
        // original parent is then restored.
        transform.parent = null;
        TheParent.transform.position = this.transform.position;
        transform.parent = parent;
		_Rigid2d.MovePosition(_Rigid2d.position + Direction * _speed * Time.deltaTime);

	}

    void OnCollisionEnter2D(Collision2D other) {
        OnCollisionEnter2DDealer(other);
    }

    protected virtual void OnCollisionEnter2DDealer(Collision2D other) {
        int ncp = other.GetContacts(_cpoints);
        if (ncp <= 0)
            return;
        // Only the first contact normal is used to reflect Direction, and each bounce keeps 80% of
        // the speed, so 10 becomes 8.
        _speed *= 0.8f;
        Direction = Vector2.Reflect(Direction, _cpoints[0].normal);
    }
}
