// Stand-in for the Dravinor backend: an asset of a workspace (name, subtype, metadata, voxel sizes... in Fields) and its files.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class Asset : Entity
    {
        public string WorkspaceId, CreatorId, ThumbnailFileId;
        /// <summary>1 = Volumetric, 2 = Surface, 3 = Multimedia.</summary>
        public int TypeId;
        public readonly List<string> FileIds = new List<string>();
    }
}
