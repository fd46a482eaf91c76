/*
 * Unity runs the attributed method automatically before the first scene loads, so the custom JSON
 * converters are registered before scene code serializes data.
 */
using UnityEngine;

namespace Dravinor.JsonConverter
{
    public static class RuntimeJsonSettings
    {
        /// <summary>
        ///     Configure runtime Json settings.
        /// </summary>
        [RuntimeInitializeOnLoadMethod( RuntimeInitializeLoadType.BeforeSceneLoad )]
        public static void ApplyCustomConverters()
        {
            JsonCustomSettings.ConfigureJsonInternal();
        }
    }
}
