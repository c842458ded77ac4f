// Stand-in for Fungus's Block: a named list of commands. Executing enters each command in turn; a command
// moves the block on by calling Continue (at once or later), and the block ends after the last one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fungus
{
    public class Block : MonoBehaviour
    {
        int m_Index = -1;
        int m_Run;
        Action m_OnComplete;

        /// Host: the block's name, as set in the flowchart asset.
        [field: SerializeField] public string BlockName { get; set; } = "New Block";
        /// Host: the commands, in order, as set in the flowchart asset.
        [field: SerializeField] public List<Command> CommandList { get; private set; } = new List<Command>();

        public bool IsExecuting() { return m_Index >= 0; }

        internal void Execute(Flowchart flowchart, int commandIndex, Action onComplete)
        {
            m_OnComplete = onComplete;
            int run = ++m_Run;
            RunFrom(commandIndex, run);
        }

        void RunFrom(int index, int run)
        {
            while (run == m_Run)
            {
                if (index < 0 || index >= CommandList.Count || this == null) { Finish(); return; }
                var command = CommandList[index];
                m_Index = index;
                if (command == null || !command.enabled) { index++; continue; }
                command.Enter(this);
                if (run != m_Run || m_Index != index) return;   // stopped, or moved on from inside OnEnter
                if (command.m_Next < 0) return;                  // waits for a later Continue
                index = command.m_Next;
            }
        }

        internal void Continue(Command command, int next)
        {
            if (m_Index < 0 || CommandList[m_Index] != command) return;
            if (command.m_Entering) { command.m_Next = next; return; }
            RunFrom(next, m_Run);
        }

        void Finish()
        {
            m_Index = -1;
            var done = m_OnComplete;
            m_OnComplete = null;
            done?.Invoke();
        }

        internal void Stop() { m_Run++; m_Index = -1; m_OnComplete = null; }
    }
}
