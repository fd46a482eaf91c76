// Stand-in for the Dravinor backend: maps an API's routes (minimal APIs) and turns every reply into JSON, errors into {"detail"}.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public sealed class Api
    {
        private readonly IEndpointRouteBuilder routes;
        private readonly Store store;
        private readonly string prefix;

        public Api(IEndpointRouteBuilder routes, Store store, string prefix)
        {
            this.routes = routes;
            this.store = store;
            this.prefix = prefix;
        }

        public void Map(string method, string pattern, Func<Call, JToken> handler, bool auth = true)
        {
            routes.MapMethods(prefix + "/" + pattern, new[] { method }, (RequestDelegate)(ctx => Run(ctx, handler, auth)));
        }

        private async Task Run(HttpContext ctx, Func<Call, JToken> handler, bool auth)
        {
            JToken reply;
            int status = 200;
            try
            {
                string text;
                using (var reader = new StreamReader(ctx.Request.Body)) text = await reader.ReadToEndAsync();
                JObject body = null;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    try { body = Store.ParseJson(text) as JObject; }
                    catch (JsonException) { throw new ApiError(400, "The request body is not valid JSON."); }
                }
                lock (store.Gate)
                {
                    var call = new Call(ctx, store, body);
                    if (auth) call.User = store.Authenticate(ctx.Request.Headers.Authorization.ToString());
                    reply = handler(call);
                }
            }
            catch (ApiError e)
            {
                status = e.Status;
                reply = Error(e.Message);
            }
            catch (Exception e)
            {
                status = 500;
                reply = Error($"Internal error: {e.Message}");
                store.Console.Print($"Error in {ctx.Request.Method} {ctx.Request.Path}: {e}");
            }
            await Write(ctx, status, reply);
        }

        public static JObject Error(string detail) => new JObject { ["status"] = "error", ["detail"] = detail };

        public static Task Write(HttpContext ctx, int status, JToken reply)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            return ctx.Response.WriteAsync(reply.ToString(Formatting.None));
        }
    }
}
