// Stand-in for the Dravinor backend: a quiz loaded from the --quizzes file; workspace and project are names or ids, resolved when asked.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class Quiz : Entity
    {
        public string WorkspaceRef, ProjectRef, Title, Description, Thumbnail = "";
        public int Duration;
        public readonly List<QuizQuestion> Questions = new List<QuizQuestion>();
    }
}
