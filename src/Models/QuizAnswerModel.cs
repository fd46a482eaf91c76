/*
 * Holds one answer option of a quiz question, read from a JSON object or from the cache. It never
 * contacts the server, so every server task it returns has already succeeded.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dravinor.Tasks;
using Task = Dravinor.Tasks.CoroutineTask;
namespace Dravinor.Models
{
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

        /// <summary>
        /// An answer option as the quiz service sends it inside a question.
        /// </summary>
        public QuizAnswerModel(JObject answer) : base(answer.SearchField<string>("id", "answer_id"))
        {
            // ID mirrors the id the base took from whichever of "id" or "answer_id" the object
            // holds.
            ID = Id;
            Option = answer.GetField<string>("option");
            Correct = answer.GetField<bool>("correct");
        }

        /// <summary>
        /// Answers come with their question; there is no request of their own.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return new SuccessfulEmptyTask();
        }

        public override void LoadFromCache()
        {
            // When nothing is cached, the status becomes Failed and the current fields keep their
            // values.
            var cachedAnswer = ReadFromCache<QuizAnswerModel>();
            if (cachedAnswer == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            ID = cachedAnswer.ID;
            Option = cachedAnswer.Option;
            Correct = cachedAnswer.Correct;
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Answers are not sent anywhere, so updating and uploading both report success at once.
        /// </summary>
        public override CoroutineTask UpdateToServerTask()
        {
            return new SuccessfulEmptyTask();
        }

        public override CoroutineTask UploadToServerTask()
        {
            return new SuccessfulEmptyTask();
        }
    }
}
