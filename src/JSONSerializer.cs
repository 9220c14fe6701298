/*
 * Converts objects to and from JSON text through one shared FullSerializer instance. Any failure
 * or warning from FullSerializer becomes an exception instead of a partial result.
 */
using System;

using UnityEngine;
using FullSerializer;


public static class JSONSerializer
{
    private static readonly fsSerializer _serializer = new fsSerializer();

    public static string Serialize(Type type, System.Object value, bool makePretty = false)
    {
        // serialize the data
        fsData data;
        // The runtime type is passed so FullSerializer picks the converter for that type.
        _serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();

        // emit the data via JSON
        if ( makePretty )
        {
            return fsJsonPrinter.PrettyJson(data);
        }
        else
        {
            return fsJsonPrinter.CompressedJson(data);
        }
    }

    public static System.Object Deserialize(Type type, string serializedState)
    {
        // step 1: parse the JSON data
        fsData data = fsJsonParser.Parse(serializedState);
        // step 2: deserialize the data
        System.Object deserialized = null;
        // Starting from null lets the serializer construct a new instance of the requested type.
        _serializer.TryDeserialize(data, type, ref deserialized).AssertSuccessWithoutWarnings();

        return deserialized;
    }
}
