/*
 * Adds Json.NET helpers for renaming a token and for reading typed fields that tolerate missing or
 * badly typed values. GetField reads one name, and SearchField tries several names in order, with
 * a params overload that forwards to the list version. The ToStringOfList helpers build a
 * bracketed, quoted text form of a value or a list.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Dravinor
{
    public static class JsonExtensions
    {

        /// <summary>
        /// Renames the name of the current [part within] the provided <see cref="Newtonsoft.Json.Linq.JToken"/>.
        /// </summary>
        /// <param name="token"><see cref="Newtonsoft.Json.Linq.JToken"/> to rename.</param>
        /// <param name="newName">The new name to rename the current <see cref="Newtonsoft.Json.Linq.JToken"/> to.</param>
        public static void Rename(this JToken token, string newName)
        {
            // When called on a property's value, the parent is the JProperty that holds it, and
            // that whole property is swapped for a new one with the new name and the same value.
            JToken parent = (JToken)token.Parent;
            if (parent == null) { throw new InvalidOperationException("The parent is missing."); }
            JProperty newToken = new(newName, token);
            parent.Replace(newToken);
        }

        public static T GetField<T>(this JObject jObject, string fieldName, bool ignoreCase = true, T defaultValue = default)
        {
            if (jObject == null) {
                return defaultValue;
            }

            // Case-insensitive matching is the default, so asking for "name" also finds a field
            // "Name".
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (jObject.TryGetValue(fieldName, comparison, out JToken field)) {
                try {
                    // If the value can't convert to T, the caller gets defaultValue instead of an
                    // exception.
                    return field.ToObject<T>();
                }
                catch {
                    return defaultValue;
                }
            }
            else {
                return defaultValue;
            }
        }

        public static T SearchField<T>(this JObject jObject, IEnumerable<string> searchList, bool ignoreCase = true, T defaultValue = default)
        {
            if (jObject == null) {
                return defaultValue;
            }

            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            // Names are tried in the given order, and the first one that exists and converts wins.
            // A field that exists but fails to convert is skipped, and the search moves on to the
            // next name.
            foreach (var fieldName in searchList) {
                if (jObject.TryGetValue(fieldName, comparison, out JToken field)) {
                    try {
                        T searchResult = field.ToObject<T>();
                        return searchResult;
                    }
                    catch { }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// SearchField over names given one by one, ignoring case, with default(T) when none matches.
        /// </summary>
        public static T SearchField<T>(this JObject jObject, params string[] searchList)
        {
            // The cast picks the IEnumerable overload instead of calling this params overload
            // again.
            return jObject.SearchField(searchList as IEnumerable<string>, true, default(T));
        }

        public static string ToStringOfList(this object obj) {
            // Wraps any value in brackets and quotes: 5 becomes ["5"].
            return $"[\"{obj}\"]";
        }

        public static string ToStringOfList<T>(this List<T> list) {
            string listAsString = "[";
            int count = 0;
            foreach (T obj in list) {
                if (count > 0) {
                    listAsString += ", ";
                }
                // Each element goes through the object overload, so the list {1, 2} becomes
                // [["1"], ["2"]] and an empty list becomes [].
                listAsString += ((T)obj).ToStringOfList();
                count++;
            }
            listAsString += "]";
            return listAsString;
        }

    }

}
