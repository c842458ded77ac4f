/*
 * Forwards a highlight from this button to the parent Menu. The button's sibling index is captured
 * once in Awake, and a button with no parent Menu ignores the call.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
    public class MenuButton : MonoBehaviour
    {
        public Button Button { get; private set; }
        
        private Menu menu;
        private int siblingIndex;

        private void Awake()
        {
            Button = GetComponent<Button>();
            menu = GetComponentInParent<Menu>();
            siblingIndex = transform.GetSiblingIndex();
        }

        public void Highlight()
        {
            if (menu)
            {
                menu.Highlight(siblingIndex);
            }
        }
    }
}
