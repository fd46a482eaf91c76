// Stand-in for the Dravinor backend: a workspace, its members with their roles and the projects shared into it.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class Workspace : Entity
    {
        public string Name, ThumbnailFileId;
        /// <summary>user id → "owner" | "admin" | "member", in the order they joined.</summary>
        public readonly List<KeyValuePair<string, string>> Members = new List<KeyValuePair<string, string>>();
        public readonly List<string> SharedProjectIds = new List<string>();
        /// <summary>shared project id → the access it was shared at, "read" or "write".</summary>
        public readonly Dictionary<string, string> SharedProjectAccess = new Dictionary<string, string>();

        public string RoleOf(string userId)
        {
            foreach (var m in Members) if (m.Key == userId) return m.Value;
            return null;
        }

        public void SetRole(string userId, string role)
        {
            int i = Members.FindIndex(m => m.Key == userId);
            if (role == null) { if (i >= 0) Members.RemoveAt(i); }
            else if (i >= 0) Members[i] = new KeyValuePair<string, string>(userId, role);
            else Members.Add(new KeyValuePair<string, string>(userId, role));
        }
    }
}
