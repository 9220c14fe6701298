/*
 * Converts objects to and from JSON text through one shared FullSerializer fsSerializer. Serialize
 * turns a value into fsData and then into a compact or indented string; Deserialize parses a
 * string into fsData and then builds an object of the requested type.
 */
using UnityEngine;
using System;

using FullSerializer;

namespace MisaFen {
    public static class JSONSerializer {
        private static readonly FullSerializer.fsSerializer _serializer = new FullSerializer.fsSerializer();

        public static string Serialize(Type type, object value, bool makePretty = false) {
            // serialize the data
            fsData data;
            // AssertSuccessWithoutWarnings throws when conversion fails or reports warnings, so
            // callers never receive partially serialized output.
            _serializer.TrySerialize(type, value, out data).AssertSuccessWithoutWarnings();

            // emit the data via JSON
            if (makePretty) return fsJsonPrinter.PrettyJson(data);
            return fsJsonPrinter.CompressedJson(data);
        }

        public static object Deserialize(Type type, string serializedState) {
            // step 1: parse the JSON data
            fsData data = fsJsonParser.Parse(serializedState);

            // step 2: deserialize the data
            object deserialized = null;
            // Because deserialized starts as null, the serializer creates a new instance of the
            // given type rather than filling an existing one.
            _serializer.TryDeserialize(data, type, ref deserialized).AssertSuccessWithoutWarnings();

            return deserialized;
        }
    }
}
