// Stand-in for the Dravinor backend: builds and starts the web server (Kestrel, loopback only) with every route.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dravinor.StandIn.Server
{
    public static class ServerApp
    {
        public const string CorePrefix = "/api/v5", QuizPrefix = "/api/v1";

        /// <summary>Starts serving on url (http, loopback host; port 0 = a free port) and returns the app and its base URL.</summary>
        public static (WebApplication App, string BaseUrl) Start(string url, Store store, string quizzesFile)
        {
            var uri = new Uri(url);
            if (!(uri.IsLoopback || IPAddress.TryParse(uri.Host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip)))
                throw new ArgumentException($"The stand-in binds to loopback only (127.0.0.1, localhost, [::1]), not {uri.Host}.");
            if (quizzesFile != null)
            {
                // A relative name missing from the working folder is looked for beside the program (quizzes.example.json is copied there).
                if (!File.Exists(quizzesFile) && !Path.IsPathRooted(quizzesFile) && File.Exists(Path.Combine(AppContext.BaseDirectory, quizzesFile)))
                    quizzesFile = Path.Combine(AppContext.BaseDirectory, quizzesFile);
                store.Quizzes.AddRange(QuizFile.Load(quizzesFile));
                store.Console.Print($"Loaded {store.Quizzes.Count} quiz(zes) from {Path.GetFullPath(quizzesFile)}");
            }

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(uri.GetLeftPart(UriPartial.Authority));
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            var app = builder.Build();

            var core = new Api(app, store, CorePrefix);
            app.Use((context, next) => { System.Threading.Interlocked.Increment(ref store.RequestCount); return next(context); });
            UserRoutes.Map(core);
            WorkspaceRoutes.Map(core);
            CollectionRoutes.Map(core);
            ProjectRoutes.Map(core);
            SettingRoutes.Map(core);
            AssetRoutes.Map(core);
            FileRoutes.Map(core);
            QuizRoutes.Map(new Api(app, store, QuizPrefix));
            FileRoutes.MapBlobs(app, store);
            // Unknown paths, and known paths with another method, get a JSON 404.
            app.MapFallback(ctx => Api.Write(ctx, 404, Api.Error($"Not found: {ctx.Request.Method} {ctx.Request.Path}")));

            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            var bound = new Uri(address);
            var baseUrl = $"{bound.Scheme}://{(bound.Host is "0.0.0.0" or "[::]" ? uri.Host : bound.Host)}:{bound.Port}";
            return (app, baseUrl);
        }
    }
}
