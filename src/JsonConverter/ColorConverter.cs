/*
 * Serializes a Unity Color as a four-element JSON array [r, g, b, a] and reads it back from the
 * same shape, so Color(1, 0.5, 0, 1) becomes [1.0, 0.5, 0.0, 1.0].
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dravinor.JsonConverter
{
    public class ColorConverter : JsonConverter<Color>
    {
        public override void WriteJson( JsonWriter writer, Color value, JsonSerializer serializer )
        {
            new JArray( value.r, value.g, value.b, value.a ).WriteTo( writer );
        }

        public override Color ReadJson( JsonReader reader, Type objectType,
                                              Color existingValue, bool hasExistingValue,
                                              JsonSerializer serializer )
        {
            // The existing value is ignored; an array with fewer than four elements makes the
            // indexer throw, and elements past the fourth are skipped.
            JArray array = JArray.Load( reader );
            return new Color( (float) array[0], (float) array[1],
                              (float) array[2], (float) array[3] );
        }
    }
}
