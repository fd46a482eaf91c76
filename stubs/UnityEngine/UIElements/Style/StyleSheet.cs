// Stand-in for UnityEngine.UIElements.StyleSheet (Unity UI Toolkit): a .uss file; simple selectors (type, #name, .class, descendant and child) with plain declarations are applied to resolvedStyle.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine.UIElements
{
    public class StyleSheet : ScriptableObject
    {
        internal sealed class Compound
        {
            public string type;
            public string id;
            public readonly List<string> classes = new List<string>();
            public bool unsupported;
            public char combinator = ' '; // how this part relates to the part before it
        }

        internal sealed class Selector
        {
            public readonly List<Compound> parts = new List<Compound>();
            public int specificity;
        }

        internal sealed class Rule
        {
            public readonly List<Selector> selectors = new List<Selector>();
            public readonly List<KeyValuePair<string, string>> declarations = new List<KeyValuePair<string, string>>();
            public int order;
        }

        internal readonly List<Rule> rules = new List<Rule>();

        public string contentText { get; private set; } = string.Empty;

        /// <summary>
        /// Unity builds a StyleSheet only through its USS importer. This stub parses raw text
        /// itself: it strips comments and drops blocks whose selector starts with @. It keeps each
        /// declaration as an untyped key and value string, and discards any block left with no
        /// selector or no declaration.
        /// </summary>
        internal static StyleSheet Parse(string text, string name = null)
        {
            var sheet = new StyleSheet();
            if (name != null) sheet.name = name;
            sheet.contentText = text ?? string.Empty;
            var src = Regex.Replace(sheet.contentText, @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
            int order = 0;
            foreach (Match m in Regex.Matches(src, @"([^{}]+)\{([^{}]*)\}"))
            {
                var selText = m.Groups[1].Value.Trim();
                if (selText.StartsWith("@")) continue;
                var rule = new Rule { order = order++ };
                foreach (var s in selText.Split(','))
                {
                    var sel = ParseSelector(s.Trim());
                    if (sel != null) rule.selectors.Add(sel);
                }
                foreach (var decl in m.Groups[2].Value.Split(';'))
                {
                    int colon = decl.IndexOf(':');
                    if (colon <= 0) continue;
                    var key = decl.Substring(0, colon).Trim();
                    var value = decl.Substring(colon + 1).Trim();
                    if (key.Length > 0 && value.Length > 0) rule.declarations.Add(new KeyValuePair<string, string>(key, value));
                }
                if (rule.selectors.Count > 0 && rule.declarations.Count > 0) sheet.rules.Add(rule);
            }
            return sheet;
        }

        static Selector ParseSelector(string text)
        {
            if (text.Length == 0) return null;
            var sel = new Selector();
            char pending = ' ';
            foreach (var token in Regex.Matches(text, @">|[^\s>]+"))
            {
                var t = token.ToString();
                if (t == ">") { pending = '>'; continue; }
                var c = new Compound { combinator = pending };
                pending = ' ';
                foreach (Match p in Regex.Matches(t, @"([.#:]{0,2})([^.#:]+)"))
                {
                    var prefix = p.Groups[1].Value;
                    var ident = p.Groups[2].Value;
                    switch (prefix)
                    {
                        case "": if (ident != "*") c.type = ident; break;
                        case ".": c.classes.Add(ident); break;
                        case "#": c.id = ident; break;
                        default: c.unsupported = true; break; // pseudo-classes (:hover, :checked...) never match here
                    }
                }
                sel.parts.Add(c);
                sel.specificity += (c.id != null ? 100 : 0) + c.classes.Count * 10 + (c.type != null ? 1 : 0);
            }
            return sel.parts.Count > 0 ? sel : null;
        }

        internal static bool Matches(VisualElement e, Selector sel) => MatchFrom(e, sel, sel.parts.Count - 1);

        static bool MatchFrom(VisualElement e, Selector sel, int index)
        {
            var part = sel.parts[index];
            if (!MatchCompound(e, part)) return false;
            if (index == 0) return true;
            if (part.combinator == '>')
                return e.hierarchy.parent is VisualElement p && MatchFrom(p, sel, index - 1);
            for (var a = e.hierarchy.parent; a != null; a = a.hierarchy.parent)
                if (MatchFrom(a, sel, index - 1)) return true;
            return false;
        }

        static bool MatchCompound(VisualElement e, Compound c)
        {
            if (c.unsupported) return false;
            if (c.type != null && c.type != e.GetType().Name) return false;
            if (c.id != null && c.id != e.name) return false;
            foreach (var cls in c.classes)
                if (!e.ClassListContains(cls)) return false;
            return true;
        }
    }
}
