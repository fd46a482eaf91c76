// Stand-in for the Dravinor backend: a collection ("project list", e.g. a curriculum) of a workspace.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class ProjectList : Entity
    {
        public string WorkspaceId, CreatorId, Name, Description, ListType = "curriculum";
        public readonly List<string> ProjectIds = new List<string>();
    }
}
