/*
 * Contract for a relic passive skill: its icon and on-screen status display, plus hooks that apply
 * or remove its effect on a UnitController.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 被动技能(遗物)
    /// </summary>
    public interface IPassiveSkill
    {
        string ID { get; }
        string Category { get; }
        Sprite Icon { get; set; }

        /// <summary>
        /// 技能触发时的图标提示
        /// </summary>
        void Show(Vector3 pos = default);
        void StartCD(float duration);
        void SetPercent(float percent);
        void SetText(string text);
        void SetDisabled();

        void Active(UnitController uc);
        void Deactive(UnitController uc);
    }
}
