// Stand-in for Unity UI Toolkit's asset importers and player-loop hook: registers the Resources loaders for .uxml (VisualTreeAsset) and .uss (StyleSheet), and the panels' per-frame update, when this assembly loads.
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine.UIElements
{
    internal static class UIElementsModule
    {
        static bool s_Done;

#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void EnsureInitialized()
        {
            if (s_Done) return;
            s_Done = true;
            Resources.RegisterLoader(typeof(VisualTreeAsset), new[] { ".uxml" }, path => VisualTreeAsset.FromFile(path));
            Resources.RegisterLoader(typeof(StyleSheet), new[] { ".uss", ".tss" },
                path => StyleSheet.Parse(File.ReadAllText(path), Path.GetFileNameWithoutExtension(path)));
            UnityEngine.StandIn.EngineLoop.Resetting += Panel.ResetAll;
            UnityEngine.StandIn.EngineLoop.AfterUpdate += Panel.TickAllForFrame;
        }
    }
}
