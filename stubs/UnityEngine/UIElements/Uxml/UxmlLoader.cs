// Stand-in for Unity UI Toolkit's UXML importer and cloner: builds elements from a parsed .uxml; `ui:` tags are built-in types, other tags full type names; attributes set built-in properties and [UxmlAttribute] members.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    internal static class UxmlLoader
    {
        const string UiNamespace = "UnityEngine.UIElements";
        static readonly string[] s_BuiltinNamespaces = { "UnityEngine.UIElements", "UnityEditor.UIElements" };
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        [ThreadStatic] static int s_Depth;

        // ---- cloning ----
        internal static void CloneInto(VisualTreeAsset asset, VisualElement target)
        {
            if (asset.root == null) return;
            if (++s_Depth > 32)
            {
                s_Depth--;
                throw new InvalidOperationException($"UXML templates nest too deeply (recursive template in {asset.name}?)");
            }
            try
            {
                var templates = ReadTemplates(asset);
                foreach (var child in asset.root.Elements())
                    BuildChild(asset, templates, child, target);
            }
            finally
            {
                s_Depth--;
            }
        }

        static Dictionary<string, string> ReadTemplates(VisualTreeAsset asset)
        {
            var d = new Dictionary<string, string>();
            foreach (var t in asset.root.Elements().Where(e => e.Name.LocalName == "Template"))
            {
                var n = (string)t.Attribute("name");
                var src = (string)t.Attribute("src") ?? (string)t.Attribute("path");
                if (n != null && src != null) d[n] = src;
            }
            return d;
        }

        internal static IEnumerable<VisualTreeAsset> Templates(VisualTreeAsset asset)
        {
            if (asset.root == null) yield break;
            foreach (var src in ReadTemplates(asset).Values)
            {
                var t = ResolveTemplate(asset, src);
                if (t != null) yield return t;
            }
        }

        internal static IEnumerable<StyleSheet> StyleSheets(VisualTreeAsset asset)
        {
            if (asset.root == null) yield break;
            foreach (var s in asset.root.Descendants().Where(e => e.Name.LocalName == "Style"))
            {
                var sheet = ResolveStyleSheet(asset, (string)s.Attribute("src") ?? (string)s.Attribute("path"));
                if (sheet != null) yield return sheet;
            }
        }

        static void BuildChild(VisualTreeAsset asset, Dictionary<string, string> templates, XElement xe, VisualElement parent)
        {
            switch (xe.Name.LocalName)
            {
                // Unlike Unity, which resolves template and style references through its asset
                // database at import, this stub finds them at clone time: first as a file next to
                // this .uxml, then under a Resources folder.
                case "Template":
                case "AttributeOverrides":
                    return;
                case "Style":
                {
                    var sheet = ResolveStyleSheet(asset, (string)xe.Attribute("src") ?? (string)xe.Attribute("path"));
                    if (sheet != null) parent.styleSheets.Add(sheet);
                    return;
                }
            }
            var ve = Create(asset, templates, xe);
            if (ve == null) return;
            parent.Add(ve);
            foreach (var child in xe.Elements())
                BuildChild(asset, templates, child, ve);
            if (ve is TemplateContainer tc && xe.Name.LocalName == "Instance")
                ApplyOverrides(tc, xe);
        }

        static VisualElement Create(VisualTreeAsset asset, Dictionary<string, string> templates, XElement xe)
        {
            var attrs = xe.Attributes().Where(a => !a.IsNamespaceDeclaration)
                .GroupBy(a => a.Name.LocalName).ToDictionary(g => g.Key, g => g.Last().Value);
            var bag = new UxmlAttributeBag(attrs);
            VisualElement ve;

            if (xe.Name.LocalName == "Instance")
            {
                var templateName = attrs.TryGetValue("template", out var tn) ? tn : null;
                string src = null;
                if (templateName != null) templates.TryGetValue(templateName, out src);
                src ??= attrs.TryGetValue("src", out var s2) ? s2 : null;
                var tAsset = src != null ? ResolveTemplate(asset, src) : null;
                var tc = new TemplateContainer(templateName ?? tAsset?.name, tAsset);
                if (tAsset != null) CloneInto(tAsset, tc);
                else Debug.LogWarning($"UXML {asset.name}: template '{templateName ?? src}' not found");
                ve = tc;
                ApplyAttributes(ve, attrs, skip: new[] { "template", "src" });
                return ve;
            }

            var type = ResolveType(xe.Name);
            if (type == null)
            {
                Debug.LogWarning($"UXML {asset.name}: unknown element <{xe.Name.LocalName}> ({xe.Name.NamespaceName}); using a VisualElement");
                ve = new VisualElement();
                ApplyAttributes(ve, attrs, null);
                return ve;
            }

            var factoryType = type.GetNestedType("UxmlFactory", BindingFlags.Public | BindingFlags.NonPublic);
            // Unlike Unity, built-in UI Toolkit controls never go through a UxmlFactory here.
            // Their attributes are mapped to properties by name through reflection instead.
            if (factoryType != null && factoryType.DeclaringType == type && typeof(IUxmlFactory).IsAssignableFrom(factoryType)
                && type.Assembly != typeof(VisualElement).Assembly)
            {
                var factory = (IUxmlFactory)Activator.CreateInstance(factoryType, true);
                ve = factory.Create(bag, new CreationContext(null, asset));
                ApplyClassAndStyle(ve, attrs);
                return ve;
            }

            ve = (VisualElement)Activator.CreateInstance(type, true);
            ApplyAttributes(ve, attrs, null);
            return ve;
        }

        // ---- attributes ----
        internal static void ApplyCommonAttributes(VisualElement ve, IUxmlAttributes bag)
        {
            if (bag.TryGetAttributeValue("name", out var name)) ve.name = name;
            if (bag.TryGetAttributeValue("tooltip", out var tooltip)) ve.tooltip = tooltip;
            if (bag.TryGetAttributeValue("view-data-key", out var vdk)) ve.viewDataKey = vdk;
            if (bag.TryGetAttributeValue("picking-mode", out var pm) && StyleParser.TryEnum(typeof(PickingMode), pm, out var pmv)) ve.pickingMode = (PickingMode)pmv;
            if (bag.TryGetAttributeValue("focusable", out var f) && bool.TryParse(f, out var fv)) ve.focusable = fv;
            if (bag.TryGetAttributeValue("tabindex", out var ti) && int.TryParse(ti, out var tiv)) ve.tabIndex = tiv;
            if (bag.TryGetAttributeValue("enabled", out var en) && bool.TryParse(en, out var env)) ve.SetEnabled(env);
        }

        /// <summary>
        /// content-container, data-source, data-source-path, data-source-type, usage-hints and
        /// language-direction are listed only so that they are skipped. This stub never applies
        /// them, unlike Unity, which uses content-container to set a template's content container.
        /// </summary>
        static readonly HashSet<string> s_Common = new HashSet<string>
        {
            "name", "tooltip", "view-data-key", "picking-mode", "focusable", "tabindex", "enabled", "class", "style",
            "content-container", "data-source", "data-source-path", "data-source-type", "usage-hints", "language-direction",
        };

        static void ApplyClassAndStyle(VisualElement ve, Dictionary<string, string> attrs)
        {
            if (attrs.TryGetValue("class", out var cls))
                foreach (var c in cls.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                    ve.AddToClassList(c);
            if (attrs.TryGetValue("style", out var style))
                foreach (var decl in style.Split(';'))
                {
                    int colon = decl.IndexOf(':');
                    if (colon <= 0) continue;
                    StyleParser.Apply(ve.style, decl.Substring(0, colon), decl.Substring(colon + 1));
                }
        }

        static void ApplyAttributes(VisualElement ve, Dictionary<string, string> attrs, string[] skip)
        {
            ApplyCommonAttributes(ve, new UxmlAttributeBag(attrs));
            ApplyClassAndStyle(ve, attrs);
            var rest = attrs.Where(kv => !s_Common.Contains(kv.Key) && (skip == null || !skip.Contains(kv.Key))).ToList();
            if (rest.Count == 0) return;

            // [UxmlAttribute] members, in declaration order (base types first, fields before properties).
            var handled = new HashSet<string>();
            foreach (var m in UxmlMembers(ve.GetType()))
            {
                if (!attrs.TryGetValue(m.uxmlName, out var text) || skip?.Contains(m.uxmlName) == true || s_Common.Contains(m.uxmlName)) continue;
                handled.Add(m.uxmlName);
                SetMember(ve, m.member, text);
            }

            // Built-in attributes of UI Toolkit's own controls; values and indexes after the ranges and choices they depend on.
            foreach (var kv in rest.Where(kv => !handled.Contains(kv.Key)).OrderBy(kv => kv.Key == "value" || kv.Key == "index" ? 1 : 0))
            {
                var member = BuiltinMember(ve.GetType(), kv.Key);
                if (member != null) SetMember(ve, member, kv.Value);
            }
        }

        static void ApplyOverrides(TemplateContainer tc, XElement instance)
        {
            foreach (var o in instance.Elements().Where(e => e.Name.LocalName == "AttributeOverrides"))
            {
                var target = (string)o.Attribute("element-name");
                if (target == null) continue;
                var attrs = o.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.LocalName != "element-name")
                    .ToDictionary(a => a.Name.LocalName, a => a.Value);
                foreach (var e in tc.Query(target).ToList())
                    ApplyAttributes(e, attrs, null);
            }
        }

        sealed class UxmlMember
        {
            public string uxmlName;
            public MemberInfo member;
        }

        static readonly Dictionary<Type, List<UxmlMember>> s_Members = new Dictionary<Type, List<UxmlMember>>();

        static List<UxmlMember> UxmlMembers(Type type)
        {
            lock (s_Members)
            {
                if (s_Members.TryGetValue(type, out var list)) return list;
                list = new List<UxmlMember>();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var t in chain)
                {
                    var members = t.GetFields(flags).Cast<MemberInfo>().OrderBy(m => m.MetadataToken)
                        .Concat(t.GetProperties(flags).Cast<MemberInfo>().OrderBy(m => m.MetadataToken));
                    foreach (var m in members)
                    {
                        var a = m.GetCustomAttribute<UxmlAttributeAttribute>();
                        if (a == null) continue;
                        var n = string.IsNullOrEmpty(a.name) ? ToKebab(m.Name.TrimStart('_')) : a.name;
                        list.RemoveAll(x => x.uxmlName == n);
                        list.Add(new UxmlMember { uxmlName = n, member = m });
                        if (a.obsoleteNames != null)
                            foreach (var old in a.obsoleteNames)
                                list.Add(new UxmlMember { uxmlName = old, member = m });
                    }
                }
                s_Members[type] = list;
                return list;
            }
        }

        static readonly Dictionary<string, string> s_Aliases = new Dictionary<string, string>
        {
            ["readonly"] = "isReadOnly",
            ["is-read-only"] = "isReadOnly",
            ["password"] = "isPasswordField",
            ["is-password-field"] = "isPasswordField",
            ["mask-character"] = "maskChar",
            ["binding-path"] = "bindingPath",
        };

        static readonly Dictionary<(Type, string), MemberInfo> s_Builtin = new Dictionary<(Type, string), MemberInfo>();

        // A public settable property declared by a UI Toolkit type in the element's type chain, named by the camelCase of the attribute.
        static MemberInfo BuiltinMember(Type type, string attr)
        {
            lock (s_Builtin)
            {
                if (s_Builtin.TryGetValue((type, attr), out var m)) return m;
                var camel = s_Aliases.TryGetValue(attr, out var alias) ? alias : StyleParser.ToCamel(attr);
                for (var t = type; t != null && m == null; t = t.BaseType)
                {
                    if (t.Assembly != typeof(VisualElement).Assembly) continue;
                    var p = t.GetProperty(camel, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly | BindingFlags.IgnoreCase);
                    if (p != null && p.CanWrite && p.GetSetMethod() != null) m = p;
                }
                s_Builtin[(type, attr)] = m;
                return m;
            }
        }

        static void SetMember(VisualElement ve, MemberInfo m, string text)
        {
            var type = m is PropertyInfo p ? p.PropertyType : ((FieldInfo)m).FieldType;
            if (!TryConvert(text, type, out var value))
            {
                Debug.LogWarning($"UXML: cannot convert '{text}' to {type.Name} for {ve.GetType().Name}.{m.Name}");
                return;
            }
            try
            {
                if (m is PropertyInfo pi)
                {
                    var setter = pi.GetSetMethod(true);
                    if (setter == null) return;
                    setter.Invoke(ve, BindingFlags.DoNotWrapExceptions, null, new[] { value }, null);
                }
                else ((FieldInfo)m).SetValue(ve, value);
            }
            catch (Exception e)
            {
                Debug.LogError($"UXML: setting {ve.GetType().Name}.{m.Name} = '{text}' failed: {e.Message}");
            }
        }

        internal static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            var u = Nullable.GetUnderlyingType(type);
            if (u != null) type = u;
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string)) { value = text; return true; }
            if (type == typeof(bool)) { if (bool.TryParse(text.Trim(), out var b)) { value = b; return true; } return false; }
            if (type == typeof(int)) { if (int.TryParse(text.Trim(), NumberStyles.Integer, inv, out var i)) { value = i; return true; } return false; }
            if (type == typeof(long)) { if (long.TryParse(text.Trim(), NumberStyles.Integer, inv, out var l)) { value = l; return true; } return false; }
            if (type == typeof(ulong)) { if (ulong.TryParse(text.Trim(), NumberStyles.Integer, inv, out var l)) { value = l; return true; } return false; }
            if (type == typeof(float)) { if (float.TryParse(text.Trim(), NumberStyles.Float, inv, out var f)) { value = f; return true; } return false; }
            if (type == typeof(double)) { if (double.TryParse(text.Trim(), NumberStyles.Float, inv, out var d)) { value = d; return true; } return false; }
            // An empty value gives '\0' here, not a failed conversion.
            if (type == typeof(char)) { value = text.Length > 0 ? text[0] : '\0'; return true; }
            if (type.IsEnum)
            {
                if (StyleParser.TryEnum(type, text, out var e)) { value = e; return true; }
                return false;
            }
            if (type == typeof(Color)) { if (StyleParser.TryColor(text, out var c)) { value = c; return true; } return false; }
            if (type == typeof(Vector2))
            {
                var parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2 && StyleParser.TryFloat(parts[0], out var x) && StyleParser.TryFloat(parts[1], out var y)) { value = new Vector2(x, y); return true; }
                return false;
            }
            if (type == typeof(List<string>)) { value = text.Split(',').ToList(); return true; }
            if (type == typeof(string[])) { value = text.Split(','); return true; }
            if (type == typeof(Length)) { if (StyleParser.TryLength(text, out var len)) { value = len; return true; } return false; }
            if (type == typeof(ToggleButtonGroupState))
            {
                var bits = text.Trim();
                if (bits.Length == 0 || bits.Length > 64 || bits.Any(ch => ch != '0' && ch != '1')) return false;
                value = new ToggleButtonGroupState(Convert.ToUInt64(bits, 2), bits.Length);
                return true;
            }
            // Object references load only through Resources, unlike Unity, which stores asset
            // references. An asset outside a Resources folder gives null here.
            if (typeof(Object).IsAssignableFrom(type))
            {
                var path = ResourcePath(text);
                if (string.IsNullOrEmpty(path)) { value = null; return true; }
                value = Resources.Load(path, type);
                return true;
            }
            if (type == typeof(Background))
            {
                var path = ResourcePath(text);
                value = Background.FromTexture2D(string.IsNullOrEmpty(path) ? null : Resources.Load<Texture2D>(path));
                return true;
            }
            return false;
        }

        // "project://database/Assets/Resources/UI/x.png?fileID=..#x", "url('...')", "/Assets/Resources/UI/x.png" or "UI/x" -> "UI/x"
        internal static string ResourcePath(string text)
        {
            var s = text.Trim();
            if (s.Length == 0) return s;
            if (s.EndsWith(")") && s.Contains('(')) return StyleParser.ResourcePathFromUrl(s);
            return StyleParser.ResourcePathFromUrl("url(" + s + ")");
        }

        internal static string ToKebab(string name) => KebabCase.From(name);

        // ---- types ----
        static Type ResolveType(XName xname)
        {
            string ns = xname.NamespaceName, local = xname.LocalName;
            string key = ns + "|" + local;
            lock (s_Types)
            {
                if (s_Types.TryGetValue(key, out var cached)) return cached;
                Type found = null;
                var candidates = new List<string>();
                if (local.Contains('.')) candidates.Add(local);
                if (!string.IsNullOrEmpty(ns) && !s_BuiltinNamespaces.Contains(ns)) candidates.Add(ns + "." + local);
                foreach (var b in s_BuiltinNamespaces) candidates.Add(b + "." + local);
                if (!string.IsNullOrEmpty(ns) && s_BuiltinNamespaces.Contains(ns)) candidates.Add(UiNamespace + "." + local);

                var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (var full in candidates)
                {
                    found = typeof(VisualElement).Assembly.GetType(full);
                    if (found == null)
                        foreach (var asm in assemblies)
                        {
                            if (asm.IsDynamic) continue;
                            found = asm.GetType(full);
                            if (found != null) break;
                        }
                    if (found != null && typeof(VisualElement).IsAssignableFrom(found)) break;
                    found = null;
                }
                // Last resort: a [UxmlElement] type with that simple name anywhere.
                if (found == null && !local.Contains('.'))
                    foreach (var asm in assemblies)
                    {
                        if (asm.IsDynamic) continue;
                        Type[] types;
                        try { types = asm.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                        found = types.FirstOrDefault(t => t.Name == local && typeof(VisualElement).IsAssignableFrom(t) && t.GetCustomAttribute<UxmlElementAttribute>() != null);
                        if (found != null) break;
                    }
                if (found != null) s_Types[key] = found;
                return found;
            }
        }

        // ---- referenced files ----
        static string ResolveFile(VisualTreeAsset from, string src, out string resourcesPath)
        {
            resourcesPath = null;
            if (string.IsNullOrEmpty(src)) return null;
            var s = src.Trim();
            int q = s.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) s = s.Substring(0, q);
            s = Uri.UnescapeDataString(s);
            int r = s.LastIndexOf("Resources/", StringComparison.Ordinal);
            if (r >= 0)
            {
                var rel = s.Substring(r + "Resources/".Length);
                resourcesPath = Path.ChangeExtension(rel, null);
            }
            if (from?.filePath != null && !s.StartsWith("project:") && !s.StartsWith("/"))
            {
                var candidate = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(from.filePath) ?? ".", s));
                if (File.Exists(candidate)) return candidate;
            }
            if (resourcesPath == null) resourcesPath = Path.ChangeExtension(s.TrimStart('/'), null);
            return null;
        }

        static VisualTreeAsset ResolveTemplate(VisualTreeAsset from, string src)
        {
            var file = ResolveFile(from, src, out var res);
            if (file != null) return LoadCached(file);
            var a = res != null ? Resources.Load<VisualTreeAsset>(res) : null;
            // A stub-only fallback with no Unity counterpart: it tries the bare file name under
            // Resources/Uxml.
            if (a == null && res != null && res.Contains('/'))
                a = Resources.Load<VisualTreeAsset>("Uxml/" + Path.GetFileName(res));
            return a;
        }

        static StyleSheet ResolveStyleSheet(VisualTreeAsset from, string src)
        {
            var file = ResolveFile(from, src, out var res);
            if (file != null)
            {
                try { return StyleSheet.Parse(File.ReadAllText(file), Path.GetFileNameWithoutExtension(file)); }
                catch (Exception e) { Debug.LogWarning($"USS {file}: {e.Message}"); return null; }
            }
            return res != null ? Resources.Load<StyleSheet>(res) : null;
        }

        static readonly Dictionary<string, VisualTreeAsset> s_FileCache = new Dictionary<string, VisualTreeAsset>();

        static VisualTreeAsset LoadCached(string file)
        {
            lock (s_FileCache)
            {
                var stamp = File.GetLastWriteTimeUtc(file).Ticks;
                var key = file + "|" + stamp;
                if (!s_FileCache.TryGetValue(key, out var a)) s_FileCache[key] = a = VisualTreeAsset.FromFile(file);
                return a;
            }
        }
    }
}
