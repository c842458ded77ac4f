/*
 * Contract for a unit's action group, which plays named actions by orientation and reports action
 * state, timing and combat flags. The alias resolves AnimationState to Spine's type rather than
 * UnityEngine's, so DoAction's delegate is Spine's track-entry event callback.
 */
using UnityEngine;
using AnimationState = Spine.AnimationState;

namespace SeldaVan
{
    /// <summary>
    /// 动作组: 把动作名与朝向转换为 Spine 动画, 由 UnitActionMgr 按武器类别激活
    /// </summary>
    public interface IUnitActionGroup
    {
        GameObject Owner { get; set; }

        SODirection2Orientation D2O { get; }

        float TimeScale { get; set; }

        string LastAction { get; }

        string CurAction { get; }

        bool IsComplete { get; }

        bool IsActionLoop { get; }

        float BuffPercent { get; }

        float Accumulation { get; }

        bool DisableRollRecovery { get; }

        bool CanTriggerDuel { get; }

        void Init(IUnitActionGroupInit initData);

        void Activate(bool active);

        void CheckInput(float deltaTime);

        /// <summary>
        /// loop defaults to false and theEvent to null, so callers can omit the event callback.
        /// </summary>
        bool DoAction(string actionName, UnitOrientation orientation, bool loop = false, AnimationState.TrackEntryEventDelegate theEvent = null);

        bool ChangeOrientation(UnitOrientation orientation);

        bool CancelAction();

        bool HasAnimation(string animation);

        void UpdateActionSpeed(string actionName, float speed);

        bool Stun(float duration);

        void Freeze();

        void ResetAccumulation();
    }
}
