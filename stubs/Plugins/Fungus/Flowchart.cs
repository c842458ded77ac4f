// Stand-in for Fungus's Flowchart: blocks and variables are components on its object (made in code by a
// host or test, as Unity loads them from the asset; a prefab's are cloned with it); ExecuteBlock runs a block's commands in order.
using System;
using System.Linq;
using UnityEngine;

namespace Fungus
{
    public class Flowchart : MonoBehaviour
    {
        /// Host: adds an empty block; fill its CommandList with commands added to this object.
        public Block AddBlock(string blockName)
        {
            var b = gameObject.AddComponent<Block>();
            b.BlockName = blockName;
            return b;
        }

        public Block FindBlock(string blockName) { return GetComponents<Block>().FirstOrDefault(b => b.BlockName == blockName); }
        public bool HasBlock(string blockName) { return FindBlock(blockName) != null; }

        public bool ExecuteBlock(string blockName)
        {
            var block = FindBlock(blockName);
            if (block == null) { Debug.LogError("Block " + blockName + " does not exist"); return false; }
            return ExecuteBlock(block);
        }

        public bool ExecuteBlock(Block block, int commandIndex = 0, Action onComplete = null)
        {
            if (block == null) { Debug.LogError("Block must not be null"); return false; }
            if (block.IsExecuting()) { Debug.LogWarning("Block " + block.BlockName + " is already executing"); return false; }
            block.Execute(this, commandIndex, onComplete);
            return true;
        }

        public void StopAllBlocks() { foreach (var b in GetComponents<Block>()) b.Stop(); }

        public Variable GetVariable(string key) { return GetComponents<Variable>().FirstOrDefault(v => v.Key == key); }
        public T GetVariable<T>(string key) where T : Variable { return GetComponents<T>().FirstOrDefault(v => v.Key == key); }

        public void SetBooleanVariable(string key, bool value)
        {
            var v = GetVariable<BooleanVariable>(key);
            if (v != null) v.Value = value; else Debug.LogWarning("Boolean variable " + key + " not found.");
        }
    }
}
