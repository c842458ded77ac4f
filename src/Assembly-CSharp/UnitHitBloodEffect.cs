/*
 * Adds blood to the hit effect. Targets that pass the layer filter get a blood prefab spawned on
 * them, rotated to point away from the attacker, and the hit sound plays for every hit.
 */
using SCBUtility;
using SeldaVan;
using UnityEngine;

/// <summary>
/// 带溅血的命中特效: 刀光朝攻击方向, 血从目标身上喷出
/// </summary>
public class UnitHitBloodEffect : UnitHitSpecialEffect
{
    public GameObject Blood1;

    public override bool CreateSpecialEffect(UnitController source, UnitController target, UnitHit hit)
    {
        if (targetFilter(target))
        {
            SpitBlood(source, target, hit);
        }
        PlaySound(hit);
        // Returning false means the regular prefab effect is still spawned alongside the blood.
        return false;
    }

    /// <summary>
    /// 特效朝向攻击者的朝向 (向左时水平翻转)
    /// </summary>
    protected void Rotate(Transform effect, UnitOrientation orientation)
    {
        var direction = UnitUtility.Oritation2Direction(orientation);
        if (direction == Vector2.zero)
        {
            return;
        }
        // Taking |x| keeps the angle within -90..90, and the 180° Y turn mirrors it for
        // left-facing hits. For example, direction (-1, 1) gives z 45 with Y 180.
        var angle = Mathf.Atan2(direction.y, Mathf.Abs(direction.x)) * Mathf.Rad2Deg;
        effect.rotation = Quaternion.Euler(0f, direction.x < 0f ? 180f : 0f, angle);
    }

    /// <summary>
    /// 在目标身上生成血, 方向背离攻击者
    /// </summary>
    protected void SpitBlood(UnitController source, UnitController target, UnitHit hit)
    {
        if (!IsValid(Blood1, hit) || target == null || hit.Bloodless)
        {
            return;
        }
        var go = Instantiate(Blood1);
        go.transform.position = target.SfxPos + hit.Offset;
        if (source != null)
        {
            var away = (Vector2)(target.transform.position - source.transform.position);
            if (away != Vector2.zero)
            {
                // The rotation is the full 0..360 angle from +X to the away vector. When source
                // and target share a position there is no direction, so the prefab keeps its
                // default rotation.
                go.transform.localEulerAngles = new Vector3(0f, 0f, MathUtility.AngleBetween(Vector2.right, away.normalized, MathUtility.AngleSignFlag.Angle360));
            }
        }
    }
}
