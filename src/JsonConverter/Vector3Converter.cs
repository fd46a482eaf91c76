/*
 * Writes a Unity Vector3 as a three-element JSON array [x, y, z] and reads it back from that
 * shape, so Vector3(1, 2, 3) becomes [1.0, 2.0, 3.0].
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dravinor.JsonConverter
{
    public class Vector3Converter : JsonConverter<Vector3>
    {
        public override void WriteJson( JsonWriter writer, Vector3 value, JsonSerializer serializer )
        {
            new JArray( value.x, value.y, value.z ).WriteTo( writer );
        }

        public override Vector3 ReadJson( JsonReader reader, Type objectType,
                                                Vector3 existingValue, bool hasExistingValue,
                                                JsonSerializer serializer )
        {
            // A two-element array such as [1, 2] makes the indexer throw on array[2]; elements
            // past the third are skipped.
            JArray array = JArray.Load( reader );
            return new Vector3( (float) array[0], (float) array[1], (float) array[2] );
        }
    }
}
