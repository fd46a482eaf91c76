// Stand-in for the Dravinor backend: its whole state, in memory (file bytes in the blob folder), with the role rules.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public sealed class Store
    {
        /// <summary>Every request runs under this lock, so handlers need no other care.</summary>
        public readonly object Gate = new object();
        public readonly string BlobDir;
        public readonly ServerConsole Console;
        public TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        /// <summary>Requests received, of any kind.</summary>
        public int RequestCount;

        public readonly List<Account> Accounts = new List<Account>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly List<Workspace> Workspaces = new List<Workspace>();
        public readonly List<Project> Projects = new List<Project>();
        public readonly List<Asset> Assets = new List<Asset>();
        public readonly Dictionary<string, StoredFile> Files = new Dictionary<string, StoredFile>();
        public readonly List<ProjectSetting> ProjectSettings = new List<ProjectSetting>();
        public readonly List<AssetSetting> AssetSettings = new List<AssetSetting>();
        public readonly List<ProjectList> ProjectLists = new List<ProjectList>();
        public readonly List<Quiz> Quizzes = new List<Quiz>();
        public readonly List<QuizTake> Takes = new List<QuizTake>();
        /// <summary>The workspace the service shares with every user: each sign-up joins it as a member.</summary>
        public readonly Workspace Repository = new Workspace { Name = "Digital Cardiac Specimen Repository" };

        public Store(string blobDir, ServerConsole console)
        {
            BlobDir = blobDir;
            Console = console;
            Directory.CreateDirectory(blobDir);
            Workspaces.Add(Repository);
        }

        // ---- ids, times, codes, JSON
        public static string NewId() => Guid.NewGuid().ToString();
        public static string Now() => Stamp(DateTime.UtcNow);
        public static string Stamp(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        public static string Code() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
        public static string Token() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
        public static T ById<T>(IEnumerable<T> items, string id) where T : Entity => id == null ? null : items.FirstOrDefault(e => e.Id == id);

        public static JToken ParseJson(string text)
        {
            using var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
            var token = JToken.ReadFrom(reader);
            while (reader.Read()) { if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("Trailing content after JSON."); }
            return token;
        }

        /// <summary>Fields the client sends as JSON text but reads back as objects.</summary>
        private static readonly string[] Embedded = { "metadata", "eye", "filter_", "submesh" };

        public static JToken Unwrap(string key, JToken value)
        {
            if (Embedded.Contains(key) && value?.Type == JTokenType.String)
            {
                var text = ((string)value).Trim();
                if (text.StartsWith("{"))
                    try { return ParseJson(text); } catch (JsonException) { }
            }
            return value?.DeepClone() ?? JValue.CreateNull();
        }

        /// <summary>Copies the body's fields onto target as sent, except the skipped keys.</summary>
        public static void Merge(JObject target, JObject body, params string[] skip)
        {
            if (body == null) return;
            foreach (var p in body.Properties())
                if (!skip.Contains(p.Name)) target[p.Name] = Unwrap(p.Name, p.Value);
        }

        // ---- accounts and tokens
        public Account AccountByEmail(string email) =>
            string.IsNullOrWhiteSpace(email) ? null : Accounts.FirstOrDefault(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public Account Authenticate(string header)
        {
            if (string.IsNullOrWhiteSpace(header) || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                throw new ApiError(401, "Not authenticated: an Authorization: Bearer token is required.");
            var token = header.Substring(7).Trim();
            if (!Sessions.TryGetValue(token, out var session) || ById(Accounts, session.UserId) is not Account account)
                throw new ApiError(401, "Invalid access token.");
            if (session.ExpiresAt <= DateTime.UtcNow)
            {
                Sessions.Remove(token);
                throw new ApiError(401, "Access token has expired.");
            }
            return account;
        }

        // ---- files
        public static string TypeOf(string fileName)
        {
            var ext = Path.GetExtension(fileName ?? "").TrimStart('.').ToLowerInvariant();
            return ext.Length > 0 ? ext : "thumbnail";
        }

        public StoredFile NewFile(string ownerId, string fileName)
        {
            var f = new StoredFile { OwnerId = ownerId, FileName = fileName, FileType = TypeOf(fileName) };
            Files[f.Id] = f;
            return f;
        }

        public StoredFile FileRef(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return Files.TryGetValue(id, out var f) ? f : throw new ApiError(404, $"File {id} not found.");
        }

        public string BlobPath(StoredFile f) => Path.Combine(BlobDir, f.Id);

        public void WriteBlob(StoredFile f, byte[] data)
        {
            File.WriteAllBytes(BlobPath(f), data);
            f.Size = data.LongLength;
            f.Checksum = Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();
            f.Uploaded = true;
            f.Touch();
        }

        // ---- roles and visibility
        public static bool IsAdmin(Workspace ws, string userId) => ws.RoleOf(userId) is "owner" or "admin";
        public static bool Sees(Workspace ws, Project p) => p.WorkspaceId == ws.Id || ws.SharedProjectIds.Contains(p.Id);
        public IEnumerable<Project> ProjectsIn(Workspace ws) => Projects.Where(p => Sees(ws, p));
        public bool Sees(Workspace ws, Asset a) => a.WorkspaceId == ws.Id || ProjectsIn(ws).Any(p => p.AssetIds.Contains(a.Id));
        public IEnumerable<Asset> AssetsIn(Workspace ws) => Assets.Where(a => Sees(ws, a));
        /// <summary>A project shared into the workspace at "read" access is changed only by its owner or creator.</summary>
        public static bool CanEdit(Workspace ws, Project p, string userId) =>
            IsAdmin(ws, userId) && ws.SharedProjectAccess.GetValueOrDefault(p.Id) != "read" || p.OwnerId == userId || p.CreatorId == userId;
        public bool CanEdit(Workspace ws, Asset a, string userId) =>
            IsAdmin(ws, userId) || a.CreatorId == userId || ProjectsIn(ws).Any(p => p.AssetIds.Contains(a.Id) && CanEdit(ws, p, userId));

        // ---- deletions, with everything that hangs on them
        public void DeleteAssetSetting(AssetSetting s)
        {
            AssetSettings.Remove(s);
            foreach (var ps in ProjectSettings) ps.AssetSettingIds.Remove(s.Id);
        }

        public void RemoveAssetFromProject(Project p, string assetId)
        {
            p.AssetIds.Remove(assetId);
            foreach (var s in AssetSettings.Where(s => s.ProjectId == p.Id && s.AssetId == assetId).ToList()) DeleteAssetSetting(s);
        }

        public void DeleteAsset(Asset a)
        {
            foreach (var p in Projects) RemoveAssetFromProject(p, a.Id);
            Assets.Remove(a);
        }

        public void DeleteProject(Project p)
        {
            foreach (var s in AssetSettings.Where(s => s.ProjectId == p.Id).ToList()) DeleteAssetSetting(s);
            ProjectSettings.RemoveAll(s => s.ProjectId == p.Id);
            foreach (var ws in Workspaces) ws.SharedProjectIds.Remove(p.Id);
            foreach (var l in ProjectLists) l.ProjectIds.Remove(p.Id);
            Projects.Remove(p);
        }

        public void DeleteWorkspace(Workspace ws)
        {
            foreach (var p in Projects.Where(p => p.WorkspaceId == ws.Id).ToList()) DeleteProject(p);
            foreach (var a in Assets.Where(a => a.WorkspaceId == ws.Id).ToList()) DeleteAsset(a);
            ProjectLists.RemoveAll(l => l.WorkspaceId == ws.Id);
            Workspaces.Remove(ws);
        }

        // ---- quizzes: the workspace and project they name are resolved when asked
        public static bool Matches(Quiz q, Workspace ws) =>
            q.WorkspaceRef == "*" || q.WorkspaceRef == ws.Id || string.Equals(q.WorkspaceRef, ws.Name, StringComparison.OrdinalIgnoreCase);

        public Project ProjectOf(Quiz q, Workspace ws) =>
            ws == null || string.IsNullOrEmpty(q.ProjectRef) ? null
            : ProjectsIn(ws).FirstOrDefault(p => p.Id == q.ProjectRef)
              ?? ProjectsIn(ws).FirstOrDefault(p => string.Equals((string)p.Fields["name"], q.ProjectRef, StringComparison.OrdinalIgnoreCase));

        /// <summary>The question's asset by id or name within the quiz's project (else the workspace); with none named, the project's first asset.</summary>
        public string AssetIdOf(QuizQuestion question, Quiz q, Workspace ws)
        {
            var project = ProjectOf(q, ws);
            var pool = project != null ? project.AssetIds.Select(id => ById(Assets, id)).Where(a => a != null).ToList()
                     : ws != null ? AssetsIn(ws).ToList() : new List<Asset>();
            if (string.IsNullOrEmpty(question.AssetRef)) return pool.FirstOrDefault()?.Id;
            return (pool.FirstOrDefault(a => a.Id == question.AssetRef)
                    ?? pool.FirstOrDefault(a => string.Equals((string)a.Fields["name"], question.AssetRef, StringComparison.OrdinalIgnoreCase)))?.Id;
        }

        /// <summary>The first workspace of the user that the quiz belongs to, or null when the user may not see it.</summary>
        public Workspace WorkspaceOf(Quiz q, string userId) =>
            Workspaces.FirstOrDefault(ws => ws.RoleOf(userId) != null && Matches(q, ws));
    }
}
