// Stand-in for the Dravinor backend: one answer option of a quiz question.
namespace Dravinor.StandIn.Server
{
    public sealed class QuizAnswer : Entity
    {
        public string Option;
        public bool Correct;
    }
}
