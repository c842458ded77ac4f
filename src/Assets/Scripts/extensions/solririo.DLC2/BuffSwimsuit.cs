/*
 * While active, adds the PlayerCanSwim unit property and turns off collision between the player
 * and programmable obstacle layers; buff end undoes both.
 */
using SCBUtility;
using SeldaVan;
using UnityEngine;

namespace SeldaVan
{
public class BuffSwimsuit : BuffDataMonobehaviour
{

}

public class BuffSwimsuit_Handler : WeaponBuffProperties<BuffSwimsuit>
{
    public override void Awake()
    {
        base.Awake();
        MaxBuffCount = 1;
    }

    protected override void OnBuffStart() {
        Owner.UC.AddUnitProperty("MsgIDCollections.PlayerCanSwim", 1.0f);
        // Physics2D layer collision settings are global, so this affects every object on those two
        // layers.
        Physics2D.IgnoreLayerCollision(UnitController.PlayerUnitLayer, UnitController.ProgrammableObstacleLayer, true);
    }

    protected override void OnBuffEnd() {
        Owner.UC.RemoveUnitProperty("MsgIDCollections.PlayerCanSwim");
        Physics2D.IgnoreLayerCollision(UnitController.PlayerUnitLayer, UnitController.ProgrammableObstacleLayer, false);
    }
}
}
