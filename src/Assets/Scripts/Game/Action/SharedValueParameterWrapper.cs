/*
 * Turns Behavior Designer SharedVariable values into bytes for network messages and back. A
 * singleton registry built by reflection maps each concrete wrapper class to the short type name
 * of the SharedVariable it handles. Serialize looks up the wrapper by the variable's runtime type
 * name; the wrapper writes its own protobuf payload and wraps it in a SharedValueParameterWrapper
 * envelope holding that name and the payload bytes. Deserialize reads the envelope, finds the
 * wrapper by the stored name and lets it build a new SharedVariable. Transform and GameObject
 * values travel as unit instance IDs and are resolved on the receiver through UnitMgr.
 */
using BehaviorDesigner.Runtime;
using Mivador;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnitSpawn;
using UnityEngine;

/// <summary>
/// 一种类型SharedValueParameterWrapper一个实例
/// 管理所有 ISharedValueParameterWrapper 派生类实例
/// </summary>
public class SharedValueParameterWrapperMgr : Mivador.Singleton<SharedValueParameterWrapperMgr>
{
    /// <summary>
    /// Keyed by the handled variable's short type name, so "SharedInt" maps to the one
    /// SharedIntWrapper instance.
    /// </summary>
    private Dictionary<string, ISharedValueParameterWrapper> _dict;

    private SharedValueParameterWrapperMgr() { }

    protected override void InitDataAfterInstance()
    {
        //将实现 ISharedValueParameterWrapper 接口的类用 ClassTypeName 作为key进行存储
        Type type = typeof(ISharedValueParameterWrapper);

        // Each wrapper needs a public parameterless constructor, and the abstract
        // SharedWrapperBase is excluded by the IsAbstract check. Two wrappers for the same
        // variable type would give duplicate keys, which makes ToDictionary throw.
        _dict = Assembly.GetExecutingAssembly().GetTypes()
            .Where(m => m.GetInterfaces().Contains(type) && m.IsClass && !m.IsAbstract)
            .Select(m => new { Instance = Activator.CreateInstance(m) as ISharedValueParameterWrapper })
            .Where(m => m.Instance != null)
            .ToDictionary(k => k.Instance.ClassTypeName, v => v.Instance);

        _dict = _dict == null ? new Dictionary<string, ISharedValueParameterWrapper>() : _dict;
    }

    public ISharedValueParameterWrapper Get(string className)
    {
        ISharedValueParameterWrapper arrapper = null;
        // An unknown name leaves the result null, so callers receive null rather than an
        // exception.
        _dict.TryGetValue(className, out arrapper);

        return arrapper;
    }
}

/// <summary>
/// Envelope sent on the wire: the type name chooses the wrapper on the receiving side, and
/// InstanceContent holds that wrapper's own protobuf payload.
/// </summary>
[ProtoContract]
public class SharedValueParameterWrapper
{
    /// <summary>
    /// 类名
    /// </summary>
    [ProtoMember(1)]
    public string ClassTypeName;
    /// <summary>
    /// 实例序列化后的字节数组
    /// </summary>
    [ProtoMember(2)]
    public byte[] InstanceContent;

    /// <summary>
    /// 序列化
    /// </summary>
    /// <param name="v"></param>
    /// <returns></returns>
    public static byte[] Serialize(SharedVariable v)
    {
        byte[] sharedVariableContent = null;

        // The lookup uses the runtime type's short Name, which must equal typeof(T).Name in the
        // matching SharedWrapperBase. A variable type with no registered wrapper yields null.
        ISharedValueParameterWrapper wrapper = SharedValueParameterWrapperMgr.shared.Get(v.GetType().Name);

        if (wrapper != null)
        {
            sharedVariableContent = wrapper.Serialize(v);
        }

        return sharedVariableContent;
    }

    /// <summary>
    /// 反序列化
    /// </summary>
    /// <returns></returns>
    public static SharedVariable Deserialize(byte[] content)
    {
        // Null or empty content yields null, and UnitDoAction then leaves that parameter out.
        if (content == null || content.Length == 0)
        {
            return null;
        }

        SharedVariable sharedVariable = null;

        SharedValueParameterWrapper wrapper = null;
        using (MemoryStream ms = new MemoryStream())
        {
            ms.Write(content, 0, content.Length);
            ms.Position = 0;

            wrapper = ProtoBuf.Serializer.Deserialize<SharedValueParameterWrapper>(ms);
        }

        // An envelope without a type name cannot choose a wrapper, so null is returned.
        if (string.IsNullOrEmpty(wrapper.ClassTypeName))
        {
            return null;
        }

        ISharedValueParameterWrapper wpr = SharedValueParameterWrapperMgr.shared.Get(wrapper.ClassTypeName);

        if (wpr != null)
        {
            // Only the inner payload is passed on; the wrapper reads its own protobuf type from
            // it.
            sharedVariable = wpr.Deserialize(wrapper.InstanceContent);
        }

        return sharedVariable;
    }
}

/// <summary>
/// 支持序列化与反序列化
/// </summary>
public interface ISharedValueParameterWrapper
{
    /// <summary>
    /// Used as the registry key and written into every envelope this wrapper produces.
    /// </summary>
    string ClassTypeName { get; }

    byte[] Serialize(SharedVariable sv);

    SharedVariable Deserialize(byte[] content);
}

/// <summary>
/// T is the SharedVariable subtype handled, so SharedWrapperBase&lt;SharedInt&gt; reports
/// "SharedInt" as its ClassTypeName.
/// </summary>
public abstract class SharedWrapperBase<T> : ISharedValueParameterWrapper
{
    public string ClassTypeName
    {
        get
        {
            return typeof(T).Name;
        }
    }

    /// <summary>
    /// 在序列化 SharedVariable 后调用，用于序列化T
    /// </summary>
    /// <param name="sv"></param>
    /// <param name="ms"></param>
    protected abstract void OnSerialized(MemoryStream ms, SharedVariable sv);

    /// <summary>
    /// 反序列化时调用， 用于构造SharedVariable 对象
    /// </summary>
    /// <param name="ms"></param>
    /// <returns></returns>
    protected abstract SharedVariable OnDeserialized(MemoryStream ms);

    /// <summary>
    /// 序列化
    /// </summary>
    /// <param name="o"></param>
    public byte[] Serialize(SharedVariable o)
    {
        // Works in two passes: the subclass writes the inner payload, and that payload is then
        // wrapped in the envelope. If OnSerialized returns early without writing, the envelope
        // still carries the type name with an empty payload.
        byte[] wrapperContent = null;
        byte[] contentContent = null;

        using (MemoryStream ms = new MemoryStream())
        {
            OnSerialized(ms, o as SharedVariable);
            ms.Position = 0;
            contentContent = ms.ToArray();
        }

        SharedValueParameterWrapper wrapper = new SharedValueParameterWrapper();
        wrapper.ClassTypeName = ClassTypeName;
        wrapper.InstanceContent = contentContent;

        // A second stream is used so the envelope bytes do not mix with the inner payload bytes.
        using (MemoryStream ms = new MemoryStream())
        {
            Serializer.Serialize<SharedValueParameterWrapper>(ms, wrapper);
            ms.Position = 0;
            wrapperContent = ms.ToArray();
        }

        return wrapperContent;
    }

    /// <summary>
    /// 反序列化
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    public SharedVariable Deserialize(byte[] content)
    {
        SharedVariable sv = null;

        using (MemoryStream ms = new MemoryStream())
        {
            // The content is copied into a new stream positioned at 0, so OnDeserialized reads
            // from its start.
            ms.Write(content, 0, content.Length);
            ms.Position = 0;

            sv = OnDeserialized(ms);
        }

        return sv;
    }
}

/// <summary>
/// Carries a SharedInt as protobuf field 1. The registered instance's x is overwritten on every
/// call and the instance itself is written out.
/// </summary>
[ProtoContract]
public class SharedIntWrapper : SharedWrapperBase<SharedInt>
{
    [ProtoMember(1)]
    public int x;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedInt sharedInt = sv as SharedInt;
        if (sharedInt == null) return;

        x = sharedInt.Value;
        // Serializes the whole wrapper object, so its protobuf fields make up the inner payload.
        Serializer.Serialize<SharedIntWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedInt int_ = new SharedInt();
        // Deserializing creates a new wrapper object; the registered instance's fields are not
        // used for reading.
        SharedIntWrapper ct = Serializer.Deserialize<SharedIntWrapper>(ms);
        int_.Value = ct.x;

        return int_;
    }
}

/// <summary>
/// Same scheme as the int wrapper, with one float in field 1.
/// </summary>
[ProtoContract]
public class SharedFloatWrapper : SharedWrapperBase<SharedFloat>
{
    [ProtoMember(1)]
    public float x;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedFloat sharedInt = sv as SharedFloat;
        if (sharedInt == null) return;

        x = sharedInt.Value;
        Serializer.Serialize<SharedFloatWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedFloat int_ = new SharedFloat();
        SharedFloatWrapper ct = Serializer.Deserialize<SharedFloatWrapper>(ms);
        int_.Value = ct.x;

        return int_;
    }
}

/// <summary>
/// Stores the quaternion's four components as fields 1 to 4 in x, y, z, w order. They are rebuilt
/// with the Quaternion(x, y, z, w) constructor, which takes them in that same order.
/// </summary>
[ProtoContract]
public class SharedQuaternionWrapper : SharedWrapperBase<SharedQuaternion>
{
    [ProtoMember(1)]
    public float x;
    [ProtoMember(2)]
    public float y;
    [ProtoMember(3)]
    public float z;
    [ProtoMember(4)]
    public float w;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedQuaternion sharedInt = sv as SharedQuaternion;
        if (sharedInt == null) return;

        Quaternion v = sharedInt.Value;
        x = v.x;
        y = v.y;
        z = v.z;
        w = v.w;

        Serializer.Serialize<SharedQuaternionWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedQuaternion int_ = new SharedQuaternion();
        SharedQuaternionWrapper ct = Serializer.Deserialize<SharedQuaternionWrapper>(ms);
        int_.Value = new Quaternion(ct.x, ct.y, ct.z, ct.w);

        return int_;
    }
}
/// <summary>
/// Stores the vector's three components as fields 1 to 3 and rebuilds a new Vector3 from them.
/// </summary>
[ProtoContract]
public class SharedVector3Wrapper : SharedWrapperBase<SharedVector3>
{
    [ProtoMember(1)]
    public float x;
    [ProtoMember(2)]
    public float y;
    [ProtoMember(3)]
    public float z;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedVector3 sharedInt = sv as SharedVector3;
        if (sharedInt == null) return;

        Vector3 v = sharedInt.Value;
        x = v.x;
        y = v.y;
        z = v.z;
       
        Serializer.Serialize<SharedVector3Wrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedVector3 int_ = new SharedVector3();
        SharedVector3Wrapper ct = Serializer.Deserialize<SharedVector3Wrapper>(ms);
        int_.Value = new Vector3(ct.x, ct.y, ct.z);

        return int_;
    }
}

/// <summary>
/// Stores the vector's two components as fields 1 and 2 and rebuilds a new Vector2 from them.
/// </summary>
[ProtoContract]
public class SharedVector2Wrapper : SharedWrapperBase<SharedVector2>
{
    [ProtoMember(1)]
    public float x;
    [ProtoMember(2)]
    public float y;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedVector2 sharedInt = sv as SharedVector2;
        if (sharedInt == null) return;

        Vector2 v = sharedInt.Value;
        x = v.x;
        y = v.y;

        Serializer.Serialize<SharedVector2Wrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedVector2 int_ = new SharedVector2();
        SharedVector2Wrapper ct = Serializer.Deserialize<SharedVector2Wrapper>(ms);
        int_.Value = new Vector2(ct.x, ct.y);

        return int_;
    }
}

/// <summary>
/// Same scheme as the int wrapper, with one bool in field 1.
/// </summary>
[ProtoContract]
public class SharedBoolWrapper : SharedWrapperBase<SharedBool>
{
    [ProtoMember(1)]
    public bool Value;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedBool sharedInt = sv as SharedBool;
        if (sharedInt == null) return;

        Value = sharedInt.Value;
      
        Serializer.Serialize<SharedBoolWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedBool int_ = new SharedBool();
        SharedBoolWrapper ct = Serializer.Deserialize<SharedBoolWrapper>(ms);
        int_.Value = ct.Value;

        return int_;
    }
}

/// <summary>
/// Sends a Transform as the unit instance ID of its UnitController rather than as object data. A
/// value of -1 marks the absence of a unit.
/// </summary>
[ProtoContract]
public class SharedTransformWrapper : SharedWrapperBase<SharedTransform>
{
    [ProtoMember(1)]
    public int UnitInstanceID = -1;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedTransform sharedInt = sv as SharedTransform;
        // A null variable or a null Transform writes no payload.
        if (sharedInt == null || sharedInt.Value == null) return;

        //从GameObject获取唯一实例ID
        var unitCtrl = sharedInt.Value.GetComponent<SeldaVan.UnitController>();
        // Only objects carrying a UnitController have an instance ID to send, so any other
        // Transform writes nothing.
        if(unitCtrl == null) return;

        UnitInstanceID = unitCtrl.UnitInstanceID;
        
        Serializer.Serialize<SharedTransformWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedTransform int_ = new SharedTransform();
        SharedTransformWrapper ct = Serializer.Deserialize<SharedTransformWrapper>(ms);

        // The received ID is copied into this registered instance's field before the lookup.
        UnitInstanceID = ct.UnitInstanceID;

        //通过实例ID查找出接收端自己的gameobject
        if (UnitInstanceID >= 0)
        {
            // Resolves the ID to the receiver's own unit: ID 12 gives the transform of the object
            // that UnitMgr holds under 12. A negative ID or an unknown unit leaves Value unset.
            GameObject go = UnitMgr.shared.GetUnit(UnitInstanceID);

            if (go != null)
            {
                int_.Value = go.transform;
            }
        }        

        return int_;
    }
}

/// <summary>
/// Same scheme as the Transform wrapper, but it sends a GameObject's unit instance ID and resolves
/// that ID back to the GameObject.
/// </summary>
[ProtoContract]
public class SharedGameObjectWrapper : SharedWrapperBase<SharedGameObject>
{
    [ProtoMember(1)]
    public int UnitInstanceID = -1;

    protected override void OnSerialized(MemoryStream ms, SharedVariable sv)
    {
        SharedGameObject sharedInt = sv as SharedGameObject;
        // A null variable or a null GameObject writes no payload.
        if (sharedInt == null || sharedInt.Value == null) return;

        //从GameObject获取唯一实例ID
        var unitCtrl = sharedInt.Value.GetComponent<SeldaVan.UnitController>();
        // A GameObject without a UnitController has no instance ID to send, so nothing is written.
        if (unitCtrl == null) return;

        UnitInstanceID = unitCtrl.UnitInstanceID;

        Serializer.Serialize<SharedGameObjectWrapper>(ms, this);
    }

    protected override SharedVariable OnDeserialized(MemoryStream ms)
    {
        SharedGameObject int_ = new SharedGameObject();
        SharedGameObjectWrapper ct = Serializer.Deserialize<SharedGameObjectWrapper>(ms);

        UnitInstanceID = ct.UnitInstanceID;

        //通过实例ID查找出接收端自己的gameobject
        if (UnitInstanceID >= 0)
        {
            // Looks the ID up in UnitMgr on the receiver. A negative ID or an unknown unit leaves
            // Value unset.
            GameObject go = UnitMgr.shared.GetUnit(UnitInstanceID);

            if (go != null)
            {
                int_.Value = go;
            }
        }

        return int_;
    }
}
