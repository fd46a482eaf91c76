// Stand-in for the Unity player: boots the app, runs frames and carries out typed commands as a
// person at the screen would. Tests drive the same host in-process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UIElements;
using UnityEngine.UIElements.StandIn;

namespace Dravinor.StandIn.Player
{
    public class PlayerHost
    {
        private const double FRAME_SECONDS = 1.0 / 60.0;
        private int printedLogLines;
        private int printedUrls;
        private int heldButton = -1;

        /// <summary>
        /// True paces frames at about 60 a second of real time; false runs them as fast as the
        /// requests they wait on allow.
        /// </summary>
        public bool RealTime { get; set; }

        public bool QuitRequested => EngineLoop.QuitRequested;

        public void Boot()
        {
            printedLogLines = 0;
            printedUrls = 0;
            EngineLoop.Boot(SceneBuilder.Build(), typeof(LoginController).Assembly);
            Frame();
        }

        public void Frame()
        {
            EngineLoop.Frame();
            Thread.Sleep(RealTime ? (int)(FRAME_SECONDS * 1000) : 1);
        }

        public void Wait(double seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FRAME_SECONDS));
            for (int i = 0; i < frames && !QuitRequested; i++)
                Frame();
        }

        /// <summary>
        /// Runs frames until the condition holds or the real-time limit passes.
        /// </summary>
        public bool WaitUntil(Func<bool> condition, double timeoutSeconds = 20)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline || QuitRequested)
                    return false;
                Frame();
            }
            return true;
        }

        /// <summary>
        /// Carries out one command line and returns what it prints.
        /// </summary>
        public string Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0 || words[0].StartsWith("#"))
                return string.Empty;
            string command = words[0].ToLowerInvariant();
            string Arg(int i) => i < words.Count ? words[i] : throw new ArgumentException($"'{command}' needs more arguments");
            string Rest(int i) => string.Join(" ", words.Skip(i));
            try
            {
                switch (command)
                {
                    case "click": UiDriver.Click(Element(Arg(1))); break;
                    case "drag": UiDriver.Drag(Element(Arg(1)), Element(Arg(2))); break;
                    case "type": UiDriver.Type(Element(Arg(1)), Rest(2)); break;
                    case "key": UiDriver.Key(Element(Arg(1)), Enum.Parse<KeyCode>(Arg(2), true)); break;
                    case "select": UiDriver.Select(Element(Arg(1)), Rest(2)); break;
                    case "toggle": UiDriver.Toggle(Element(Arg(1))); break;
                    case "slide": UiDriver.Slide(Element(Arg(1)), float.Parse(Arg(2), CultureInfo.InvariantCulture)); break;
                    case "press":
                        // The mouse goes to the point a frame before the button goes down, so the move is not taken for a drag.
                        var pressedOn = Element(Arg(1));
                        var pressed = Pointer(pressedOn, Arg(2), Arg(3));
                        UiDriver.Reach(pressedOn, pressed);
                        Frame();
                        heldButton = words.Count > 4 ? int.Parse(words[4]) : 0;
                        InputState.PressMouse(heldButton);
                        UiDriver.Press(pressedOn, pressed, heldButton, words.Count > 5 ? int.Parse(words[5]) : 1);
                        break;
                    case "move": var movedOn = Element(Arg(1)); UiDriver.Move(movedOn, Pointer(movedOn, Arg(2), Arg(3)), heldButton); break;
                    case "release": var releasedOn = Element(Arg(1)); var released = Pointer(releasedOn, Arg(2), Arg(3));
                        UiDriver.Reach(releasedOn, released); InputState.ReleaseMouse(heldButton);
                        UiDriver.Release(releasedOn, released, heldButton); heldButton = -1; break;
                    case "scroll":
                        var scrolledOn = Element(Arg(1));
                        float delta = float.Parse(Arg(2), CultureInfo.InvariantCulture);
                        UiDriver.Scroll(scrolledOn, Pointer(scrolledOn, "0.5", "0.5"), delta);
                        InputState.ScrollDelta = new Vector2(0, delta);
                        break;
                    case "pick": return SimpleFileBrowser.StandIn.FileBrowserDriver.Pick(words.Skip(1).ToArray()) ?? PickDone();
                    case "cancel": SimpleFileBrowser.StandIn.FileBrowserDriver.Cancel(); break;
                    case "wait": Wait(double.Parse(Arg(1), CultureInfo.InvariantCulture)); return string.Empty;
                    case "screen": return UiDriver.Dump();
                    case "scene": return SceneManager.GetActiveScene().name;
                    case "log": return NewLog();
                    case "quit": Application.Quit(); break;
                    default: return $"unknown command '{command}'";
                }
                Frame();
                return string.Empty;
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                return "error: " + e.Message;
            }
        }

        private string PickDone()
        {
            Frame();
            return string.Empty;
        }

        private static VisualElement Element(string name)
        {
            // NAME#N: the Nth shown element of that name (e.g. the second pane).
            int mark = name.LastIndexOf('#');
            var found = mark > 0 && int.TryParse(name.Substring(mark + 1), out int n) && n > 0
                ? UiDriver.FindAll(name.Substring(0, mark)).ElementAtOrDefault(n - 1) : UiDriver.Find(name);
            return found ?? throw new InvalidOperationException($"no visible, enabled element named '{name}'");
        }

        /// <summary>
        /// The point X Y inside the element (fractions of its box from its top left corner), where the mouse is put: the
        /// screen's y runs up, so the mouse axes follow its moves.
        /// </summary>
        private static Vector2 Pointer(VisualElement element, string x, string y)
        {
            var box = element.worldBound;
            var at = new Vector2(box.x + float.Parse(x, CultureInfo.InvariantCulture) * box.width, box.y + float.Parse(y, CultureInfo.InvariantCulture) * box.height);
            InputState.MousePosition = new Vector3(at.x, Screen.height - at.y, 0f);
            return at;
        }

        private string NewLog()
        {
            var text = new StringBuilder();
            var lines = EngineLoop.Log;
            for (; printedLogLines < lines.Count; printedLogLines++)
                text.AppendLine(lines[printedLogLines]);
            var urls = EngineLoop.OpenedUrls;
            for (; printedUrls < urls.Count; printedUrls++)
                text.AppendLine("[OpenURL] " + urls[printedUrls]);
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// Words split on spaces; "double quotes" keep a word with spaces together.
        /// </summary>
        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
