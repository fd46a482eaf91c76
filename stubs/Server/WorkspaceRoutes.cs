// Stand-in for the Dravinor backend: workspaces (W1-W9): list, details, create, rename, delete, members and roles, picture.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class WorkspaceRoutes
    {
        private static readonly string[] Roles = { "owner", "admin", "member" };

        public static void Map(Api api)
        {
            api.Map("GET", "workspaces", c => Call.Ok("data", new JArray(c.Store.Workspaces.Where(w => w.RoleOf(c.User.Id) != null).Select(c.Shapes.Workspace))));
            api.Map("POST", "workspaces", Create);
            api.Map("GET", "workspaces/{workspace_id}", c => Call.Ok("data", c.Shapes.Details(c.Workspace())));
            api.Map("PATCH", "workspaces/{workspace_id}", Update);
            api.Map("DELETE", "workspaces/{workspace_id}", Delete);
            api.Map("POST", "workspaces/{workspace_id}/members", AddMember);
            api.Map("PATCH", "workspaces/{workspace_id}/members/{user_id}", EditRole);
            api.Map("DELETE", "workspaces/{workspace_id}/members/{user_id}", RemoveMember);
            api.Map("POST", "workspaces/{workspace_id}/thumbnail", c =>
            {
                c.AdminWorkspace();
                return Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) });
            });
        }

        private static JToken Create(Call c)
        {
            var name = c.Str("name")?.Trim();
            if (string.IsNullOrEmpty(name)) throw new ApiError(400, "A workspace name is required.");
            var ws = new Workspace { Name = name };
            ws.SetRole(c.User.Id, "owner");
            c.Store.Workspaces.Add(ws);
            return Call.Ok("data", c.Shapes.Workspace(ws), "Workspace created.");
        }

        private static JToken Update(Call c)
        {
            var ws = c.AdminWorkspace();
            if (c.Has("name"))
            {
                var name = c.Str("name")?.Trim();
                if (string.IsNullOrEmpty(name)) throw new ApiError(400, "A workspace name is required.");
                ws.Name = name;
            }
            ws.ThumbnailFileId = c.ThumbnailLink("thumbnail_file", ws.ThumbnailFileId);
            ws.Touch();
            return Call.Ok("data", c.Shapes.Workspace(ws), "Workspace updated.");
        }

        /// <summary>The client compares the body with the JSON string "Workspace deleted", so success is that bare string.</summary>
        private static JToken Delete(Call c)
        {
            var ws = c.Workspace();
            if (ws.RoleOf(c.User.Id) != "owner") throw new ApiError(403, "Only the workspace owner may delete the workspace.");
            c.Store.DeleteWorkspace(ws);
            return new JValue("Workspace deleted");
        }

        private static string Role(Call c, string fallback)
        {
            var role = (c.Str("role") ?? fallback)?.Trim().ToLowerInvariant();
            return Roles.Contains(role) ? role : throw new ApiError(400, "The role must be owner, admin or member.");
        }

        /// <summary>Owners may give any role; admins may manage members only and give "member" or "admin".</summary>
        private static void CheckManage(Workspace ws, string callerId, string targetRole, string newRole)
        {
            var caller = ws.RoleOf(callerId);
            if (caller == "owner") return;
            if (caller != "admin") throw new ApiError(403, "Only the workspace owner or an admin may manage members.");
            if (targetRole is "owner" or "admin" || newRole == "owner")
                throw new ApiError(403, "An admin may only manage members and give them the member or admin role.");
        }

        private static JToken AddMember(Call c)
        {
            var ws = c.Workspace();
            var role = Role(c, "member");
            CheckManage(ws, c.User.Id, null, role);
            var email = c.Str("email")?.Trim();
            var account = c.Store.AccountByEmail(email) ?? throw new ApiError(404, $"No user with email {email} was found.");
            if (ws.RoleOf(account.Id) != null) throw new ApiError(409, $"{account.Email} is already a member of this workspace.");
            ws.SetRole(account.Id, role);
            return Call.Ok("data", new JObject { ["user_id"] = account.Id, ["email"] = account.Email, ["role"] = role, ["workspace_id"] = ws.Id },
                $"{account.Email} was added as {role}.");
        }

        private static JToken EditRole(Call c)
        {
            var ws = c.Workspace();
            var userId = c.Arg("user_id");
            var current = ws.RoleOf(userId) ?? throw new ApiError(404, "That user is not a member of this workspace.");
            var role = Role(c, null);
            CheckManage(ws, c.User.Id, current, role);
            if (current == "owner" && role != "owner" && ws.Members.Count(m => m.Value == "owner") == 1)
                throw new ApiError(400, "A workspace needs an owner: give the owner role to another member first.");
            ws.SetRole(userId, role);
            return Call.Ok("data", new JObject { ["user_id"] = userId, ["role"] = role, ["workspace_id"] = ws.Id }, "Role updated.");
        }

        private static JToken RemoveMember(Call c)
        {
            var ws = c.Workspace();
            var userId = c.Arg("user_id");
            var current = ws.RoleOf(userId) ?? throw new ApiError(404, "That user is not a member of this workspace.");
            if (userId != c.User.Id) CheckManage(ws, c.User.Id, current, null);
            if (current == "owner" && ws.Members.Count(m => m.Value == "owner") == 1)
                throw new ApiError(400, "The only owner cannot leave the workspace: delete it or make another member owner first.");
            ws.SetRole(userId, null);
            return Call.Ok("data", new JObject { ["user_id"] = userId, ["workspace_id"] = ws.Id }, "Member removed.");
        }
    }
}
