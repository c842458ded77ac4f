// Stand-in for Rewired's InputManager component (the scene object that holds the input setup). Of the
// input asset it keeps which map categories bind each action: when it wakes, ReInput takes them, and an
// action reads as pressed only while a map of one of its categories is enabled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour
    {
        public List<MapCategory> mapCategories = new List<MapCategory>();

        void Awake() { ReInput.mapping.Bind(mapCategories); }
    }

    /// <summary>A map category of the input asset and the actions its maps bind.</summary>
    [Serializable]
    public class MapCategory
    {
        public string name;
        public List<string> actions = new List<string>();
    }
}
