/*
 * Bounces a thrown object's rigidbody back off obstacles. Start takes the thrower from an
 * IThrowItem parent. On trigger entry, the thrower's own colliders and other thrown items are
 * ignored. A solid collider with no UnitController, or one on the Destructible layer, reverses the
 * velocity at a fifth of its speed.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

public class CommonObstacleDetection : MonoBehaviour
{
    public Rigidbody2D Sim2D;
    private UnitController _uc;
    private IThrowItem _throw;

    void Start()
    {
        _throw = GetComponentInParent<IThrowItem>();
        if (_throw != null)
        {
            _uc = _throw.Thrower;    
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        if (_uc != null && _uc == other.GetComponentInParent<UnitController>())
        {
            return;
        }
        // 碰撞playerSkill物体，碰撞的是子弹没有碰撞刀 比如连锁效果
        if (other.GetComponentInParent<IThrowItem>() != null)
        {
            return;
        }
        
        if (Sim2D == null)
        {
            return;
        }
        
        bool hit = false;
        if (!other.isTrigger)
        {
            var uc = other.GetComponentInParent<UnitController>();
            if (uc == null || uc.gameObject.layer == LayerMask.NameToLayer("Destructible"))
            {
                hit = true;
            }
        }

        if (hit)
        {
            // Change Velocity Direction
            Vector2 newV = -Sim2D.velocity * 0.2f;
            Sim2D.velocity = newV;
        }
    }
}
