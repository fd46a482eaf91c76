/*
 * Writes a Unity Vector2 as a two-element JSON array [x, y] and reads it back from that shape, so
 * Vector2(3, -1) becomes [3.0, -1.0].
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dravinor.JsonConverter
{
    public class Vector2Converter : JsonConverter<Vector2>
    {
        public override void WriteJson( JsonWriter writer, Vector2 value, JsonSerializer serializer )
        {
            new JArray( value.x, value.y ).WriteTo( writer );
        }

        public override Vector2 ReadJson( JsonReader reader, Type objectType,
                                                Vector2 existingValue, bool hasExistingValue,
                                                JsonSerializer serializer )
        {
            // The existing value is ignored; an array shorter than two elements makes the indexer
            // throw, while elements past the second are skipped.
            JArray array = JArray.Load( reader );
            return new Vector2( (float) array[0], (float) array[1] );
        }
    }
}
