// Stand-in for Fungus's Command, the base of the game's flowchart commands, and the attributes they carry.
using System;
using UnityEngine;

namespace Fungus
{
    public abstract class Command : MonoBehaviour
    {
        Block m_Block;
        internal bool m_Entering;
        internal int m_Next = -1;

        public virtual void OnEnter() { }
        public virtual bool HasReference(Variable variable) { return false; }

        public virtual void Continue()
        {
            if (m_Block == null) return;
            m_Block.Continue(this, m_Block.CommandList.IndexOf(this) + 1);
        }

        internal void Enter(Block block)
        {
            m_Block = block;
            m_Next = -1;
            m_Entering = true;
            try { OnEnter(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { m_Entering = false; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CommandInfoAttribute : Attribute
    {
        /// <summary>
        /// The arguments are dropped in this stub; Fungus keeps category, command name, help text
        /// and priority on the attribute for its editor.
        /// </summary>
        public CommandInfoAttribute(string category, string commandName, string helpText, int priority = 0) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class VariablePropertyAttribute : Attribute
    {
        public VariablePropertyAttribute(params Type[] variableTypes) { }
    }
}
