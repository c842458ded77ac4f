/*
 * Lets a .NET formatter store a Vector3 as three named floats, x, y and z, and rebuild it from
 * them.
 */
using System.Runtime.Serialization;
using UnityEngine;

internal sealed class Vector3SerializationSurrogate : ISerializationSurrogate
{
    // Method called to serialize a Vector3 object
    public void GetObjectData(System.Object obj,
                              SerializationInfo info, StreamingContext context)
    {

        Vector3 v = (Vector3)obj;
        info.AddValue("x", v.x);
        info.AddValue("y", v.y);
        info.AddValue("z", v.z);

    }

    // Method called to deserialize a Vector3 object
    public System.Object SetObjectData(System.Object obj,
                         SerializationInfo info, StreamingContext context,
                         ISurrogateSelector selector)
    {

        // Vector3 is a struct, so obj holds a boxed copy, and the edited value has to be boxed
        // again and returned for the formatter to use it.
        Vector3 v = (Vector3)obj;
        v.x = (float)info.GetValue("x", typeof(float));
        v.y = (float)info.GetValue("y", typeof(float));
        v.z = (float)info.GetValue("z", typeof(float));
        obj = v;
        return obj;
    }
}
