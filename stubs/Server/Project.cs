// Stand-in for the Dravinor backend: a project (name, notes, flags... in Fields), its assets and views.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class Project : Entity
    {
        public string WorkspaceId, OwnerId, CreatorId, ThumbnailFileId, DefaultProjectSettingId, SharedToken;
        public int ViewCount;
        public readonly HashSet<string> ViewerIds = new HashSet<string>();
        public readonly List<string> AssetIds = new List<string>();
    }
}
