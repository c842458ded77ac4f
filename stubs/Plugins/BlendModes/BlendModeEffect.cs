// Stand-in for the BlendModes package's effect component: keeps the mode set on it, renders nothing.
using UnityEngine;

namespace BlendModes
{
    public enum BlendMode { Normal = 0, Overlay = 1 }
    public enum RenderMode { SelfWithScreen = 0, Grab = 1 }

    public class BlendModeEffect : MonoBehaviour
    {
        public BlendMode BlendMode { get; set; }
        public RenderMode RenderMode { get; set; }
    }
}
