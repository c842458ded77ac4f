/*
 * On the hit whose attack-index property equals LastAttackIndex, moves the owner Distance units
 * along the input stick, or along its movement direction when the stick is idle. Damage is
 * unchanged.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffMoveOnAttack_Handler : WeaponBuffProperties<BuffMoveOnAttack>
  {
    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // This is an exact float comparison, so the stored property must hold exactly the
      // whole-number index.
      if (owner.GetUnitProperty("PLAYER_ATTACK_INDEX", 0.0f).Equals((float) this._data.LastAttackIndex))
      {
        float horizontal = Mivador.Singleton<SCBInput.InputMgr>.shared.Horizontal;
        float vertical = Mivador.Singleton<SCBInput.InputMgr>.shared.Vertical;
        Vector2 normalized = new Vector2(horizontal, vertical);
        if (normalized == Vector2.zero)
          normalized = (Vector2) owner.UnitMovementDirection;
        // Normalising fixes the push length at Distance whatever the stick deflection: input (0.5,
        // 0) with Distance 0.2 moves 0.2 along x.
        owner.RigidBodyMove((Vector3) (this._data.Distance * normalized.normalized), true);
      }
      return 0.0f;
    }
  }
}
