// Stand-in for the Dravinor backend: its console, where codes a real service would mail are printed.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class ServerConsole
    {
        private readonly List<string> lines = new List<string>();
        private readonly bool echo;

        public ServerConsole(bool echo) { this.echo = echo; }

        public void Print(string line)
        {
            lock (lines) lines.Add(line);
            if (echo) System.Console.WriteLine(line);
        }

        public IReadOnlyList<string> Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }
    }
}
