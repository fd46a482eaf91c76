// Stand-in for the Dravinor backend: a file record; its bytes live in the blob folder under its id.
namespace Dravinor.StandIn.Server
{
    public sealed class StoredFile : Entity
    {
        public string FileName, FileType, OwnerId, Checksum = "";
        public long Size;
        public bool Uploaded, Completed;
    }
}
