// Stand-in for UnityEngine.UIElements.VisualElement's style transitions (Unity UI Toolkit): a changed property with a transition duration sends TransitionEndEvent when the duration has passed; values change at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.UIElements
{
    public partial class VisualElement
    {
        sealed class RunningTransition
        {
            public string property;
            public long start;
            public long end;
        }

        List<RunningTransition> m_Transitions;

        static readonly PropertyInfo[] s_StyleProperties = typeof(IStyle).GetProperties();

        // "unityBackgroundImageTintColor" -> "-unity-background-image-tint-color", "flexGrow" -> "flex-grow"
        internal static string UssName(string camel)
        {
            var kebab = KebabCase.From(camel);
            return kebab.StartsWith("unity-", StringComparison.Ordinal) ? "-" + kebab : kebab;
        }

        static bool HasAnyDuration(InlineStyle s)
        {
            var d = s.transitionDuration;
            return d.keyword == StyleKeyword.Undefined && d.value != null && d.value.Any(t => t.value > 0);
        }

        internal void OnInlineStyleChanged(string camelName)
        {
            if (m_Panel == null || camelName.StartsWith("transition", StringComparison.Ordinal) || camelName == "display") return;
            var s = computedStyle;
            if (HasAnyDuration(s)) StartTransition(s, UssName(camelName));
        }

        // Class changes that change USS values start transitions too.
        internal InlineStyle StyleBeforeClassChange() =>
            m_Panel != null && HasSheetsInScope() ? computedStyle : null;

        bool HasSheetsInScope()
        {
            for (var e = this; e != null; e = e.m_HierarchyParent)
                if (e.m_StyleSheets != null && e.m_StyleSheets.Count > 0) return true;
            return false;
        }

        internal void StyleAfterClassChange(InlineStyle before)
        {
            if (before == null) return;
            var after = computedStyle;
            if (!HasAnyDuration(after) && !HasAnyDuration(before)) return;
            foreach (var p in s_StyleProperties)
            {
                if (p.Name.StartsWith("transition", StringComparison.Ordinal) || p.Name == "display") continue;
                if (!Equals(p.GetValue(before), p.GetValue(after))) StartTransition(after, UssName(p.Name));
            }
        }

        void StartTransition(InlineStyle s, string ussName)
        {
            var props = s.transitionProperty.keyword == StyleKeyword.Undefined && s.transitionProperty.value != null
                ? s.transitionProperty.value.Select(n => n.ToString()).ToList()
                : new List<string> { "all" };
            var durations = s.transitionDuration.value;
            if (durations == null || durations.Count == 0 || props.Count == 0) return;
            int index = props.FindLastIndex(n => n == ussName || n == "all");
            if (index < 0) return;
            long duration = Ms(durations[index % durations.Count]);
            var delays = s.transitionDelay.keyword == StyleKeyword.Undefined ? s.transitionDelay.value : null;
            long delay = delays != null && delays.Count > 0 ? Ms(delays[index % delays.Count]) : 0;
            if (duration <= 0) return;
            m_Transitions ??= new List<RunningTransition>();
            // A running transition on the same property is dropped without any event, while Unity
            // sends TransitionCancelEvent for it. TransitionRunEvent and TransitionStartEvent are
            // never sent here.
            m_Transitions.RemoveAll(t => t.property == ussName);
            long now = Panel.NowMs();
            m_Transitions.Add(new RunningTransition { property = ussName, start = now, end = now + delay + duration });
        }

        static long Ms(TimeValue t) => (long)Math.Round(t.unit == TimeUnit.Millisecond ? t.value : t.value * 1000.0);

        // Called by the panel update: sends TransitionEndEvent for transitions whose time is up.
        internal void RunTransitions(long now)
        {
            if (m_Transitions == null || m_Transitions.Count == 0) return;
            foreach (var t in m_Transitions.ToArray())
            {
                if (now < t.end) continue;
                m_Transitions.Remove(t);
                using var evt = TransitionEndEvent.GetPooled(t.property, (t.end - t.start) / 1000.0);
                evt.target = this;
                SendEvent(evt);
            }
        }
    }
}
