// Stand-in for the Dravinor backend: one attempt at a quiz, scored from its answers.
using System.Collections.Generic;

namespace Dravinor.StandIn.Server
{
    public sealed class QuizTake : Entity
    {
        public string QuizId, UserId, ReferenceId, StartAt, FinishedAt, Comment;
        public int Score, Duration, Times;
        public readonly List<string> CorrectQuestionIds = new List<string>();
        public readonly List<string> FailQuestionIds = new List<string>();
        /// <summary>question id → the answer ids chosen, in the order the questions were sent.</summary>
        public readonly List<KeyValuePair<string, List<string>>> Answers = new List<KeyValuePair<string, List<string>>>();
    }
}
