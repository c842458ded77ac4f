// Stand-in for Rewired's InputManager component (the scene object that holds the input setup).
using UnityEngine;

namespace Rewired
{
    public class InputManager : MonoBehaviour { }
}
