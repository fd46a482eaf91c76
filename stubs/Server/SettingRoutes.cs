// Stand-in for the Dravinor backend: project settings (PS1-PS6) and asset settings (AS1-AS4), their fields kept as sent.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class SettingRoutes
    {
        private const string PS = "workspace/{workspace_id}/projects/{project_id}/settings";
        private const string AS = "workspace/{workspace_id}/assets/{asset_id}/projects/{project_id}/asset-settings";

        private static readonly string[] Structural =
        {
            "id", "project_setting_id", "asset_setting_id", "project_id", "asset_id", "workspace_id", "creator_id",
            "thumbnail", "thumbnail_file", "asset_settings", "created_at", "updated_at",
        };

        public static void Map(Api api)
        {
            api.Map("POST", PS, CreateProjectSetting);
            api.Map("PATCH", PS + "/{setting_id}", UpdateProjectSetting);
            api.Map("DELETE", PS + "/{setting_id}", c =>
            {
                var p = c.EditableProject(c.Workspace());
                var s = c.ProjectSetting(p);
                c.Store.ProjectSettings.Remove(s);
                if (p.DefaultProjectSettingId == s.Id) p.DefaultProjectSettingId = null;
                return Call.Ok("data", new JObject { ["id"] = s.Id }, "Project setting deleted.");
            });
            api.Map("POST", PS + "/{setting_id}/thumbnail", c =>
            {
                c.ProjectSetting(c.EditableProject(c.Workspace()));
                return Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) });
            });
            api.Map("POST", PS + "/{setting_id}/asset-setting/{asset_setting_id}", c => Link(c, true));
            api.Map("DELETE", PS + "/{setting_id}/asset-setting/{asset_setting_id}", c => Link(c, false));

            api.Map("POST", AS, CreateAssetSetting);
            api.Map("PATCH", AS + "/{asset_setting_id}", c =>
            {
                var (_, s) = AssetSetting(c);
                s.ThumbnailFileId = c.ThumbnailLink("thumbnail_file", s.ThumbnailFileId);
                Store.Merge(s.Fields, c.Body, Structural);
                s.Touch();
                return Call.Ok("data", c.Shapes.AssetSetting(s), "Asset setting updated.");
            });
            api.Map("DELETE", AS + "/{asset_setting_id}", c =>
            {
                var (_, s) = AssetSetting(c);
                c.Store.DeleteAssetSetting(s);
                return Call.Ok("data", new JObject { ["id"] = s.Id }, "Asset setting deleted.");
            });
            api.Map("POST", AS + "/{asset_setting_id}/thumbnail", c =>
            {
                AssetSetting(c);
                return Call.Ok("data", new JObject { ["file"] = c.Shapes.File(c.Store.NewFile(c.User.Id, c.Str("file_name"))) });
            });
        }

        private static JToken CreateProjectSetting(Call c)
        {
            var p = c.EditableProject(c.Workspace());
            var s = new ProjectSetting { ProjectId = p.Id, CreatorId = c.User.Id };
            Store.Merge(s.Fields, c.Body, Structural);
            c.Store.ProjectSettings.Add(s);
            return Call.Ok("data", c.Shapes.ProjectSetting(s), "Project setting created.");
        }

        /// <summary>The client leaves panel "0" out of updates, so a stored panel "0" is kept when the new eye lacks it.</summary>
        private static JToken UpdateProjectSetting(Call c)
        {
            var s = c.ProjectSetting(c.EditableProject(c.Workspace()));
            var oldPanel = (s.Fields["eye"] as JObject)?["0"];
            s.ThumbnailFileId = c.ThumbnailLink("thumbnail_file", s.ThumbnailFileId);
            Store.Merge(s.Fields, c.Body, Structural);
            if (c.Has("eye") && oldPanel != null && s.Fields["eye"] is JObject eye && !eye.ContainsKey("0")) eye["0"] = oldPanel;
            s.Touch();
            return Call.Ok("data", c.Shapes.ProjectSetting(s), "Project setting updated.");
        }

        private static JToken Link(Call c, bool add)
        {
            var p = c.EditableProject(c.Workspace());
            var s = c.ProjectSetting(p);
            var assetSetting = c.AssetSetting(p);
            if (add && !s.AssetSettingIds.Contains(assetSetting.Id)) s.AssetSettingIds.Add(assetSetting.Id);
            if (!add) s.AssetSettingIds.Remove(assetSetting.Id);
            s.Touch();
            return Call.Ok("data", c.Shapes.ProjectSetting(s), add ? "Asset setting linked." : "Asset setting unlinked.");
        }

        private static (Project, Asset) ProjectAndAsset(Call c)
        {
            var ws = c.Workspace();
            var p = c.EditableProject(ws);
            var a = c.Asset(ws);
            if (!p.AssetIds.Contains(a.Id)) throw new ApiError(404, "The asset is not part of this project.");
            return (p, a);
        }

        private static JToken CreateAssetSetting(Call c)
        {
            var (p, a) = ProjectAndAsset(c);
            var s = new AssetSetting { ProjectId = p.Id, AssetId = a.Id, CreatorId = c.User.Id };
            Store.Merge(s.Fields, c.Body, Structural);
            c.Store.AssetSettings.Add(s);
            return Call.Ok("data", c.Shapes.AssetSetting(s), "Asset setting created.");
        }

        private static (Project, AssetSetting) AssetSetting(Call c)
        {
            var (p, a) = ProjectAndAsset(c);
            var s = c.AssetSetting(p);
            if (s.AssetId != a.Id) throw new ApiError(404, "Asset setting not found for this asset.");
            return (p, s);
        }
    }
}
