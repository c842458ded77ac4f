/*
 * Replaces the base bounce, so a collision only enables the parent BehaviorTree without reflecting
 * or slowing the ball.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

public class ElectricBallMovement : BallPhysicalMovement {

    protected override void OnCollisionEnter2DDealer(Collision2D other) {
        GetComponentInParent<BehaviorTree>().enabled = true;
    }
}
