// Stand-in for the Dravinor backend: assets (A1-A5): create with files, read, update, delete, picture.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class AssetRoutes
    {
        private const string A = "workspace/{workspace_id}/assets/{asset_id}";

        private static readonly string[] Structural =
        {
            "id", "asset_id", "workspace_id", "creator_id", "asset_type_id", "files", "asset_files", "thumbnail", "thumbnail_file",
        };

        public static void Map(Api api)
        {
            api.Map("POST", "workspace/{workspace_id}/assets", Create);
            api.Map("GET", A, c => Call.Ok("data", c.Shapes.Asset(c.Asset(c.Workspace()))));
            api.Map("PATCH", A, Update);
            api.Map("DELETE", A, Delete);
            api.Map("POST", A + "/thumbnail", c =>
            {
                c.EditableAsset(c.Workspace());
                return Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) });
            });
        }

        /// <summary>The client sends "image" (volumetric), "surface" or "multimedia" and reads back asset_type_id 1, 2 or 3.</summary>
        private static int TypeId(Call c)
        {
            var sent = (c.Str("asset_type") ?? c.Str("asset_type_id") ?? "").Trim().ToLowerInvariant();
            return sent switch
            {
                "image" or "volumetric" or "1" => 1,
                "surface" or "2" => 2,
                "multimedia" or "3" => 3,
                _ => throw new ApiError(400, $"Unknown asset_type '{sent}': use image, surface or multimedia."),
            };
        }

        private static JToken Create(Call c)
        {
            var ws = c.Workspace();
            var a = new Asset { WorkspaceId = ws.Id, CreatorId = c.User.Id, TypeId = TypeId(c) };
            if (c.Body["files"] is JToken files && files.Type != JTokenType.Null && files is not JArray)
                throw new ApiError(400, "files must be a list of file names.");
            foreach (var name in (c.Body["files"] as JArray ?? new JArray()).Select(t => (string)t))
                a.FileIds.Add(c.Store.NewFile(c.User.Id, name).Id);
            Store.Merge(a.Fields, c.Body, Structural);
            if (!a.Fields.ContainsKey("name")) a.Fields["name"] = "Unnamed Asset";
            c.Store.Assets.Add(a);
            return Call.Ok("data", c.Shapes.Asset(a), "Asset created.");
        }

        private static JToken Update(Call c)
        {
            var ws = c.Workspace();
            var a = c.EditableAsset(ws);
            a.ThumbnailFileId = c.ThumbnailLink("thumbnail_file", a.ThumbnailFileId);
            Store.Merge(a.Fields, c.Body, Structural.Append("asset_type").ToArray());
            a.Touch();
            return Call.Ok("data", c.Shapes.Asset(a), "Asset updated.");
        }

        private static JToken Delete(Call c)
        {
            var ws = c.Workspace();
            var a = c.EditableAsset(ws);
            if (a.WorkspaceId != ws.Id) throw new ApiError(403, "The asset belongs to another workspace.");
            c.Store.DeleteAsset(a);
            return Call.Ok("data", new JObject { ["asset_id"] = a.Id }, "Asset deleted.");
        }
    }
}
