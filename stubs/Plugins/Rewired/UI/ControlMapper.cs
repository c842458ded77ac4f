// Stand-in for Rewired's ControlMapper: the key-binding screen. Opening and closing raise its events.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
    public class ControlMapper : MonoBehaviour
    {
        public event Action ScreenOpenedEvent;
        public event Action ScreenClosedEvent;
        public event Action PopupWindowOpenedEvent;
        public event Action PopupWindowClosedEvent;

        public LanguageData language { get; set; }
        bool m_Open;

        public void Open()
        {
            if (m_Open) return;
            m_Open = true;
            ScreenOpenedEvent?.Invoke();
        }

        /// Host: closes the screen, as the player does from its UI.
        public void Close(bool save)
        {
            // The save flag is ignored; Rewired's saves bindings when true.
            if (!m_Open) return;
            m_Open = false;
            ScreenClosedEvent?.Invoke();
        }
    }

    public class LanguageData : ScriptableObject { }
}
