using Newtonsoft.Json;
using Dravinor.Tasks;
using Task = Dravinor.Tasks.CoroutineTask;
namespace Dravinor.Models
{
    /// <summary>
    /// One answer option of a quiz question, with a flag for whether it is correct.
    /// </summary>
    public class QuizAnswerModel : Model
    {
        [JsonProperty("option")]
        public string Option { get; private set; }
        [JsonProperty("correct")]
        public bool Correct { get; private set; }
        [JsonProperty("id")]
        public string ID { get; private set; }
        [JsonConstructor]
        public QuizAnswerModel(bool correct, string id, string option) : base()
        {
            Correct = correct;
            ID = id;
            Option = option;
        }

        public QuizAnswerModel() : base()
        {
        }
    }
}
