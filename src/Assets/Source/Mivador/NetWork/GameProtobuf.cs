/*
 * Carries a 3D vector through protobuf-net, with x, y and z as fields 1 to 3. It converts
 * implicitly to Unity's Vector3 and explicitly back.
 */
using ProtoBuf;
using UnityEngine;

#pragma warning disable CS0660, CS0661
[ProtoContract]
public class Vector3_Proto
{
    [ProtoMember(1)]
    public float x;
    [ProtoMember(2)]
    public float y;
    [ProtoMember(3)]
    public float z;

    public Vector3_Proto()
    {
    }

    public Vector3_Proto(float nx, float ny, float nz)
    {
        x = nx;
        y = ny;
        z = nz;
    }

    #region operator
    /// <summary>
    /// This conversion reads rhs's fields, so converting a null Vector3_Proto throws.
    /// </summary>
    public static implicit operator Vector3(Vector3_Proto rhs) => new Vector3 { x = rhs.x, y = rhs.y, z = rhs.z };
    public static explicit operator Vector3_Proto(Vector3 rhs) => new Vector3_Proto { x = rhs.x, y = rhs.y, z = rhs.z };
    #endregion
}
#pragma warning restore CS0660, CS0661
