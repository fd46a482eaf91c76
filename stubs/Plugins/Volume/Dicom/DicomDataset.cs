// Stand-in for fo-dicom 4 DicomDataset (namespace Dicom): the attributes of a DICOM object, read with Get<T> and written with AddOrUpdate as fo-dicom does (missing tag: Get(tag, n) throws DicomDataException, Get(tag, default) gives the default).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Dicom
{
    public class DicomDataset
    {
        internal readonly SortedDictionary<DicomTag, DicomItem> Items = new SortedDictionary<DicomTag, DicomItem>();

        static readonly HashSet<string> s_TextVRs = new HashSet<string> { "AE", "AS", "CS", "DA", "DS", "DT", "IS", "LO", "LT", "PN", "SH", "ST", "TM", "UC", "UI", "UR", "UT" };
        static readonly HashSet<string> s_SingleValueTextVRs = new HashSet<string> { "LT", "ST", "UT", "UR" };
        internal static bool IsText(string vr) => s_TextVRs.Contains(vr);

        /// <summary>Value n of the tag (all values when T is an array); throws DicomDataException when absent.</summary>
        public T Get<T>(DicomTag tag, int n)
        {
            if (!Items.TryGetValue(tag, out var item)) throw new DicomDataException($"Tag: {tag} not found in dataset");
            return Extract(item, n, false, default(T));
        }

        /// <summary>The tag's value (the whole text for strings, all values for arrays), or defaultValue when absent or empty.</summary>
        public T Get<T>(DicomTag tag, T defaultValue)
        {
            if (!Items.TryGetValue(tag, out var item)) return defaultValue;
            return Extract(item, -1, true, defaultValue);
        }

        /// <summary>Sets the tag to the given values (VR from the dictionary, or the existing element's), adding it if absent.</summary>
        public DicomDataset AddOrUpdate<T>(DicomTag tag, params T[] values)
        {
            // This stub only knows the VRs in DicomTag's short table. Any other tag becomes LO for
            // strings and UN otherwise, where fo-dicom would take the VR from its full dictionary.
            string vr = Items.TryGetValue(tag, out var old) && old.VR != "UN" ? old.VR : DicomTag.VROf(tag) ?? (typeof(T) == typeof(string) ? "LO" : "UN");
            Items[tag] = new DicomItem { Tag = tag, VR = vr, Value = Encode(vr, (values ?? Array.Empty<T>()).Cast<object>().ToArray()) };
            return this;
        }

        // Get(tag, default) without the overload trap (Get<int>(tag, 5) picks the index overload).
        internal T GetValueOrDefault<T>(DicomTag tag, T defaultValue) => Get(tag, defaultValue);

        internal bool Contains(DicomTag tag) => Items.ContainsKey(tag);
        internal void Remove(DicomTag tag) => Items.Remove(tag);
        internal void Add(DicomItem item) => Items[item.Tag] = item;
        internal bool TryGetItem(DicomTag tag, out DicomItem item) => Items.TryGetValue(tag, out item);
        internal DicomDataset Clone()
        {
            var d = new DicomDataset();
            foreach (var kv in Items) d.Items[kv.Key] = kv.Value.Clone();
            return d;
        }

        /// <summary>
        /// Only a SpecificCharacterSet whose text contains 192 switches to UTF-8. Every other term,
        /// and a missing one, falls back to Latin-1 in this stub, whereas fo-dicom maps the other
        /// defined terms to their own encodings.
        /// </summary>
        Encoding TextEncoding =>
            Items.TryGetValue(DicomTag.SpecificCharacterSet, out var cs) && cs.Value != null && Encoding.ASCII.GetString(cs.Value).Contains("192")
                ? Encoding.UTF8 : Encoding.Latin1;

        T Extract<T>(DicomItem item, int n, bool useDefault, T defaultValue)
        {
            var type = typeof(T);
            // In this stub, a sequence or encapsulated pixel data never yields a value: it gives
            // the default or throws. fo-dicom can return such an element through Get, for example
            // as a DicomSequence.
            if (item.Items != null || item.Fragments != null)
            {
                if (useDefault) return defaultValue;
                throw new DicomDataException($"Tag: {item.Tag} holds no plain values");
            }
            object[] values = Values(item);
            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                var array = Array.CreateInstance(elementType, values.Length);
                for (int i = 0; i < values.Length; i++) array.SetValue(ConvertTo(values[i], elementType), i);
                return (T)(object)array;
            }
            if (n < 0)
            {
                if (type == typeof(string) && IsText(item.VR))
                {
                    string whole = TextEncoding.GetString(item.Value).TrimEnd(' ', '\0').TrimStart(' ');
                    return whole.Length == 0 && useDefault ? defaultValue : (T)(object)whole;
                }
                n = 0;
            }
            if (n >= values.Length)
            {
                if (useDefault) return defaultValue;
                throw new DicomDataException($"Tag: {item.Tag} has no value at index {n}");
            }
            try { return (T)ConvertTo(values[n], type); }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
            {
                if (useDefault) return defaultValue;
                throw new DicomDataException($"Tag: {item.Tag} value '{values[n]}' is not a {type.Name}");
            }
        }

        // The element's values: strings for text VRs, numbers for binary VRs.
        object[] Values(DicomItem item)
        {
            byte[] v = item.Value ?? Array.Empty<byte>();
            if (IsText(item.VR))
            {
                string text = TextEncoding.GetString(v);
                if (text.TrimEnd(' ', '\0').Length == 0) return Array.Empty<object>();
                if (s_SingleValueTextVRs.Contains(item.VR)) return new object[] { text.TrimEnd(' ', '\0') };
                return text.Split('\\').Select(s => (object)s.Trim(' ', '\0')).ToArray();
            }
            switch (item.VR)
            {
                case "US": case "OW": return Read(v, 2, o => BitConverter.ToUInt16(v, o));
                case "SS": return Read(v, 2, o => BitConverter.ToInt16(v, o));
                case "UL": case "OL": return Read(v, 4, o => BitConverter.ToUInt32(v, o));
                case "SL": return Read(v, 4, o => BitConverter.ToInt32(v, o));
                case "FL": case "OF": return Read(v, 4, o => BitConverter.ToSingle(v, o));
                case "FD": case "OD": return Read(v, 8, o => BitConverter.ToDouble(v, o));
                case "SV": return Read(v, 8, o => BitConverter.ToInt64(v, o));
                case "UV": case "OV": return Read(v, 8, o => BitConverter.ToUInt64(v, o));
                case "AT": return Read(v, 4, o => (uint)(BitConverter.ToUInt16(v, o) << 16 | BitConverter.ToUInt16(v, o + 2)));
                default: return v.Select(b => (object)b).ToArray();
            }
        }

        static object[] Read(byte[] v, int size, Func<int, object> at)
        {
            var r = new object[v.Length / size];
            for (int i = 0; i < r.Length; i++) r[i] = at(i * size);
            return r;
        }

        static object ConvertTo(object value, Type type)
        {
            if (type == typeof(string)) return value is string s ? s : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(object) || type.IsInstanceOfType(value)) return value;
            if (value is string text) value = double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        byte[] Encode(string vr, object[] values)
        {
            if (IsText(vr) || vr == "UN" && values.All(v => v is string))
            {
                string joined = string.Join("\\", values.Select(v => ConvertTo(v, typeof(string))));
                var bytes = (vr == "UN" ? Encoding.UTF8 : TextEncoding).GetBytes(joined);
                if (bytes.Length % 2 == 1) bytes = bytes.Append(vr == "UI" ? (byte)0 : (byte)' ').ToArray();
                return bytes;
            }
            var nums = values.Where(v => !(v is string s && s.Trim().Length == 0)).ToArray();
            var buffer = new List<byte>();
            foreach (var v in nums)
                switch (vr)
                {
                    case "US": case "OW": buffer.AddRange(BitConverter.GetBytes((ushort)ConvertTo(v, typeof(ushort)))); break;
                    case "SS": buffer.AddRange(BitConverter.GetBytes((short)ConvertTo(v, typeof(short)))); break;
                    case "AT": { uint at = (uint)ConvertTo(v, typeof(uint)); buffer.AddRange(BitConverter.GetBytes((ushort)(at >> 16))); buffer.AddRange(BitConverter.GetBytes((ushort)at)); break; }
                    case "UL": case "OL": buffer.AddRange(BitConverter.GetBytes((uint)ConvertTo(v, typeof(uint)))); break;
                    case "SL": buffer.AddRange(BitConverter.GetBytes((int)ConvertTo(v, typeof(int)))); break;
                    case "FL": case "OF": buffer.AddRange(BitConverter.GetBytes((float)ConvertTo(v, typeof(float)))); break;
                    case "FD": case "OD": buffer.AddRange(BitConverter.GetBytes((double)ConvertTo(v, typeof(double)))); break;
                    case "SV": buffer.AddRange(BitConverter.GetBytes((long)ConvertTo(v, typeof(long)))); break;
                    case "UV": case "OV": buffer.AddRange(BitConverter.GetBytes((ulong)ConvertTo(v, typeof(ulong)))); break;
                    default: buffer.Add((byte)ConvertTo(v, typeof(byte))); break;
                }
            if (buffer.Count % 2 == 1) buffer.Add(0);
            return buffer.ToArray();
        }
    }
}
