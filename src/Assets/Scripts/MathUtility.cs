/*
 * Computes the signed turn from one vector's heading to another's, wrapped into a chosen range.
 */
using UnityEngine;

namespace SCBUtility
{
    /// <summary>
    /// 数学工具
    /// </summary>
    public static class MathUtility
    {
        /// <summary>
        /// 角度范围: Angle180为-180~180(逆时针为正), Angle360为0~360(逆时针)
        /// </summary>
        public enum AngleSignFlag
        {
            Angle180,
            Angle360
        }

        /// <summary>
        /// 从from转到to的角度(度)
        /// </summary>
        public static float AngleBetween(Vector2 from, Vector2 to, AngleSignFlag flag = AngleSignFlag.Angle180)
        {
            // The raw difference of the two Atan2 headings lies between -360 and 360.
            float angle = (Mathf.Atan2(to.y, to.x) - Mathf.Atan2(from.y, from.x)) * Mathf.Rad2Deg;
            if (flag == AngleSignFlag.Angle360)
            {
                // For example, -90 wraps to 270.
                angle = Mathf.Repeat(angle, 360f);
            }
            else
            {
                // The shift maps 270 to -90. An exact 180 comes out as -180, because Repeat(360,
                // 360) is 0.
                angle = Mathf.Repeat(angle + 180f, 360f) - 180f;
            }
            return angle;
        }
    }
}
