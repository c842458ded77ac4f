/*
 * Turns horizontal and vertical input into top-down movement. Update reads the input, sets the
 * animator layer weights and a "direction" integer, and stores a velocity in _v. FixedUpdate
 * writes _v to the Rigidbody2D on each physics step.
 */
using UnityEngine;
using Mivador;
using SCBUtility;
using SCBInput;

public class PlayerMotor : MonoBehaviour
{
	public float speed = 0;
	public float angle = 0;
	Rigidbody2D body;
	Animator animator;

	Vector3 _v;

	void Awake()
	{
		body = GetComponent<Rigidbody2D>();
		animator = GetComponent<Animator>();
	}

	void Update()
	{
		if(!body.simulated)
			return;
		
		Vector3 v = Vector3.zero;
		v.x = Singleton<InputMgr>.shared.Horizontal;
		v.y = Singleton<InputMgr>.shared.Vertical;
		animator.SetLayerWeight(1, v.sqrMagnitude > 0.01f ? 0 : 1);
		animator.SetLayerWeight(2, v.sqrMagnitude > 0.01f ? 1 : 0);

		if(v == Vector3.zero)
		{
			_v = Vector3.zero;
			return;
		}
		
		// The angle is measured about the back axis: input to the right gives 0, up gives 90
		// (Back), down gives -90 (Forward), and left gives 180 (Left).
		angle = Vector3.SignedAngle(v, Vector3.right, Vector3.back);
		animator.SetInteger("direction", (int)GetDirection(angle));
		
		// Normalising keeps diagonal movement at the same speed as straight movement.
		_v = v.normalized * speed;
	}

	void FixedUpdate()
	{
		body.velocity = _v;
	}
	
	private enum Direction
	{
		Back, Forward, Left, Right
	}
	
	private static Direction GetDirection(float angle)
	{
		if(-45 < angle && angle <= 45)
			return Direction.Right;
		if(45 < angle && angle <= 135)
			return Direction.Back;
		if(-135 < angle && angle <= -45)
			return Direction.Forward;
		return Direction.Left;
	}
}
