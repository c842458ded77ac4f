using Fungus;
using UnityEngine;

namespace LordeTo
{
    /// <summary>
    /// Start and Hide change no state, so adding this component has no visible effect.
    /// </summary>
    public class NewDialogTip : MonoBehaviour
    {
        void Start()
        {
        }
        
        public void Hide()
        {
        }
    }
}
