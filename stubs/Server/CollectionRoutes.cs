// Stand-in for the Dravinor backend: collections ("project lists", C1-C3) of a workspace.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class CollectionRoutes
    {
        private const string L = "workspace/{workspace_id}/projects/list";

        public static void Map(Api api)
        {
            api.Map("POST", L, c =>
            {
                var ws = c.Workspace();
                var name = c.Str("name")?.Trim();
                if (string.IsNullOrEmpty(name)) throw new ApiError(400, "A collection name is required.");
                var l = new ProjectList { WorkspaceId = ws.Id, CreatorId = c.User.Id, Name = name };
                Apply(c, l);
                c.Store.ProjectLists.Add(l);
                return Call.Ok("data", c.Shapes.ProjectList(l), "Collection created.");
            });
            api.Map("PATCH", L + "/{list_id}", c =>
            {
                var l = Editable(c);
                if (c.Has("name"))
                {
                    var name = c.Str("name")?.Trim();
                    if (string.IsNullOrEmpty(name)) throw new ApiError(400, "A collection name is required.");
                    l.Name = name;
                }
                Apply(c, l);
                l.Touch();
                return Call.Ok("data", c.Shapes.ProjectList(l), "Collection updated.");
            });
            api.Map("DELETE", L + "/{list_id}", c =>
            {
                var l = Editable(c);
                c.Store.ProjectLists.Remove(l);
                return Call.Ok("data", new JObject { ["id"] = l.Id }, "Collection deleted.");
            });
        }

        private static ProjectList Editable(Call c)
        {
            var ws = c.Workspace();
            var l = c.ProjectList(ws);
            if (l.CreatorId != c.User.Id && !Store.IsAdmin(ws, c.User.Id))
                throw new ApiError(403, "Only the collection's creator or a workspace owner or admin may change it.");
            return l;
        }

        private static void Apply(Call c, ProjectList l)
        {
            if (c.Has("description")) l.Description = c.Str("description") ?? "";
            if (c.Has("list_type") && c.Str("list_type") != null) l.ListType = c.Str("list_type");
            if (c.Has("project_ids"))
            {
                var ids = c.Body["project_ids"];
                if (ids.Type != JTokenType.Null && ids is not JArray) throw new ApiError(400, "project_ids must be a list of project ids.");
                l.ProjectIds.Clear();
                l.ProjectIds.AddRange((ids as JArray ?? new JArray()).Select(t => (string)t).Where(id => !string.IsNullOrEmpty(id)).Distinct());
            }
        }
    }
}
