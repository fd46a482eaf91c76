// Stand-in for the Dravinor backend: one API request (route ids, JSON body, caller) with the look-ups that answer 403/404.
using System;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public sealed class Call
    {
        public readonly HttpContext Http;
        public readonly Store Store;
        public readonly JObject Body;
        public Account User;

        public Call(HttpContext http, Store store, JObject body)
        {
            Http = http;
            Store = store;
            Body = body ?? new JObject();
        }

        public string BaseUrl => $"{Http.Request.Scheme}://{Http.Request.Host}";
        public Shapes Shapes => new Shapes(Store, BaseUrl, User?.Id);

        /// <summary>A body field as text (numbers and booleans as their JSON text), or null.</summary>
        public string Str(string field) =>
            Body[field] is JValue v && v.Type != JTokenType.Null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : null;

        public bool Has(string field) => Body.ContainsKey(field);

        /// <summary>A route id. A segment the client left as a literal "{name}" is taken from the body or the query instead.</summary>
        public string Arg(string name)
        {
            var value = Http.Request.RouteValues.TryGetValue(name, out var o) ? o?.ToString() : null;
            if (string.IsNullOrEmpty(value) || value.StartsWith("{"))
                value = Str(name) ?? Http.Request.Query[name].FirstOrDefault();
            if (string.IsNullOrEmpty(value) || value.StartsWith("{"))
                throw new ApiError(400, $"Missing {name}.");
            return value;
        }

        public Workspace Workspace(string name = "workspace_id")
        {
            var ws = Store.ById(Store.Workspaces, Arg(name)) ?? throw new ApiError(404, "Workspace not found.");
            if (ws.RoleOf(User.Id) == null) throw new ApiError(403, "You are not a member of this workspace.");
            return ws;
        }

        public Workspace AdminWorkspace()
        {
            var ws = Workspace();
            if (!Store.IsAdmin(ws, User.Id)) throw new ApiError(403, "Only the workspace owner or an admin may do this.");
            return ws;
        }

        public Project Project(Workspace ws)
        {
            var p = Store.ById(Store.Projects, Arg("project_id"));
            return p != null && Store.Sees(ws, p) ? p : throw new ApiError(404, "Project not found in this workspace.");
        }

        public Project EditableProject(Workspace ws)
        {
            var p = Project(ws);
            if (!Store.CanEdit(ws, p, User.Id)) throw new ApiError(403, "Only the project's owner or creator, or a workspace owner or admin, may change this project.");
            return p;
        }

        public Asset Asset(Workspace ws)
        {
            var a = Store.ById(Store.Assets, Arg("asset_id"));
            return a != null && Store.Sees(ws, a) ? a : throw new ApiError(404, "Asset not found in this workspace.");
        }

        public Asset EditableAsset(Workspace ws)
        {
            var a = Asset(ws);
            if (!Store.CanEdit(ws, a, User.Id)) throw new ApiError(403, "Only the asset's creator, a project editor or a workspace owner or admin may change this asset.");
            return a;
        }

        public ProjectSetting ProjectSetting(Project p)
        {
            var id = Arg("setting_id");
            return Store.ProjectSettings.FirstOrDefault(s => s.Id == id && s.ProjectId == p.Id) ?? throw new ApiError(404, "Project setting not found.");
        }

        public AssetSetting AssetSetting(Project p)
        {
            var id = Arg("asset_setting_id");
            return Store.AssetSettings.FirstOrDefault(s => s.Id == id && s.ProjectId == p.Id) ?? throw new ApiError(404, "Asset setting not found.");
        }

        public ProjectList ProjectList(Workspace ws)
        {
            var id = Arg("list_id");
            return Store.ProjectLists.FirstOrDefault(l => l.Id == id && l.WorkspaceId == ws.Id) ?? throw new ApiError(404, "Collection not found.");
        }

        /// <summary>Sets or clears a thumbnail link from the body field, checking that the file exists.</summary>
        public string ThumbnailLink(string field, string current) => Has(field) ? Store.FileRef(Str(field))?.Id : current;

        public static JObject Ok(string key, JToken value, string message = null)
        {
            var o = new JObject { ["status"] = "success" };
            if (message != null) o["message"] = message;
            if (key != null) o[key] = value ?? JValue.CreateNull();
            return o;
        }
    }
}
