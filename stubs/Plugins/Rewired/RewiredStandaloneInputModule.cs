// Stand-in for Rewired's UI input module: each frame it turns player 0's UI actions into move, submit
// and cancel events on the selected UI object.
using UnityEngine;
using UnityEngine.EventSystems;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : BaseInputModule
    {
        public string horizontalAxis = "UIHorizontal";
        public string verticalAxis = "UIVertical";
        public string submitButton = "UISubmit";
        public string cancelButton = "UICancel";

        /// <summary>
        /// Only keyboard and joystick navigation is handled, while Rewired's module also processes
        /// mouse and touch pointer events.
        /// </summary>
        public override void Process()
        {
            var es = eventSystem;
            var selected = es != null ? es.currentSelectedGameObject : null;
            if (selected == null) return;
            var p = ReInput.players.GetPlayer(0);
            if (p.GetButtonDown(horizontalAxis) || p.GetButtonDown(verticalAxis) || p.GetAnyNegativeButtonDown())
            {
                var data = GetAxisEventData(p.GetAxis(horizontalAxis), p.GetAxis(verticalAxis), 0.6f);
                if (data.moveDir != MoveDirection.None) ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            }
            if (p.GetButtonDown(submitButton)) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.submitHandler);
            if (p.GetButtonDown(cancelButton)) ExecuteEvents.Execute(selected, GetBaseEventData(), ExecuteEvents.cancelHandler);
        }
    }
}
