// Stand-in for Fungus's variables (components on the flowchart's object, found by key) and the
// data fields commands use, which hold either a literal value or a variable reference.
using System;
using UnityEngine;

namespace Fungus
{
    public abstract class Variable : MonoBehaviour
    {
        /// Host: the variable's key, as set in the flowchart asset.
        [field: SerializeField] public string Key { get; set; } = "";
    }

    public abstract class VariableBase<T> : Variable
    {
        [SerializeField] protected T value;
        public virtual T Value { get { return value; } set { this.value = value; } }
    }

    public class BooleanVariable : VariableBase<bool> { }
    public class StringVariable : VariableBase<string> { }
    public class GameObjectVariable : VariableBase<GameObject> { }
    public class Rigidbody2DVariable : VariableBase<Rigidbody2D> { }

    [Serializable]
    public struct BooleanData
    {
        public BooleanVariable booleanRef;
        public bool booleanVal;
        public bool Value { get { return booleanRef == null ? booleanVal : booleanRef.Value; } set { if (booleanRef == null) booleanVal = value; else booleanRef.Value = value; } }
    }

    [Serializable]
    public struct StringData
    {
        public StringVariable stringRef;
        public string stringVal;
        public string Value { get { return stringRef == null ? stringVal : stringRef.Value; } set { if (stringRef == null) stringVal = value; else stringRef.Value = value; } }
    }

    [Serializable]
    public struct GameObjectData
    {
        public GameObjectVariable gameObjectRef;
        public GameObject gameObjectVal;
        public GameObject Value { get { return gameObjectRef == null ? gameObjectVal : gameObjectRef.Value; } set { if (gameObjectRef == null) gameObjectVal = value; else gameObjectRef.Value = value; } }
    }
}
