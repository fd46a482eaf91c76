// Stand-in for Unity UI Toolkit's USS value parser: turns "width: 100px", "display: none", "color: #fff" ... into inline style values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine.UIElements
{
    internal static class StyleParser
    {
        static readonly Dictionary<string, PropertyInfo> s_Props =
            typeof(IStyle).GetProperties().ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

        // "-unity-background-image-tint-color" -> "unityBackgroundImageTintColor"
        internal static string ToCamel(string uss)
        {
            var parts = uss.Trim().TrimStart('-').Split('-', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return string.Empty;
            return parts[0] + string.Concat(parts.Skip(1).Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
        }

        // Applies one "name: value" declaration; shorthands for margin, padding, border-width/-color/-radius and flex are expanded.
        internal static bool Apply(IStyle style, string ussName, string text)
        {
            ussName = ussName.Trim().ToLowerInvariant();
            text = text.Trim();
            if (text.EndsWith("!important")) text = text.Substring(0, text.Length - 10).Trim();
            switch (ussName)
            {
                case "margin": return Box(style, text, "margin{0}");
                case "padding": return Box(style, text, "padding{0}");
                case "border-width": return Box(style, text, "border{0}Width");
                case "border-color": return Box(style, text, "border{0}Color");
                case "border-radius":
                {
                    var v = SplitValues(text);
                    if (v.Count == 0) return false;
                    string Pick(int i) => v[Math.Min(i, v.Count - 1)];
                    return Set(style, "borderTopLeftRadius", Pick(0)) & Set(style, "borderTopRightRadius", v.Count > 1 ? v[1] : v[0])
                        & Set(style, "borderBottomRightRadius", v.Count > 2 ? v[2] : v[0]) & Set(style, "borderBottomLeftRadius", v.Count > 3 ? v[3] : v.Count > 1 ? v[1] : v[0]);
                }
                case "flex":
                {
                    var v = SplitValues(text);
                    if (v.Count == 0) return false;
                    bool ok = Set(style, "flexGrow", v[0]);
                    if (v.Count > 1) ok &= Set(style, "flexShrink", v[1]);
                    if (v.Count > 2) ok &= Set(style, "flexBasis", v[2]);
                    return ok;
                }
            }
            // USS names that differ from the C# property.
            if (ussName == "-unity-font-style") return Set(style, "unityFontStyleAndWeight", text);
            return Set(style, ToCamel(ussName), text);
        }

        static bool Box(IStyle style, string text, string pattern)
        {
            var v = SplitValues(text);
            if (v.Count == 0) return false;
            string top = v[0], right = v.Count > 1 ? v[1] : top, bottom = v.Count > 2 ? v[2] : top, left = v.Count > 3 ? v[3] : right;
            return Set(style, string.Format(pattern, "Top"), top) & Set(style, string.Format(pattern, "Right"), right)
                & Set(style, string.Format(pattern, "Bottom"), bottom) & Set(style, string.Format(pattern, "Left"), left);
        }

        static List<string> SplitValues(string text)
        {
            var list = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i < text.Length)
                {
                    char c = text[i];
                    if (c == '(') depth++;
                    else if (c == ')') depth--;
                    if (!(char.IsWhiteSpace(c) && depth == 0)) continue;
                }
                if (i > start) list.Add(text.Substring(start, i - start));
                start = i + 1;
            }
            return list;
        }

        static bool Set(IStyle style, string camelName, string text)
        {
            if (!s_Props.TryGetValue(camelName, out var prop)) return false;
            object value = ParseStyleValue(prop.PropertyType, text);
            if (value == null) return false;
            prop.SetValue(style, value);
            return true;
        }

        static StyleKeyword? Keyword(string text) => text.Trim().ToLowerInvariant() switch
        {
            "auto" => StyleKeyword.Auto,
            "none" => StyleKeyword.None,
            "initial" => StyleKeyword.Initial,
            "null" => StyleKeyword.Null,
            _ => null,
        };

        internal static object ParseStyleValue(Type t, string text)
        {
            text = text.Trim();
            var kw = Keyword(text);
            if (t == typeof(StyleLength))
            {
                if (kw.HasValue) return new StyleLength(kw.Value);
                return TryLength(text, out var l) ? new StyleLength(l) : null;
            }
            if (t == typeof(StyleFloat))
            {
                if (kw.HasValue) return new StyleFloat(kw.Value);
                return TryFloat(text, out var f) ? new StyleFloat(f) : null;
            }
            if (t == typeof(StyleInt))
            {
                if (kw.HasValue) return new StyleInt(kw.Value);
                return TryFloat(text, out var f) ? new StyleInt((int)f) : null;
            }
            if (t == typeof(StyleColor))
            {
                if (kw.HasValue && kw != StyleKeyword.None) return new StyleColor(kw.Value);
                return TryColor(text, out var c) ? new StyleColor(c) : null;
            }
            if (t == typeof(StyleBackground))
            {
                if (kw.HasValue) return new StyleBackground(kw.Value);
                var path = ResourcePathFromUrl(text);
                return path == null ? null : new StyleBackground(Resources.Load<Texture2D>(path));
            }
            if (t == typeof(StyleTranslate))
            {
                if (kw.HasValue) return new StyleTranslate(kw.Value);
                var v = SplitValues(text);
                if (v.Count == 0 || !TryLength(v[0], out var x)) return null;
                Length y = 0;
                if (v.Count > 1 && !TryLength(v[1], out y)) return null;
                return new StyleTranslate(new Translate(x, y));
            }
            if (t == typeof(StyleRotate))
            {
                if (kw.HasValue) return new StyleRotate(kw.Value);
                var s = text.ToLowerInvariant();
                float mul = 1;
                // USS angles may also be written in grad, which this stub does not parse: "10grad"
                // ends with "rad", so it is cut to "10g", TryFloat fails and the declaration
                // returns null.
                if (s.EndsWith("deg")) s = s[..^3];
                else if (s.EndsWith("rad")) { s = s[..^3]; mul = 180f / MathF.PI; }
                else if (s.EndsWith("turn")) { s = s[..^4]; mul = 360f; }
                return TryFloat(s, out var a) ? new StyleRotate(new Rotate(Angle.Degrees(a * mul))) : null;
            }
            if (t == typeof(StyleScale))
            {
                if (kw.HasValue) return new StyleScale(kw.Value);
                var v = SplitValues(text);
                if (v.Count == 0 || !TryFloat(v[0], out var sx)) return null;
                float sy = sx;
                if (v.Count > 1 && !TryFloat(v[1], out sy)) return null;
                return new StyleScale(new Scale(new Vector2(sx, sy)));
            }
            if (t == typeof(StyleList<TimeValue>))
            {
                if (kw.HasValue) return new StyleList<TimeValue>(kw.Value);
                var list = new List<TimeValue>();
                foreach (var part in text.Split(','))
                {
                    var s = part.Trim().ToLowerInvariant();
                    if (s.EndsWith("ms") && TryFloat(s[..^2], out var ms)) list.Add(new TimeValue(ms, TimeUnit.Millisecond));
                    else if (s.EndsWith("s") && TryFloat(s[..^1], out var sec)) list.Add(new TimeValue(sec));
                    else if (TryFloat(s, out var plain)) list.Add(new TimeValue(plain));
                    else return null;
                }
                return new StyleList<TimeValue>(list);
            }
            if (t == typeof(StyleList<StylePropertyName>))
            {
                if (kw.HasValue) return new StyleList<StylePropertyName>(kw.Value);
                return new StyleList<StylePropertyName>(text.Split(',').Select(p => new StylePropertyName(p.Trim())).ToList());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(StyleEnum<>))
            {
                var enumType = t.GetGenericArguments()[0];
                if (TryEnum(enumType, text, out var ev)) return Activator.CreateInstance(t, ev);
                if (kw.HasValue) return Activator.CreateInstance(t, kw.Value);
                return null;
            }
            return null;
        }

        internal static bool TryEnum(Type enumType, string text, out object value)
        {
            string key = text.Replace("-", "").Replace("_", "").Trim();
            // USS names a few values differently from the C# enum.
            if (enumType == typeof(FontStyle) && key.Equals("boldanditalic", StringComparison.OrdinalIgnoreCase)) key = "BoldAndItalic";
            foreach (var n in Enum.GetNames(enumType))
                if (string.Equals(n, key, StringComparison.OrdinalIgnoreCase))
                {
                    value = Enum.Parse(enumType, n);
                    return true;
                }
            if (int.TryParse(text, out var i))
            {
                value = Enum.ToObject(enumType, i);
                return true;
            }
            value = null;
            return false;
        }

        internal static bool TryFloat(string text, out float f) =>
            float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f);

        internal static bool TryLength(string text, out Length length)
        {
            var s = text.Trim().ToLowerInvariant();
            if (s == "auto") { length = Length.Auto(); return true; }
            if (s == "none") { length = Length.None(); return true; }
            var unit = LengthUnit.Pixel;
            if (s.EndsWith("%")) { unit = LengthUnit.Percent; s = s[..^1]; }
            else if (s.EndsWith("px")) s = s[..^2];
            if (TryFloat(s, out var f)) { length = new Length(f, unit); return true; }
            length = default;
            return false;
        }

        /// <summary>
        /// Only these names parse as colours here, while USS accepts the full set of CSS colour
        /// keywords; a name such as navy makes TryColor return false and the declaration is
        /// dropped.
        /// </summary>
        static readonly Dictionary<string, Color> s_Named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            ["white"] = new Color(1, 1, 1, 1), ["black"] = new Color(0, 0, 0, 1), ["red"] = new Color(1, 0, 0, 1),
            ["green"] = new Color(0, 128f / 255f, 0, 1), ["lime"] = new Color(0, 1, 0, 1), ["blue"] = new Color(0, 0, 1, 1),
            ["yellow"] = new Color(1, 1, 0, 1), ["gray"] = new Color(0.5f, 0.5f, 0.5f, 1), ["grey"] = new Color(0.5f, 0.5f, 0.5f, 1),
            ["transparent"] = new Color(0, 0, 0, 0), ["clear"] = new Color(0, 0, 0, 0), ["orange"] = new Color(1, 165f / 255f, 0, 1),
            ["cyan"] = new Color(0, 1, 1, 1), ["magenta"] = new Color(1, 0, 1, 1),
        };

        internal static bool TryColor(string text, out Color color)
        {
            var s = text.Trim();
            if (s_Named.TryGetValue(s, out color)) return true;
            if (s.StartsWith("#"))
            {
                var h = s.Substring(1);
                if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
                if ((h.Length == 6 || h.Length == 8) && uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                {
                    if (h.Length == 6) v = (v << 8) | 0xFF;
                    color = new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
                    return true;
                }
                return false;
            }
            var lower = s.ToLowerInvariant();
            if ((lower.StartsWith("rgb(") || lower.StartsWith("rgba(")) && s.EndsWith(")"))
            {
                var inner = s.Substring(s.IndexOf('(') + 1).TrimEnd(')').Split(',');
                if (inner.Length < 3) return false;
                var n = new float[4] { 0, 0, 0, 1 };
                for (int i = 0; i < Math.Min(4, inner.Length); i++)
                    if (!TryFloat(inner[i], out n[i])) return false;
                color = new Color(n[0] / 255f, n[1] / 255f, n[2] / 255f, n[3]);
                return true;
            }
            return false;
        }

        // url("project://database/Assets/Resources/UI/Icons/x.png?...") or resource("UI/Icons/x") -> "UI/Icons/x"
        internal static string ResourcePathFromUrl(string text)
        {
            var s = text.Trim();
            int open = s.IndexOf('(');
            if (open < 0 || !s.EndsWith(")")) return null;
            s = s.Substring(open + 1, s.Length - open - 2).Trim().Trim('"', '\'');
            int q = s.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) s = s.Substring(0, q);
            s = Uri.UnescapeDataString(s);
            int r = s.LastIndexOf("Resources/", StringComparison.Ordinal);
            if (r >= 0) s = s.Substring(r + "Resources/".Length);
            int dot = s.LastIndexOf('.');
            if (dot > s.LastIndexOf('/')) s = s.Substring(0, dot);
            return s;
        }
    }
}
