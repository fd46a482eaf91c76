// Stand-in for the Dravinor backend: an asset setting of an asset in a project (its fields as sent, in Fields).
namespace Dravinor.StandIn.Server
{
    public sealed class AssetSetting : Entity
    {
        public string AssetId, ProjectId, CreatorId, ThumbnailFileId;
    }
}
