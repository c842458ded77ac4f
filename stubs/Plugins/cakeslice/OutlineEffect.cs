// Stand-in for the cakeslice outline effect: camera components that outline chosen renderers; plain
// (keeps which renderers are outlined, draws nothing).
using System.Collections.Generic;
using UnityEngine;

namespace cakeslice
{
    public class OutlineEffect : MonoBehaviour
    {
        public static OutlineEffect Instance { get; private set; }
        readonly HashSet<Renderer> m_Outlined = new HashSet<Renderer>();
        bool m_Border;

        void Awake() { Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public void AddOutline(Renderer renderer) { m_Outlined.Add(renderer); }
        public void RemoveOutline(Renderer renderer) { m_Outlined.Remove(renderer); }
        public void ToggleBorder(bool border) { m_Border = border; }
    }

    public class OutlineEffect2 : MonoBehaviour { }
}
