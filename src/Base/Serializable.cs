using Newtonsoft.Json;
using Dravinor.IO;

namespace Dravinor.Base
{
    /// <summary>
    /// An base class for any serializable class to derive from. Implements the JSON serialization interface as well. All
    /// subclasses of this class make use of JObject (Newtonsoft Json JObject) and extend JSerializable to ensure that
    /// classes can use the same interface to serialize to and from JSON objects.
    /// </summary>
    [JsonObject(memberSerialization: MemberSerialization.OptIn)]
    public abstract class Serializable
    {
        /// <summary>
        /// Null or empty input yields null instead of reaching the deserializer.
        /// </summary>
        public static T NewFromJson<T>(string jsonString) where T:Serializable
        {
            if (jsonString != null && jsonString.Length > 0)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonString);
            }
            return default;
        }

        /// <summary>
        /// MemberSerialization.OptIn on the class means only members marked JsonProperty are
        /// written; null members are dropped.
        /// </summary>
        public virtual string ToJsonString(bool indented = true)
        {
            JsonSerializerSettings serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            Formatting formatting = indented ? Formatting.Indented : Formatting.None;
            return JsonConvert.SerializeObject(this, formatting, serializerSettings);
        }

        public virtual bool SaveJsonFile(string filePath, bool indented=true)
        {
            string jsonString = ToJsonString(indented);
            // Returns whatever File.Write reports; the third argument is passed as true on every
            // save.
            return File.Write(filePath, jsonString, true);
        }
    }
}
