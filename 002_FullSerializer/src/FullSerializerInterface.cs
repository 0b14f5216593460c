#region

using System;
using FullSerializer;
using UnityEngine;

#endregion

public class FullSerializerInterface : MonoBehaviour {
    /// <summary>
    /// One serializer instance is shared by every call, so any converters or cached type data it
    /// holds apply to all of them.
    /// </summary>
    private static readonly fsSerializer _serializer = new fsSerializer();

    /// <summary>
    ///     Serializes a C# object using fullserializer
    /// </summary>
    /// <param name="value">    The instance of the object to be serialized. </param>
    /// <returns>The serialized data.</returns>
    public static string Serialize(object value) {
        // Uses the runtime type, so the JSON holds the concrete type's fields. A null value throws
        // here, because GetType needs an instance.
        return Serialize(value.GetType(), value);
    }

    /// <summary>
    ///     Serializes a C# object using fullserializer
    /// </summary>
    /// <param name="type">     The declared type of the object to be serialized.</param>
    /// <param name="value">    The instance of the object to be serialized. </param>
    /// <returns>The serialized data.</returns>
    public static string Serialize(Type type, object value) {
        // serialize the data
        fsData data;
        // Throws on failure and also on warnings, so partial results never reach the caller.
        _serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();

        // emit the data via JSON
        return fsJsonPrinter.CompressedJson(data);
    }

    /// <summary>
    ///     Parses the given data and deserializes the stored instance.
    /// </summary>
    /// <param name="type">             The data type to deserialize.</param>
    /// <param name="serializedState">  The serialized state of the instance.</param>
    /// <returns>An instance of type type.</returns>
    public static object Deserialize(Type type, string serializedState) {
        var data = fsJsonParser.Parse(serializedState);
        // Starts null so the serializer creates the instance itself.
        object deserialized = null;
        _serializer.TryDeserialize(data, type, ref deserialized).AssertSuccessWithoutWarnings();
        return deserialized;
    }
}
