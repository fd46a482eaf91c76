// Stand-in for the Dravinor backend: a quiz question; its asset is a name or id within the quiz's project.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class QuizQuestion : Entity
    {
        public string Title, Description, Type = "single", AssetRef;
        public readonly List<QuizAnswer> Answers = new List<QuizAnswer>();
    }
}
