/*
 * Contract for an inventory item held by a UnitItemMgr: its id, count, consumption, energy and
 * icon. Its cooldown is read through IsReady and Percent and driven by StartCD and ResetCD. It
 * also has button down, up and cancel handlers that return bool.
 */
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 道具栏中的道具: 数量, 冷却, 使用按键
    /// </summary>
    public interface IItem
    {
        string ItemID { get; }

        int Count { get; set; }

        int consumeCount { get; }

        int EnergyCount { get; }

        Sprite Icon { get; }

        GameObject ItemGameObject { get; }

        SeldaVan.UnitItemMgr Mgr { get; set; }

        bool IsReady { get; }

        float Percent { get; }

        bool UsedUp { get; }

        void StartCD();

        void ResetCD();

        void FlashColor(Color color);

        bool OnConsumeBtnDown();

        bool OnConsumeBtnUp();

        bool OnConsumeBtnCancel();
    }
}
