/*
 * Installs a global default for Newtonsoft.Json, so JsonConvert calls that rely on the default
 * settings use the Vector2, Vector3 and Color converters of this namespace.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Dravinor.JsonConverter
{
    public static class JsonCustomSettings
    {
        /// <summary>
        ///     Configures the default Json serializer settings with the custom converters.
        /// </summary>
        public static void ConfigureJsonInternal()
        {
            // The factory replaces any earlier DefaultSettings and builds a new settings object on
            // each call, so changes a caller makes to one instance do not carry into later ones.
            JsonConvert.DefaultSettings = () => 
            {
                var settings = new JsonSerializerSettings();

                settings.Converters.Add( new Vector2Converter() );
                settings.Converters.Add( new Vector3Converter() );
                settings.Converters.Add( new ColorConverter() );

                return settings;
            };
        }
    }
}
