// Stand-in for the Dravinor backend: the JSON shapes of its objects, as the client's models read them.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public sealed class Shapes
    {
        private readonly Store s;
        private readonly string baseUrl, callerId;

        public Shapes(Store store, string baseUrl, string callerId)
        {
            s = store;
            this.baseUrl = baseUrl;
            this.callerId = callerId;
        }

        private static JToken N(JToken t) => t ?? JValue.CreateNull();

        public JToken File(string fileId) => fileId != null && s.Files.TryGetValue(fileId, out var f) ? File(f) : JValue.CreateNull();

        public JObject File(StoredFile f)
        {
            var expiry = DateTime.UtcNow.AddHours(1);
            var url = $"{baseUrl}/blobs/{f.Id}?expires={new DateTimeOffset(expiry).ToUnixTimeSeconds()}";
            return new JObject
            {
                ["id"] = f.Id, ["file_id"] = f.Id, ["original_file_name"] = f.FileName, ["file_type"] = f.FileType,
                ["size"] = f.Size, ["checksum"] = f.Checksum ?? "", ["upload_complete"] = f.Completed,
                ["presigned_url"] = url, ["presigned_url_expiry_time"] = Store.Stamp(expiry), ["put_presigned_url"] = url,
                ["created_at"] = f.CreatedAt, ["updated_at"] = f.UpdatedAt,
            };
        }

        public JObject User(Account a)
        {
            var o = new JObject
            {
                ["id"] = a.Id, ["user_id"] = a.Id, ["email"] = a.Email, ["name"] = a.Email, ["username"] = a.Email,
                ["display_name"] = a.DisplayName, ["first_name"] = a.FirstName, ["last_name"] = a.LastName,
                ["institution"] = a.Institution, ["professional_title"] = a.ProfessionalTitle,
                ["thumbnail"] = File(a.ThumbnailFileId), ["thumbnail_file"] = a.ThumbnailFileId,
                ["created_at"] = a.CreatedAt, ["last_login"] = a.LastLoginAt, ["last_login_time"] = a.LastLoginAt, ["confirmed"] = a.Confirmed,
            };
            if (a.Id == callerId)
            {
                var personal = Store.ById(s.Workspaces, a.PersonalWorkspaceId);
                o["active_workspace_id"] = personal?.RoleOf(a.Id) != null ? personal.Id
                    : s.Workspaces.FirstOrDefault(w => w.RoleOf(a.Id) != null)?.Id;
            }
            return o;
        }

        public JObject Workspace(Workspace w) => new JObject
        {
            ["workspace_id"] = w.Id, ["id"] = w.Id, ["name"] = w.Name, ["role"] = w.RoleOf(callerId),
            ["created_at"] = w.CreatedAt, ["creation_timestamp"] = w.CreatedAt, ["updated_at"] = w.UpdatedAt,
            ["thumbnail"] = File(w.ThumbnailFileId), ["thumbnail_file"] = w.ThumbnailFileId,
            ["owner_id"] = w.Members.FirstOrDefault(m => m.Value == "owner").Key,
        };

        /// <summary>A project as seen from workspace ws (no "creator"/"originating_workspace" keys: the client adds them).</summary>
        public JObject Project(Project p, Workspace ws)
        {
            var o = (JObject)p.Fields.DeepClone();
            var owner = Store.ById(s.Accounts, p.OwnerId);
            var types = p.AssetIds.Select(id => Store.ById(s.Assets, id)?.TypeId ?? 0).ToHashSet();
            o["id"] = p.Id;
            o["project_id"] = p.Id;
            o["workspace_id"] = p.WorkspaceId;
            o["originating_workspace_id"] = p.WorkspaceId;
            o["shared"] = ws != null && ws.Id != p.WorkspaceId;
            o["creator_id"] = p.CreatorId;
            o["owner_id"] = p.OwnerId;
            o["project_owner_id"] = p.OwnerId;
            o["owner"] = owner != null ? User(owner) : JValue.CreateNull();
            o["view_count"] = p.ViewCount;
            o["user_viewed"] = callerId != null && p.ViewerIds.Contains(callerId);
            o["created_at"] = p.CreatedAt;
            o["creation_timestamp"] = p.CreatedAt;
            o["updated_at"] = p.UpdatedAt;
            o["thumbnail"] = File(p.ThumbnailFileId);
            o["thumbnail_file"] = p.ThumbnailFileId;
            o["default_project_setting_id"] = p.DefaultProjectSettingId;
            o["asset_types"] = new JObject { ["hasVolumetric"] = types.Contains(1), ["hasSurface"] = types.Contains(2), ["hasMultimedia"] = types.Contains(3) };
            o["assets"] = new JArray(p.AssetIds);
            o["asset_settings"] = new JArray(s.AssetSettings.Where(x => x.ProjectId == p.Id).Select(AssetSetting));
            o["project_settings"] = new JArray(s.ProjectSettings.Where(x => x.ProjectId == p.Id).Select(ProjectSetting));
            foreach (var key in new[] { "name", "notes", "ipccc" }) if (!o.ContainsKey(key)) o[key] = "";
            if (!o.ContainsKey("public")) o["public"] = false;
            if (!o.ContainsKey("featured")) o["featured"] = false;
            if (o["social_links"] is not JArray) o["social_links"] = new JArray();
            return o;
        }

        public JObject Asset(Asset a)
        {
            var o = (JObject)a.Fields.DeepClone();
            o["id"] = a.Id;
            o["asset_id"] = a.Id;
            o["asset_name"] = N(o["name"]);
            o["asset_type_id"] = a.TypeId;
            o["workspace_id"] = a.WorkspaceId;
            o["creator_id"] = a.CreatorId;
            o["created_at"] = a.CreatedAt;
            o["creation_timestamp"] = a.CreatedAt;
            o["updated_at"] = a.UpdatedAt;
            o["asset_files"] = new JArray(a.FileIds.Where(s.Files.ContainsKey).Select(id => File(s.Files[id])));
            o["thumbnail"] = File(a.ThumbnailFileId);
            o["thumbnail_file"] = a.ThumbnailFileId;
            if (o["metadata"] is not JObject) o["metadata"] = new JObject();
            if (o["ipccc"] is not JArray) o["ipccc"] = o["ipccc"] is JValue { Type: JTokenType.String } one && ((string)one).Length > 0 ? new JArray(one) : new JArray();
            return o;
        }

        public JObject ProjectSetting(ProjectSetting x)
        {
            var o = (JObject)x.Fields.DeepClone();
            o["id"] = x.Id;
            o["project_setting_id"] = x.Id;
            o["project_id"] = x.ProjectId;
            o["creator_id"] = x.CreatorId;
            o["created_at"] = x.CreatedAt;
            o["updated_at"] = x.UpdatedAt;
            o["thumbnail_file"] = x.ThumbnailFileId;
            o["asset_settings"] = new JArray(x.AssetSettingIds.Select(id => new JObject { ["asset_setting_id"] = id, ["id"] = id }));
            if (o["eye"] is not JObject) o["eye"] = new JObject();
            return o;
        }

        public JObject AssetSetting(AssetSetting x)
        {
            var o = (JObject)x.Fields.DeepClone();
            o["id"] = x.Id;
            o["asset_setting_id"] = x.Id;
            o["asset_id"] = x.AssetId;
            o["project_id"] = x.ProjectId;
            o["creator_id"] = x.CreatorId;
            o["created_at"] = x.CreatedAt;
            o["updated_at"] = x.UpdatedAt;
            o["thumbnail_file"] = x.ThumbnailFileId;
            o["thumbnail"] = File(x.ThumbnailFileId);
            return o;
        }

        public JObject ProjectList(ProjectList l) => new JObject
        {
            ["id"] = l.Id, ["list_id"] = l.Id, ["workspace_id"] = l.WorkspaceId, ["creator_id"] = l.CreatorId,
            ["name"] = l.Name, ["description"] = l.Description, ["list_type"] = l.ListType,
            ["project_ids"] = new JArray(l.ProjectIds), ["created_at"] = l.CreatedAt, ["updated_at"] = l.UpdatedAt,
        };

        /// <summary>GET workspaces/{id}: the workspace with its six arrays.</summary>
        public JObject Details(Workspace ws)
        {
            var projects = s.ProjectsIn(ws).ToList();
            var assets = s.AssetsIn(ws).ToList();
            var userIds = ws.Members.Select(m => m.Key)
                .Concat(projects.SelectMany(p => new[] { p.OwnerId, p.CreatorId }))
                .Concat(assets.Select(a => a.CreatorId)).Where(id => id != null).Distinct();
            var workspaceIds = new[] { ws.Id }.Concat(projects.Select(p => p.WorkspaceId)).Distinct();
            var o = Workspace(ws);
            o["projects"] = new JArray(projects.Select(p => Project(p, ws)));
            o["assets"] = new JArray(assets.Select(Asset));
            o["users"] = new JArray(userIds.Select(id => Store.ById(s.Accounts, id)).Where(a => a != null).Select(User));
            o["memberships"] = new JArray(ws.Members.Select(m => new JObject { ["user_id"] = m.Key, ["role"] = m.Value, ["workspace_id"] = ws.Id }));
            o["workspaces"] = new JArray(workspaceIds.Select(id => Store.ById(s.Workspaces, id)).Where(w => w != null).Select(Workspace));
            o["project_lists"] = new JArray(s.ProjectLists.Where(l => l.WorkspaceId == ws.Id).Select(ProjectList));
            return o;
        }

        // ---- quiz API
        public JObject Quiz(Quiz q, Workspace ws) => new JObject
        {
            ["id"] = q.Id, ["quiz_id"] = q.Id, ["title"] = q.Title, ["description"] = q.Description, ["thumbnail"] = q.Thumbnail ?? "",
            ["duration"] = q.Duration, ["project_id"] = s.ProjectOf(q, ws)?.Id, ["workspace_id"] = ws?.Id,
            ["question_num"] = q.Questions.Count, ["created_at"] = q.CreatedAt, ["updated_at"] = q.UpdatedAt,
        };

        public JObject Answer(QuizAnswer a, QuizQuestion q) => new JObject
        {
            ["id"] = a.Id, ["answer_id"] = a.Id, ["question_id"] = q.Id, ["option"] = a.Option, ["correct"] = a.Correct,
        };

        public JObject Question(QuizQuestion question, Quiz q, Workspace ws, IEnumerable<QuizAnswer> answers) => new JObject
        {
            ["id"] = question.Id, ["question_id"] = question.Id, ["quiz_id"] = q.Id, ["title"] = question.Title,
            ["description"] = question.Description, ["type"] = question.Type, ["asset_id"] = s.AssetIdOf(question, q, ws),
            ["created_at"] = question.CreatedAt, ["updated_at"] = question.UpdatedAt,
            ["answers"] = new JArray(answers.Select(a => Answer(a, question))),
        };

        public JObject Take(QuizTake t) => new JObject
        {
            ["id"] = t.Id, ["take_id"] = t.Id, ["quiz_id"] = t.QuizId, ["user_id"] = t.UserId, ["score"] = t.Score,
            ["correct_question"] = new JArray(t.CorrectQuestionIds), ["fail_question"] = new JArray(t.FailQuestionIds),
            ["reference_id"] = t.ReferenceId, ["start_at"] = t.StartAt, ["finished_at"] = t.FinishedAt,
            ["duration"] = t.Duration, ["times"] = t.Times, ["status"] = 1, ["comment"] = t.Comment,
            ["download_path"] = $"reports/{t.QuizId}/report_{t.Id}.pdf", ["created_at"] = t.CreatedAt,
        };
    }
}
