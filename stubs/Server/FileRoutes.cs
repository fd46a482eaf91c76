// Stand-in for the Dravinor backend: file records (F1-F2) and the presigned blob URLs (GET and PUT, no auth) they point at.
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class FileRoutes
    {
        public static void Map(Api api)
        {
            api.Map("GET", "files/{file_id}", c => Call.Ok("file", c.Shapes.File(c.Store.FileRef(c.Arg("file_id")))));
            api.Map("PATCH", "files/{file_id}", Complete);
        }

        /// <summary>Any checksum format is accepted; the file keeps the hex SHA-256 of the bytes it holds.</summary>
        private static JToken Complete(Call c)
        {
            var f = c.Store.FileRef(c.Arg("file_id"));
            if (!f.Uploaded) throw new ApiError(400, "No data has been uploaded for this file.");
            if (long.TryParse(c.Str("size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var size) && size >= 0) f.Size = size;
            f.Completed = true;
            f.Touch();
            return Call.Ok("file", c.Shapes.File(f), "Upload complete.");
        }

        public static void MapBlobs(IEndpointRouteBuilder routes, Store store)
        {
            routes.MapPut("/blobs/{file_id}", async (HttpContext ctx, string file_id) =>
            {
                var data = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(data);
                bool found;
                lock (store.Gate)
                {
                    found = store.Files.TryGetValue(file_id, out var f);
                    if (found) store.WriteBlob(f, data.ToArray());
                }
                await Api.Write(ctx, found ? 200 : 404, found ? new JObject { ["status"] = "success", ["file_id"] = file_id } : Api.Error("File not found."));
            });
            routes.MapGet("/blobs/{file_id}", async (HttpContext ctx, string file_id) =>
            {
                byte[] bytes = null;
                lock (store.Gate)
                    if (store.Files.TryGetValue(file_id, out var f) && f.Uploaded) bytes = File.ReadAllBytes(store.BlobPath(f));
                if (bytes == null) { await Api.Write(ctx, 404, Api.Error("File not found or not uploaded yet.")); return; }
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength = bytes.Length;
                await ctx.Response.Body.WriteAsync(bytes);
            });
            routes.MapGet("/downloads/EULA.pdf", async (HttpContext ctx) =>
            {
                var pdf = Pdf.Make("End User License Agreement",
                    "Cardioscape End User License Agreement, version 0.1 (placeholder).",
                    "",
                    "This document is a placeholder served by the Dravinor backend stand-in.",
                    "The licence text itself is provided by the vendor.");
                ctx.Response.ContentType = "application/pdf";
                ctx.Response.ContentLength = pdf.Length;
                await ctx.Response.Body.WriteAsync(pdf);
            });
        }
    }
}
