using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// buff音效组件, BuffMgr需要它
    /// </summary>
    public class BuffSound : MonoBehaviour
    {
    }
}
