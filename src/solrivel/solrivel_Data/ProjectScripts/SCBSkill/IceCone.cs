/*
 * Ice projectile unit. At Start it turns to face its movement direction. After DestroyAfterSeconds
 * it sets the behavior tree's Hit variable. Update moves it along UnitMovementDirection until a
 * hit. A hit counts when a trigger belongs to a live unit's UnitHit, excluding PuddleHit and the
 * listed layers. OnDestroy strips all weapons from its unit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SeldaVan;
using NorviLor;

public class IceCone : MonoBehaviour
{
    public float DestroyAfterSeconds = 5;
    public float Speed = 1;
    UnitController _uc;

    IEnumerator Start()
    {
        _uc = GetComponent<UnitController>();
        var dir = _uc.UnitMovementDirection;
        // Angle is measured from +X in the 0 to 360 range, so a direction of (0, -1) gives about
        // 270.
        float angle = SCBUtility.MathUtility.AngleBetween(Vector2.right, dir, SCBUtility.MathUtility.AngleSignFlag.Angle360);
        transform.localEulerAngles = new Vector3(0, 0, angle);

        yield return new WaitForSeconds(DestroyAfterSeconds);
        GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().SetVariableValue("Hit", true);
    }

    private bool _hit;
    void Update()
    {
        if (_uc == null || _hit) return;

        // The direction is not normalized, so its length also scales the speed.
        transform.position += _uc.UnitMovementDirection * Time.deltaTime * Speed;
    }

    private void OnDestroy()
    {
        if (_uc != null)
        {
            var weaponCount = _uc.Weapons.AllWeapons().Count;
            // Removing from the last index down keeps the remaining indices valid.
            for (int i = weaponCount - 1; i >= 0; --i)
            {
                _uc.Weapons.RemoveWeapon(i);
            }
        }
    }

    string[] tags = new string[]
    {
        "PlayerUnitOffence" , "PlayerUnitDefence" , "PlayerUnit" , "UnitTread" , "Item" , "ThrowItem" , "TransparentFX"
    };
    /// <summary>
    /// Public so that IceConeObstacleDetection can forward its own trigger hits here.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        int otherlayer = other.gameObject.layer;
        for (int i = 0; i < tags.Length; ++i)
        {
            // Colliders on any of these layers never stop the cone.
            if (otherlayer == LayerMask.NameToLayer(tags[i]))
            {
                return;
            }
        }

        var hitter = other.GetComponent<UnitHit>();
        if (hitter == null || hitter is PuddleHit)//不阻挡赤炎鹿子仙的火和酥棒虾管家的水
        {
            return;
        }

        var uc = other.GetComponentInParent<UnitController>();
        if (uc == null) return;

        if (!uc.Alive)return;

        _hit = true;
        GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().SetVariableValue("Hit", true);
    }
}
