// Stand-in for the Unity player's executable: starts the app and reads commands from standard
// input, or from a file given as the first argument, one a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Dravinor.StandIn.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            var host = new PlayerHost { RealTime = true };
            host.Boot();
            while (!host.QuitRequested)
            {
                if (lines.TryTake(out var line))
                {
                    Console.WriteLine("> " + line);
                    var output = host.Execute(line);
                    if (output.Length > 0)
                        Console.WriteLine(output);
                }
                else if (lines.IsAddingCompleted)
                {
                    break;
                }
                else
                {
                    host.Frame();
                }
            }
            return 0;
        }
    }
}
