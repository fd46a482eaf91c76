// Stand-in driver (no Unity counterpart): lets the stand-in player and the tests find, read and operate UI Toolkit elements as a person would, through Unity's events and value setters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements.StandIn
{
    public static class UiDriver
    {
        /// <summary>Root elements of every live (enabled, attached) UIDocument, across all panels.</summary>
        public static IEnumerable<VisualElement> Roots =>
            Panel.all.SelectMany(p => p.documents.ToArray()).Where(d => d != null && d.isLive).Select(d => d.rootIfBuilt).ToList();

        // Everything shown on the panels: the documents' roots and overlays such as an open dropdown menu.
        static IEnumerable<VisualElement> Tops => Panel.all.SelectMany(p => p.visualTree.childrenInternal.ToArray()).ToList();

        /// <summary>The first element with this name that is shown (see IsShown) and enabled in the hierarchy; null if none.</summary>
        public static VisualElement Find(string name) => FindAll(name).FirstOrDefault();

        /// <summary>Every element with this name (or, for ".CLASS", with that USS class) that is shown and enabled, in tree order.</summary>
        public static IEnumerable<VisualElement> FindAll(string name)
        {
            var found = new List<VisualElement>();
            foreach (var top in Tops) FindIn(top, name, found);
            return found;
        }

        static void FindIn(VisualElement ve, string name, List<VisualElement> found)
        {
            if (!LayoutCalculator.IsDisplayed(ve) || ve.resolvedStyle.visibility == Visibility.Hidden) return;
            if ((name.StartsWith('.') ? ve.ClassListContains(name.Substring(1)) : ve.name == name) && ve.enabledInHierarchy) found.Add(ve);
            foreach (var c in ve.childrenInternal.ToArray()) FindIn(c, name, found);
        }

        /// <summary>True when the element is attached to a panel and neither it nor an ancestor has display None or visibility Hidden.</summary>
        public static bool IsShown(VisualElement e)
        {
            if (e == null || e.panel == null) return false;
            for (var v = e; v != null; v = v.hierarchy.parent)
                if (v.resolvedStyle.display == DisplayStyle.None || v.resolvedStyle.visibility == Visibility.Hidden) return false;
            return true;
        }

        /// <summary>
        /// Unity's panel picking: a pointer event at a point goes to the topmost pickable element there (later siblings and later
        /// documents on top; pickingMode Ignore, display None and visibility Hidden are passed over), or to the element that
        /// captured the mouse. Throws, and nothing is sent, when that element is neither e, one inside it nor one of its ancestors:
        /// another element (e.g. the shown background of a modal dialog) covers e at that point.
        /// </summary>
        public static void Reach(VisualElement e, Vector2 at)
        {
            if (MouseCaptureController.IsMouseCaptured()) return;
            if (!IsShown(e)) throw new InvalidOperationException($"{Describe(e)} is not shown");
            var top = e.panel?.Pick(at);
            if (top != null && top != e && !e.Contains(top) && !top.Contains(e))
                throw new InvalidOperationException($"{Describe(e)} is covered by {Describe(top)}");
        }

        // A command that a person does with a click on the element (type, select, toggle, slide): its centre must be reachable.
        static void Reach(VisualElement e) => Reach(e, e.worldBound.center);

        /// <summary>
        /// A left click at the element's centre (see Reach): focus moves to the nearest focusable element (or away), then PointerDown, MouseDown,
        /// PointerUp, MouseUp (to the mouse-capturing element if any) and ClickEvent. Buttons fire through their Clickable,
        /// toggles flip, ToggleButtonGroup buttons toggle their bit, a Tab's header selects it.
        /// </summary>
        public static void Click(VisualElement e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            if (e is Tab tab && tab.tabHeader.panel != null) e = tab.tabHeader;
            var target = e;
            while (target != null && target.pickingMode == PickingMode.Ignore) target = target.hierarchy.parent;
            if (target == null || target.panel == null) target = e;
            if (target.panel == null) throw new InvalidOperationException($"{Describe(e)} is not attached to a panel");
            var r = target.worldBound;
            var pos = new Vector2(r.x + r.width / 2, r.y + r.height / 2);
            Reach(target, pos);
            // An element that does not react to clicks itself (e.g. a wrapper around a Button) is clicked where it is drawn:
            // the event goes to the topmost pickable element at its centre, and bubbles back up through it.
            if (!ReactsToClicks(target)) target = PickWithin(target, pos) ?? target;
            // One that only listens to presses itself (e.g. to mark its section chosen) still lets a Button drawn there take the click.
            else if (!target.HasClickable && target is not Focusable { focusable: true } && PickWithin(target, pos) is VisualElement inner
                     && HasClickableBelow(inner, target)) target = inner;

            PressFocus(target);
            Send(target, PointerDownEvent.GetPooled(pos, 0, 1));
            Send(target, MouseDownEvent.GetPooled(pos, 0, 1));
            var upTarget = MouseCaptureController.capturedElement as VisualElement ?? target;
            Send(upTarget, PointerUpEvent.GetPooled(pos, 0, 1));
            upTarget = MouseCaptureController.capturedElement as VisualElement ?? target;
            Send(upTarget, MouseUpEvent.GetPooled(pos, 0, 1));
            if (target.panel != null) Send(target, ClickEvent.GetPooled(pos, 0, 1));
        }

        static VisualElement s_Pressed;

        // A press closes an open dropdown menu it is not on, and moves the focus to the nearest focusable element (or away).
        static void PressFocus(VisualElement target)
        {
            var menu = DropdownField.openMenu;
            if (menu != null && target != menu && !menu.Contains(target)) DropdownField.CloseOpenMenu();

            var fc = target.panel.focusController;
            VisualElement focusTarget = null;
            for (var f = target; f != null; f = f.hierarchy.parent)
                if (f.canGrabFocus) { focusTarget = f; break; }
            if (focusTarget != null) focusTarget.Focus();
            else (fc.focusedElement as Focusable)?.Blur();
        }

        // The element under the mouse and its ancestors.
        static readonly List<VisualElement> s_Hovered = new List<VisualElement>();

        // The mouse is over this element now: MouseLeave and PointerLeave to the elements it left, PointerEnter and MouseEnter to those it entered.
        static void Hover(VisualElement over, Vector2 at)
        {
            var now = new List<VisualElement>();
            for (var v = over; v != null; v = v.hierarchy.parent) now.Add(v);
            foreach (var left in s_Hovered.Where(v => !now.Contains(v) && v.panel != null).ToList())
            {
                Send(left, MouseLeaveEvent.GetPooled(at, -1, 0));
                Send(left, PointerLeaveEvent.GetPooled(at, -1, 0));
            }
            foreach (var entered in Enumerable.Reverse(now).Where(v => !s_Hovered.Contains(v)).ToList())
            {
                Send(entered, PointerEnterEvent.GetPooled(at, -1, 0));
                Send(entered, MouseEnterEvent.GetPooled(at, -1, 0));
            }
            s_Hovered.Clear();
            s_Hovered.AddRange(now);
        }

        /// <summary>The wheel turned with the mouse at a point inside e: the mouse goes there, then a WheelEvent at the topmost element there.</summary>
        public static void Scroll(VisualElement e, Vector2 at, float delta)
        {
            Reach(e, at);
            var over = PickWithin(e, at) ?? e;
            Hover(over, at);
            Send(over, WheelEvent.GetPooled(new Vector3(0, delta, 0), at));
        }

        /// <summary>A mouse button pressed at a point inside e (the player checks Reach first, before the engine's mouse changes): the focus moves as on a click, then PointerDown and MouseDown (with the click count) at the topmost element there.</summary>
        public static void Press(VisualElement e, Vector2 at, int button, int clicks)
        {
            s_Pressed = PickWithin(e, at) ?? e;
            Hover(s_Pressed, at);
            PressFocus(s_Pressed);
            Send(s_Pressed, PointerDownEvent.GetPooled(at, button, clicks));
            Send(s_Pressed, MouseDownEvent.GetPooled(at, button, clicks));
        }

        /// <summary>The mouse moved to a point inside e (with the held button, or -1): leave and enter events, then PointerMove and MouseMove at the mouse-capturing element or the topmost one there.</summary>
        public static void Move(VisualElement e, Vector2 at, int button)
        {
            Reach(e, at);
            var under = PickWithin(e, at) ?? e;
            Hover(under, at);
            var over = MouseCaptureController.capturedElement as VisualElement ?? under;
            Send(over, PointerMoveEvent.GetPooled(at, button, 0));
            Send(over, MouseMoveEvent.GetPooled(at, button, 0));
        }

        /// <summary>The button released at a point inside e (Reach checked first by the player, as for Press): PointerUp and MouseUp, then ClickEvent when it is over the element it was pressed on.</summary>
        public static void Release(VisualElement e, Vector2 at, int button)
        {
            var over = PickWithin(e, at) ?? e;
            var up = MouseCaptureController.capturedElement as VisualElement ?? over;
            Send(up, PointerUpEvent.GetPooled(at, button, 1));
            up = MouseCaptureController.capturedElement as VisualElement ?? over;
            Send(up, MouseUpEvent.GetPooled(at, button, 1));
            if (over == s_Pressed && over.panel != null) Send(over, ClickEvent.GetPooled(at, button, 1));
            s_Pressed = null;
        }

        /// <summary>
        /// A left-button drag from the centre of one element to the centre of another: PointerDown and MouseDown on the first,
        /// then PointerMove, MouseMove, PointerUp and MouseUp at the second's centre (to the mouse-capturing element if any).
        /// </summary>
        public static void Drag(VisualElement from, VisualElement to)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));
            if (from.panel == null || to.panel == null) throw new InvalidOperationException($"{Describe(from.panel == null ? from : to)} is not attached to a panel");
            Vector2 Centre(VisualElement ve) => new Vector2(ve.worldBound.x + ve.worldBound.width / 2, ve.worldBound.y + ve.worldBound.height / 2);
            Vector2 start = Centre(from), end = Centre(to);
            Reach(from, start);
            Reach(to, end);
            var down = PickWithin(from, start) ?? from;
            Send(down, PointerDownEvent.GetPooled(start, 0, 1));
            Send(down, MouseDownEvent.GetPooled(start, 0, 1));
            var over = MouseCaptureController.capturedElement as VisualElement ?? PickWithin(to, end) ?? to;
            Send(over, PointerMoveEvent.GetPooled(end, 0, 0));
            Send(over, MouseMoveEvent.GetPooled(end, 0, 0));
            over = MouseCaptureController.capturedElement as VisualElement ?? PickWithin(to, end) ?? to;
            Send(over, PointerUpEvent.GetPooled(end, 0, 1));
            over = MouseCaptureController.capturedElement as VisualElement ?? PickWithin(to, end) ?? to;
            Send(over, MouseUpEvent.GetPooled(end, 0, 1));
        }

        static readonly Type[] s_ClickEvents = { typeof(ClickEvent), typeof(PointerDownEvent), typeof(PointerUpEvent), typeof(MouseDownEvent), typeof(MouseUpEvent) };

        static bool ReactsToClicks(VisualElement ve) =>
            ve.HasClickable || ve is Focusable { focusable: true } || s_ClickEvents.Any(ve.HasCallbackFor);

        static bool HasClickableBelow(VisualElement inner, VisualElement outer)
        {
            for (var v = inner; v != null && v != outer; v = v.hierarchy.parent)
                if (v.HasClickable) return true;
            return false;
        }

        static VisualElement PickWithin(VisualElement ve, Vector2 point)
        {
            var children = ve.childrenInternal;
            for (int i = children.Count - 1; i >= 0; i--)
            {
                var c = children[i];
                if (!LayoutCalculator.IsDisplayed(c) || c.resolvedStyle.visibility == Visibility.Hidden) continue;
                var hit = PickWithin(c, point);
                if (hit != null) return hit;
            }
            return ve.pickingMode == PickingMode.Position && ve.worldBound.Contains(point) ? ve : null;
        }

        static void Send(VisualElement target, EventBase evt)
        {
            using (evt)
            {
                evt.target = target;
                target.SendEvent(evt);
            }
        }

        /// <summary>
        /// Focuses the text input at or inside e, sets the value of the first TextField (or other INotifyValueChanged&lt;string&gt;)
        /// at or inside e through its value setter (so ChangeEvent&lt;string&gt; fires), then blurs it (FocusOutEvent). A ColorField
        /// takes the text as its picker's hex entry.
        /// </summary>
        public static void Type(VisualElement e, string text)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            text ??= string.Empty;
            Reach(e);
            var tf = e as TextField ?? e.Q<TextField>();
            if (tf != null)
            {
                tf.textElement.Focus();
                if (tf.isReadOnly)
                {
                    tf.panel?.focusController.focusedElement?.Blur();
                    throw new InvalidOperationException($"{Describe(tf)} is read-only");
                }
                tf.value = text;
                tf.SelectRange(tf.text.Length, tf.text.Length);
                tf.panel?.focusController.focusedElement?.Blur();
                return;
            }
            if (e is ColorField colorField)
            {
                colorField.PickHex(text);
                return;
            }
            var field = e as INotifyValueChanged<string> ?? e.Query<VisualElement>().ToList().OfType<INotifyValueChanged<string>>().FirstOrDefault(x => x is not TextElement);
            if (field == null) throw new InvalidOperationException($"{Describe(e)} holds no text field");
            var fe = (VisualElement)field;
            fe.Focus();
            field.value = text;
            fe.panel?.focusController.focusedElement?.Blur();
        }

        /// <summary>
        /// KeyDownEvents (the key code, then its character) and a KeyUpEvent, at the focused element inside e (a text input inside e
        /// is focused first), else at e. Return/KeypadEnter also send NavigationSubmitEvent and Escape NavigationCancelEvent, as the player's input does.
        /// </summary>
        public static void Key(VisualElement e, KeyCode key)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            var fc = e.panel?.focusController;
            VisualElement target = null;
            if (fc?.focusedElement is VisualElement f && (f == e || e.Contains(f))) target = f;
            if (target == null)
            {
                var tf = e as TextField ?? e.Q<TextField>();
                if (tf != null)
                {
                    tf.textElement.Focus();
                    if (fc?.focusedElement is VisualElement f2 && (f2 == e || e.Contains(f2))) target = f2;
                }
            }
            target ??= e;
            bool shift = false;
            char c = CharFor(key, shift);
            // As in Unity, a key press comes as two key downs: the key code, then the character it types.
            Send(target, KeyDownEvent.GetPooled('\0', key, shift));
            if (c != 0 && target.panel != null) Send(target, KeyDownEvent.GetPooled(c, KeyCode.None, shift));
            if (target.panel != null)
            {
                if (key == KeyCode.Return || key == KeyCode.KeypadEnter) Send(target, new NavigationSubmitEvent());
                else if (key == KeyCode.Escape) Send(target, new NavigationCancelEvent());
            }
            if (target.panel != null) Send(target, KeyUpEvent.GetPooled(c, key, shift));
        }

        static char CharFor(KeyCode key, bool shift)
        {
            if (key >= KeyCode.A && key <= KeyCode.Z) return (char)((shift ? 'A' : 'a') + (key - KeyCode.A));
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)('0' + (key - KeyCode.Alpha0));
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + (key - KeyCode.Keypad0));
            return key switch
            {
                KeyCode.Space => ' ',
                KeyCode.Return or KeyCode.KeypadEnter => '\n',
                KeyCode.Tab => '\t',
                KeyCode.Minus or KeyCode.KeypadMinus => '-',
                KeyCode.Period or KeyCode.KeypadPeriod => '.',
                KeyCode.Comma => ',',
                KeyCode.Slash or KeyCode.KeypadDivide => '/',
                KeyCode.KeypadPlus => '+',
                KeyCode.KeypadMultiply => '*',
                _ => '\0',
            };
        }

        /// <summary>
        /// Picks a value: a DropdownField at or inside e by choice text or index number; a ToggleButtonGroup's button by name, text or
        /// index (clicked), or its whole state as a bit string; a TabView's tab by name, label or index (its header clicked);
        /// "a:b" on a MinMaxSlider; a number on a slider;
        /// otherwise the value of an INotifyValueChanged&lt;string&gt; at or inside e. Values are set with notification.
        /// </summary>
        public static void Select(VisualElement e, string value)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            DropdownField.CloseOpenMenu();
            Reach(e);
            var dd = e as DropdownField ?? e.Q<DropdownField>();
            if (dd != null)
            {
                if (dd.choices.Contains(value)) dd.value = value;
                else if (int.TryParse(value, out var i) && i >= 0 && i < dd.choices.Count) dd.index = i;
                else
                {
                    var ci = dd.choices.FindIndex(c => string.Equals(c?.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (ci < 0) throw new ArgumentException($"'{value}' is not a choice of {Describe(dd)}: {string.Join(" | ", dd.choices)}");
                    dd.index = ci;
                }
                return;
            }
            if ((e as ToggleButtonGroup ?? e.Q<ToggleButtonGroup>()) is ToggleButtonGroup group)
            {
                var v = value.Trim();
                if (v.Length > 0 && v.Length <= 64 && v.All(ch => ch == '0' || ch == '1'))
                {
                    group.value = new ToggleButtonGroupState(Convert.ToUInt64(v, 2), v.Length);
                    return;
                }
                var button = group.buttons.FirstOrDefault(b => b.name == v || b.text == v)
                    ?? (int.TryParse(v, out var bi) && bi >= 0 && bi < group.buttons.Count ? group.buttons[bi] : null);
                if (button == null) throw new ArgumentException($"'{value}' names no button of {Describe(group)}");
                Click(button);
                return;
            }
            if ((e as TabView ?? e.Q<TabView>()) is TabView tabView)
            {
                var list = tabView.tabs.ToList();
                var t = list.FirstOrDefault(x => x.name == value || x.label == value)
                    ?? (int.TryParse(value, out var ti) && ti >= 0 && ti < list.Count ? list[ti] : null);
                if (t == null) throw new ArgumentException($"'{value}' names no tab of {Describe(tabView)}");
                Click(t);
                return;
            }
            var mm = e as MinMaxSlider ?? e.Q<MinMaxSlider>();
            if (mm != null)
            {
                var parts = value.Split(':');
                if (parts.Length == 2 && StyleParser.TryFloat(parts[0], out var a) && StyleParser.TryFloat(parts[1], out var b)) mm.value = new Vector2(a, b);
                else if (StyleParser.TryFloat(value, out var lo)) mm.minValue = lo;
                else throw new ArgumentException($"'{value}' is not \"min:max\" for {Describe(mm)}");
                return;
            }
            if ((IsSlider(e) || e.Query<VisualElement>().ToList().Any(IsSlider)) && StyleParser.TryFloat(value, out var f))
            {
                Slide(e, f);
                return;
            }
            var sField = e as INotifyValueChanged<string> ?? e.Query<VisualElement>().ToList().OfType<INotifyValueChanged<string>>().FirstOrDefault(x => x is not TextElement);
            if (sField != null)
            {
                sField.value = value;
                return;
            }
            if (bool.TryParse(value, out var bv))
            {
                var bField = FindBool(e);
                if (bField != null)
                {
                    bField.value = bv;
                    return;
                }
            }
            throw new InvalidOperationException($"{Describe(e)} has nothing to select from");
        }

        static bool IsSlider(VisualElement v) => v is BaseSlider<float> || v is BaseSlider<int> || v is MinMaxSlider;

        /// <summary>Sets a Slider / SliderInt / BaseSlider&lt;float&gt; at or inside e (MinMaxSlider: its low value), with notification.</summary>
        public static void Slide(VisualElement e, float value)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            Reach(e);
            var s = IsSlider(e) ? e : e.Query<VisualElement>().ToList().FirstOrDefault(IsSlider);
            switch (s)
            {
                case BaseSlider<float> f: f.value = value; break;
                case BaseSlider<int> i: i.value = (int)Math.Round(value); break;
                case MinMaxSlider mm: mm.minValue = value; break;
                default: throw new InvalidOperationException($"{Describe(e)} holds no slider");
            }
        }

        /// <summary>Flips a Toggle / BaseField&lt;bool&gt; / INotifyValueChanged&lt;bool&gt; (e.g. a Foldout) at or inside e, with notification.</summary>
        public static void Toggle(VisualElement e)
        {
            if (e == null) throw new ArgumentNullException(nameof(e));
            Reach(e);
            var b = FindBool(e) ?? throw new InvalidOperationException($"{Describe(e)} holds no toggle");
            b.value = !b.value;
        }

        static INotifyValueChanged<bool> FindBool(VisualElement e) =>
            e as INotifyValueChanged<bool> ?? e.Query<VisualElement>().ToList().OfType<INotifyValueChanged<bool>>().FirstOrDefault();

        /// <summary>Runs each panel's update once: due schedule items, then layout and GeometryChangedEvent.</summary>
        public static void Tick()
        {
            foreach (var p in Panel.all) p.Tick();
        }

        /// <summary>
        /// The shown element tree of every panel, one line per element, indented by depth: TypeName #name "text" =value [disabled].
        /// Hidden subtrees are skipped; unnamed plain VisualElements without text are left out (their children are kept).
        /// </summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (var top in Tops) DumpIn(top, 0, sb);
            return sb.ToString();
        }

        static void DumpIn(VisualElement ve, int depth, StringBuilder sb)
        {
            if (!LayoutCalculator.IsDisplayed(ve) || ve.resolvedStyle.visibility == Visibility.Hidden) return;
            if (ve is Toggle && ve.hierarchy.parent is Foldout) return;
            bool builtin = ve.GetType().Assembly == typeof(VisualElement).Assembly;
            bool elided = ((ve.GetType() == typeof(VisualElement) || ve.GetType() == typeof(TemplateContainer)) && string.IsNullOrEmpty(ve.name))
                || (builtin && ve.name.StartsWith("unity-", StringComparison.Ordinal))
                || IsInnerPart(ve);
            if (!elided)
            {
                sb.Append(' ', depth * 2).Append(Describe(ve));
                sb.Append('\n');
                depth++;
            }
            foreach (var c in ve.childrenInternal.ToArray()) DumpIn(c, depth, sb);
        }

        // Inner parts of built-in controls that the control's own line already tells (labels, inner text).
        static bool IsInnerPart(VisualElement ve)
        {
            if (ve is not TextElement te || ve.GetType().Assembly != typeof(VisualElement).Assembly) return false;
            if (string.IsNullOrEmpty(te.text) && string.IsNullOrEmpty(ve.name)) return true;
            for (var a = ve.hierarchy.parent; a != null; a = a.hierarchy.parent)
            {
                switch (a)
                {
                    case BaseField<string> f when ve == f.labelElement: return true;
                    case BaseField<bool> f when ve == f.labelElement: return true;
                    case BaseField<float> f when ve == f.labelElement: return true;
                    case BaseField<int> f when ve == f.labelElement: return true;
                    case BaseField<Vector2> f when ve == f.labelElement: return true;
                    case BaseField<Color> f when ve == f.labelElement: return true;
                    case BaseField<ToggleButtonGroupState> f when ve == f.labelElement: return true;
                    case BaseBoolField b when ve == b.textLabel: return true;
                    case TextInputBaseField<string> tf when ve == tf.textElement: return true;
                    case DropdownField dd when ve == dd.textElement: return true;
                }
                if (a.GetType().Assembly != typeof(VisualElement).Assembly) break;
            }
            return false;
        }

        static string Describe(VisualElement ve)
        {
            var sb = new StringBuilder(ve.GetType().Name);
            if (!string.IsNullOrEmpty(ve.name)) sb.Append(" #").Append(ve.name);
            string text = ve switch
            {
                TextElement t => t.text,
                Foldout f => f.text,
                Tab t => t.label,
                _ => null,
            };
            if (string.IsNullOrEmpty(text)) text = LabelOf(ve);
            if (ve is BaseBoolField bb && !string.IsNullOrEmpty(bb.text)) text = bb.text;
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            var value = ValueOf(ve);
            if (value != null) sb.Append(" =").Append(value);
            if (!ve.enabledInHierarchy) sb.Append(" [disabled]");
            return sb.ToString();
        }

        static string LabelOf(VisualElement ve)
        {
            for (var t = ve.GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(BaseField<>))
                    return t.GetProperty("label")?.GetValue(ve) as string;
            return null;
        }

        static string ValueOf(VisualElement ve)
        {
            if (ve is TextElement) return null;
            if (ve is TextField tf) return tf.isPasswordField ? new string(tf.maskChar == '\0' ? '*' : tf.maskChar, tf.value.Length) : tf.value;
            var iface = ve.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(INotifyValueChanged<>));
            if (iface == null) return null;
            var v = iface.GetProperty("value").GetValue(ve);
            return v switch
            {
                null => "",
                float f => f.ToString("0.###", CultureInfo.InvariantCulture),
                double d => d.ToString("0.###", CultureInfo.InvariantCulture),
                Vector2 v2 => v2.x.ToString("0.###", CultureInfo.InvariantCulture) + ":" + v2.y.ToString("0.###", CultureInfo.InvariantCulture),
                IFormattable fm => fm.ToString(null, CultureInfo.InvariantCulture),
                _ => v.ToString(),
            };
        }
    }
}
