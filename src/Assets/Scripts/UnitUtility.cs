/*
 * Converts between direction vectors and UnitOrientation flags and toggles player control.
 * Direction2UnitOrientation maps a vector through an SODirection2Orientation angle table or to the
 * nearest of four sides. Oritation2Direction and OppositeOrientation work flag by flag. The enable
 * helpers switch Rewired input maps for player 0 and the behaviour-tree component on the object
 * that CameraFollower.active refers to.
 */
using Rewired;
using SeldaVan;
using UnityEngine;

namespace SCBUtility
{
    /// <summary>
    /// 单位工具: 方向与朝向的换算, 玩家控制的开关
    /// </summary>
    public static class UnitUtility
    {
        /// <summary>
        /// 方向转朝向
        /// 有 d2O 时按其角度区间 (逆时针, 以右方为 0 度) 查找, 找不到用其默认朝向;
        /// 没有 d2O 时取上下左右中最接近的一个
        /// 方向长度不超过 minMagnitude 时返回 NONE
        /// </summary>
        public static UnitOrientation Direction2UnitOrientation(Vector2 direction, SODirection2Orientation d2O = null, float minMagnitude = 0f)
        {
            // The zero-vector check still returns NONE when minMagnitude is negative.
            if (direction.magnitude <= minMagnitude || direction == Vector2.zero)
            {
                return UnitOrientation.NONE;
            }

            if (d2O != null)
            {
                // Testing angle - 360 as well lets an entry such as [-45, 45) catch a direction
                // like (1, -1): its 315 degrees becomes -45. Entries are tried in list order and
                // the first match wins.
                float angle = MathUtility.AngleBetween(Vector2.right, direction, MathUtility.AngleSignFlag.Angle360);
                foreach (var item in d2O.ListOrientation)
                {
                    if (InRange(angle, item) || InRange(angle - 360f, item))
                    {
                        return item.Orientation;
                    }
                }
                return d2O.DefaultOrientation;
            }

            // Ties go horizontal, so (1, 1) gives RIGHT, while (0, -2) gives DOWN.
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            {
                return direction.x < 0 ? UnitOrientation.LEFT : UnitOrientation.RIGHT;
            }
            return direction.y < 0 ? UnitOrientation.DOWN : UnitOrientation.UP;
        }

        private static bool InRange(float angle, SODirection2OrientationItem item)
        {
            return angle >= item.AngleStartInclude && angle < item.AngleEndExclude;
        }

        /// <summary>
        /// 朝向转单位方向
        /// </summary>
        public static Vector2 Oritation2Direction(UnitOrientation orientation)
        {
            // Each set flag adds a unit step before normalizing, so UPLEFT gives about (-0.71,
            // 0.71) and NORTH counts as up. NONE, or LEFT and RIGHT together, leaves a zero
            // vector.
            var direction = Vector2.zero;
            if ((orientation & UnitOrientation.LEFT) != 0) direction.x -= 1f;
            if ((orientation & UnitOrientation.RIGHT) != 0) direction.x += 1f;
            if ((orientation & (UnitOrientation.UP | UnitOrientation.NORTH)) != 0) direction.y += 1f;
            if ((orientation & (UnitOrientation.DOWN | UnitOrientation.SOUTH)) != 0) direction.y -= 1f;
            return direction.normalized;
        }

        /// <summary>
        /// 相反的朝向
        /// </summary>
        public static UnitOrientation OppositeOrientation(UnitOrientation orientation)
        {
            // Each axis flag maps to its opposite, so UPLEFT becomes DOWN|RIGHT and NONE stays
            // NONE.
            var result = UnitOrientation.NONE;
            if ((orientation & UnitOrientation.UP) != 0) result |= UnitOrientation.DOWN;
            if ((orientation & UnitOrientation.DOWN) != 0) result |= UnitOrientation.UP;
            if ((orientation & UnitOrientation.LEFT) != 0) result |= UnitOrientation.RIGHT;
            if ((orientation & UnitOrientation.RIGHT) != 0) result |= UnitOrientation.LEFT;
            if ((orientation & UnitOrientation.NORTH) != 0) result |= UnitOrientation.SOUTH;
            if ((orientation & UnitOrientation.SOUTH) != 0) result |= UnitOrientation.NORTH;
            return result;
        }

        /// <summary>
        /// 切换输入映射: 开启时只用游戏操作 (Default), 关闭时只用 mapCategory (对话, 菜单, 商店...)
        /// </summary>
        public static void EnableInput(bool enable, string mapCategory)
        {
            var player = ReInput.players.GetPlayer(0);
            if (player == null)
            {
                return;
            }
            // Turning every map off first leaves exactly one category active. With enable true the
            // mapCategory argument is ignored and Default is used.
            player.controllers.maps.SetAllMapsEnabled(false);
            player.controllers.maps.SetMapsEnabled(true, enable ? "Default" : mapCategory);
        }

        /// <summary>
        /// 开关玩家单位的行为树 (关闭后玩家不再响应操作)
        /// </summary>
        public static void EnablePlayer(bool enable)
        {
            if (!CameraFollower.active)
            {
                return;
            }
            // Both the component's enabled flag and its AI controller are switched; nothing
            // happens when there is no followed object or no such component.
            var msgCenter = CameraFollower.active.GetComponent<UnitBehaviorTreeMsgCenter>();
            if (msgCenter)
            {
                msgCenter.enabled = enable;
                msgCenter.EnableAIController(enable);
            }
        }

        /// <summary>
        /// 玩家闪白
        /// </summary>
        public static void FlashPlayer()
        {
            if (!CameraFollower.active)
            {
                return;
            }
            // Only the first UnitHit found among the children flashes.
            var hit = CameraFollower.active.GetComponentInChildren<UnitHit>();
            if (hit)
            {
                hit.FlashWhite();
            }
        }
    }
}
