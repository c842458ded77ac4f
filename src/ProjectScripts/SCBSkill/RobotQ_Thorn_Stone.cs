/*
 * Switches the stone between two modes. RobotQ.Jump.Start moves Obstacle to the PlayerUnitOffence
 * layer and sets the unit's damage to DamageToEnemy. OnMsg2, called by RobotQ_Thorn_Stone_Damage,
 * moves Obstacle back to the Obstacle layer and restores DamageToPlayer.
 */
using UnityEngine;
using Mivador;

/// <summary>
/// 行动过程中，机械梿子
///     碰到玩家给很少的伤害并弹开，碰到其他伤害很大
/// </summary>
public class RobotQ_Thorn_Stone : MonoBehaviour
{
    public GameObject Obstacle;//用于设置layer
    public int DamageToPlayer = 10;
    public int DamageToEnemy = 200;

    private SeldaVan.UnitController uc;
    void Awake()
    {
        Share<MessageCenter>.shared.Register(this,
            true);
    }
    void Start()
    {
        uc = GetComponent<SeldaVan.UnitController>();
        // Starts in the low-damage mode until a jump begins.
        SetDamage(DamageToPlayer);
    }
    void SetDamage(int damage)
    {
        // Without a UnitController on this object, damage changes are skipped, but the layer
        // switches still happen.
        if (uc != null)
            uc.DefaultDamage = damage;
    }

    [Mivador.OnMessage("RobotQ.Jump.Start")]
    void OnMsg1(object w, object l)
    {
        Obstacle.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        SetDamage(DamageToEnemy);
    }

    public void OnMsg2(object w, object l)
    {
        Obstacle.layer = LayerMask.NameToLayer("Obstacle");
        SetDamage(DamageToPlayer);
    }

    private void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister(this);
    }
}
