// Stand-in for the Dravinor backend's executable: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--quizzes FILE] [--data DIR] [--token-lifetime SECONDS]
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dravinor.StandIn.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string urls = "http://127.0.0.1:5080", quizzes = null, data = null;
            int? lifetime = null;
            for (int i = 0; i < args.Length; i++)
            {
                var (key, value) = args[i].Contains('=') ? (args[i].Split('=', 2)[0], args[i].Split('=', 2)[1])
                                 : (args[i], i + 1 < args.Length ? args[++i] : null);
                switch (key)
                {
                    case "--urls": urls = value; break;
                    case "--quizzes": quizzes = value; break;
                    case "--data": data = value; break;
                    case "--token-lifetime": lifetime = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default:
                        Console.Error.WriteLine($"Unknown argument {key}. Usage: --urls http://127.0.0.1:5080 [--quizzes FILE] [--data DIR] [--token-lifetime SECONDS]");
                        return 2;
                }
            }
            ServerHost.Handle server;
            try { server = ServerHost.Start(urls.Split(';')[0], quizzes, data, echo: true); }
            catch (Exception e) when (e is ArgumentException or FormatException or System.IO.IOException or Newtonsoft.Json.JsonException or UriFormatException)
            {
                Console.Error.WriteLine($"Cannot start: {e.Message}");
                return 1;
            }
            using (server)
            {
                if (lifetime != null) server.TokenLifetime = TimeSpan.FromSeconds(lifetime.Value);
                Console.WriteLine($"Dravinor backend stand-in listening on {server.BaseUrl}");
                Console.WriteLine($"  core API {server.CoreApiUrl}, quiz API {server.QuizApiUrl}, EULA {server.EulaUrl}, files in {server.DataDir}");
                Console.WriteLine("Press Ctrl+C to stop.");
                var stop = new ManualResetEventSlim();
                using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, s => { s.Cancel = true; stop.Set(); });
                using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, s => { s.Cancel = true; stop.Set(); });
                stop.Wait();
                Console.WriteLine("Stopping.");
            }
            return 0;
        }
    }
}
