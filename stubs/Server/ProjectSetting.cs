// Stand-in for the Dravinor backend: a project setting (name, eye... in Fields) and the asset settings linked to it.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class ProjectSetting : Entity
    {
        public string ProjectId, CreatorId, ThumbnailFileId;
        public readonly List<string> AssetSettingIds = new List<string>();
    }
}
