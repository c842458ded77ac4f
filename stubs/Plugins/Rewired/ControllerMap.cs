// Stand-in for Rewired's controller maps: a map belongs to a category and can be enabled or disabled.
// The element bindings are assets of the input manager; none ship here, so the maps bind nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerElementType { Axis = 0, Button = 1 }

    public class ControllerMap
    {
        static readonly ActionElementMap[] s_None = new ActionElementMap[0];
        internal readonly int categoryId;
        internal readonly ControllerType controllerType;
        internal ControllerMap(int categoryId, ControllerType controllerType) { this.categoryId = categoryId; this.controllerType = controllerType; enabled = true; }
        public bool enabled { get; set; }

        public IEnumerable<ActionElementMap> GetElementMaps() { return s_None; }
        public IEnumerable<ActionElementMap> ElementMapsWithAction(string actionName) { return s_None; }
        public IEnumerable<ActionElementMap> ButtonMapsWithAction(string actionName) { return s_None; }
        public ActionElementMap GetFirstElementMapWithAction(string actionName) { return null; }
        public ActionElementMap GetFirstAxisMapWithAction(string actionName) { return null; }
        public ActionElementMap GetFirstButtonMapWithAction(string actionName) { return null; }
        public ActionElementMap GetFirstButtonMapMatch(Predicate<ActionElementMap> predicate) { return null; }
        /// <summary>
        /// Even when there are no matches, the caller's list is cleared first.
        /// </summary>
        public int GetButtonMapMatches(Predicate<ActionElementMap> predicate, List<ActionElementMap> results) { results.Clear(); return 0; }
    }

    public sealed class KeyboardMap : ControllerMap { internal KeyboardMap(int categoryId) : base(categoryId, ControllerType.Keyboard) { } }
    public sealed class JoystickMap : ControllerMap { internal JoystickMap(int categoryId) : base(categoryId, ControllerType.Joystick) { } }

    /// <summary>
    /// These maps make no instance, and no property has a setter, so each would read its default,
    /// such as elementType Axis and keyCode None, where Rewired fills them from the binding.
    /// </summary>
    public sealed class ActionElementMap
    {
        public string actionDescriptiveName { get; }
        public string elementIdentifierName { get; }
        public int elementIdentifierId { get; }
        public ControllerElementType elementType { get; }
        public KeyCode keyCode { get; }
    }

    public sealed class InputLayout
    {
        internal InputLayout(string name) { descriptiveName = name; }
        public string descriptiveName { get; }
    }
}
