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
            return UiDriver.Find(name) ?? throw new InvalidOperationException($"no visible, enabled element named '{name}'");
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
