// Stand-in for the Dravinor backend: projects (P1-P9): create, update, delete, share, share token, picture, assets, views.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class ProjectRoutes
    {
        private const string P = "workspace/{workspace_id}/projects/{project_id}";

        public static void Map(Api api)
        {
            api.Map("POST", "workspace/{workspace_id}/projects", Create);
            api.Map("PATCH", P, Update);
            api.Map("DELETE", P, Delete);
            api.Map("POST", P + "/share/{target_workspace_id}", Share);
            api.Map("GET", P + "/shared-token", c =>
            {
                var p = c.Project(c.Workspace());
                p.SharedToken ??= Store.Token();
                return Call.Ok("data", new JObject { ["token"] = p.SharedToken, ["project_id"] = p.Id });
            });
            api.Map("POST", P + "/thumbnail", c =>
            {
                c.EditableProject(c.Workspace());
                return Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) });
            });
            api.Map("POST", P + "/asset/{asset_id}", AddAsset);
            api.Map("DELETE", P + "/asset/{asset_id}", RemoveAsset);
            api.Map("POST", P + "/view", View);
        }

        private static readonly string[] Structural =
        {
            "id", "project_id", "workspace_id", "originating_workspace_id", "project_owner_id", "owner_id", "creator_id", "owner",
            "assets", "asset_settings", "project_settings", "thumbnail", "thumbnail_file", "default_project_setting_id", "view_count",
        };

        private static JToken Create(Call c)
        {
            var ws = c.Workspace();
            if (string.IsNullOrWhiteSpace(c.Str("name"))) throw new ApiError(400, "A project name is required.");
            var ownerId = c.Str("project_owner_id");
            var p = new Project
            {
                WorkspaceId = ws.Id, CreatorId = c.User.Id,
                OwnerId = ownerId != null && Store.ById(c.Store.Accounts, ownerId) != null ? ownerId : c.User.Id,
            };
            Store.Merge(p.Fields, c.Body, Structural);
            c.Store.Projects.Add(p);
            var shape = c.Shapes.Project(p, ws);
            var reply = Call.Ok("project", shape, "Project created.");
            reply["data"] = shape.DeepClone();
            return reply;
        }

        private static JToken Update(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            if (c.Has("name") && string.IsNullOrWhiteSpace(c.Str("name"))) throw new ApiError(400, "A project name is required.");
            p.ThumbnailFileId = c.ThumbnailLink("thumbnail_file", p.ThumbnailFileId);
            if (c.Has("default_project_setting_id"))
            {
                var id = c.Str("default_project_setting_id");
                if (id != null && !c.Store.ProjectSettings.Any(s => s.Id == id && s.ProjectId == p.Id))
                    throw new ApiError(404, "Project setting not found.");
                p.DefaultProjectSettingId = id;
            }
            Store.Merge(p.Fields, c.Body, Structural);
            p.Touch();
            return Call.Ok("data", c.Shapes.Project(p, ws), "Project updated.");
        }

        /// <summary>In the project's own workspace this deletes it; in a workspace it was shared into, it only unshares it there.</summary>
        private static JToken Delete(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            if (p.WorkspaceId == ws.Id) c.Store.DeleteProject(p);
            else
            {
                ws.SharedProjectIds.Remove(p.Id);
                foreach (var l in c.Store.ProjectLists.Where(l => l.WorkspaceId == ws.Id)) l.ProjectIds.Remove(p.Id);
            }
            return Call.Ok("data", new JObject { ["project_id"] = p.Id }, "Project deleted.");
        }

        private static JToken Share(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            var target = Store.ById(c.Store.Workspaces, c.Arg("target_workspace_id")) ?? throw new ApiError(404, "Target workspace not found.");
            if (target.RoleOf(c.User.Id) == null) throw new ApiError(403, "You are not a member of the target workspace.");
            if (Store.Sees(target, p)) throw new ApiError(409, $"The project is already in the workspace {target.Name}.");
            target.SharedProjectIds.Add(p.Id);
            target.SharedProjectAccess[p.Id] = c.Str("access") ?? "write";
            return Call.Ok("data", new JObject { ["project_id"] = p.Id, ["workspace_id"] = target.Id }, $"Project shared with {target.Name}.");
        }

        private static JToken AddAsset(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            var a = c.Asset(ws);
            if (!p.AssetIds.Contains(a.Id)) p.AssetIds.Add(a.Id);
            p.Touch();
            return Call.Ok("data", c.Shapes.Project(p, ws), "Asset added to the project.");
        }

        private static JToken RemoveAsset(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            var assetId = c.Arg("asset_id");
            if (!p.AssetIds.Contains(assetId)) throw new ApiError(404, "The asset is not part of this project.");
            c.Store.RemoveAssetFromProject(p, assetId);
            p.Touch();
            return Call.Ok("data", c.Shapes.Project(p, ws), "Asset removed from the project.");
        }

        private static JToken View(Call c)
        {
            var ws = c.Workspace();
            var p = c.Project(ws);
            p.ViewCount += c.Body["timestamps"] is JArray { Count: > 0 } stamps ? stamps.Count : 1;
            p.ViewerIds.Add(c.User.Id);
            return Call.Ok("data", new JObject { ["project_id"] = p.Id, ["view_count"] = p.ViewCount });
        }
    }
}
