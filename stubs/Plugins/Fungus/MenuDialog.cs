// Stand-in for Fungus's MenuDialog: the options the game adds, each shown on one of the dialog's cached
// buttons with a text; a host or test picks one with Choose, which runs the option's block as a click does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fungus
{
    public class MenuDialog : MonoBehaviour
    {
        public static MenuDialog ActiveMenuDialog;
        readonly List<Button> m_Buttons = new List<Button>();
        readonly List<Block> m_Blocks = new List<Block>();
        int m_Used;

        static MenuDialog() { Engine.ResetHooks += () => ActiveMenuDialog = null; }

        // The option picked last (a member the game's copy of Fungus adds).
        public int LastSelected { get; private set; } = -1;
        public Button[] CachedButtons { get { return m_Buttons.ToArray(); } }

        // The dialog is a prefab in Fungus; here one is made when the scene has none.
        public static MenuDialog GetMenuDialog()
        {
            if (ActiveMenuDialog == null)
            {
                ActiveMenuDialog = FindObjectOfType<MenuDialog>();
                if (ActiveMenuDialog == null) ActiveMenuDialog = new GameObject("MenuDialog").AddComponent<MenuDialog>();
            }
            return ActiveMenuDialog;
        }

        public void SetActive(bool state) { gameObject.SetActive(state); }

        public void Clear()
        {
            foreach (var b in m_Buttons) b.gameObject.SetActive(false);
            m_Used = 0;
        }

        public bool AddOption(string text, bool interactable, bool hideOption, Block targetBlock)
        {
            if (hideOption) return false;
            if (m_Used == m_Buttons.Count)
            {
                var go = new GameObject("Option" + m_Used);
                go.transform.SetParent(transform, false);
                m_Buttons.Add(go.AddComponent<Button>());
                m_Blocks.Add(null);
                var label = new GameObject("Text");
                label.transform.SetParent(go.transform, false);
                label.AddComponent<Text>();
            }
            var button = m_Buttons[m_Used];
            button.gameObject.SetActive(true);
            button.interactable = interactable;
            button.GetComponentInChildren<Text>(true).text = text;
            m_Blocks[m_Used++] = targetBlock;
            return true;
        }

        public void SelectFirstActiveOption()
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            for (int i = 0; i < m_Used; i++)
                if (m_Buttons[i].interactable) { if (es != null) es.SetSelectedGameObject(m_Buttons[i].gameObject); return; }
        }

        /// Host: picks option index as the player does: hides the dialog and runs the option's block.
        public void Choose(int index)
        {
            if (index < 0 || index >= m_Used || !m_Buttons[index].interactable) return;
            var block = m_Blocks[index];
            LastSelected = index;
            Clear();
            SetActive(false);
            if (block == null) return;
            var flowchart = block.GetComponent<Flowchart>();
            flowchart.StopAllBlocks();
            flowchart.ExecuteBlock(block);
        }
    }

    public class SayDialog : MonoBehaviour
    {
        public static SayDialog ActiveSayDialog;
    }
}
