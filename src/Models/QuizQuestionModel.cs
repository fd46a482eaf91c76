/*
 * Holds one quiz question and its answer options, built from a JSON object, from serialized data
 * or from the cache. It never contacts the server, so its update and upload tasks succeed at once.
 */
using Task = Dravinor.Tasks.CoroutineTask;
using static Dravinor.Tasks.Extensions; 
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Tasks;
namespace Dravinor.Models
{
    public class QuizQuestionModel : Model
    {
        [JsonProperty("title")]
        public string Title { get; private set; }
        [JsonProperty("description")]
        public string Description { get; private set; }

        [JsonProperty("asset_id")]
        public string AssetId { get; private set; }

        [JsonProperty("type")]
        public string Type { get; private set; }
        [JsonProperty("id")]
        public string ID { get; private set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; private set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; private set; }
        [JsonProperty("answers")]
        public List<QuizAnswerModel> Answers { get; private set; }

        /// <summary>
        /// None of the constructors or LoadFromCache sets this position, so it stays 0 until a
        /// caller assigns it.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// answers is stored as given and may be null here, unlike on the other paths.
        /// </summary>
        [JsonConstructor]
        public QuizQuestionModel(string title, string description, string id, string type,string asset_id, string created_at, string updated_at,List<QuizAnswerModel> answers) : base()
        {
            Title = title;
            Description = description;
            Type = type;
            AssetId = asset_id;
            ID = id;
            CreatedAt = created_at;
            UpdatedAt = updated_at;
            Answers = answers;
        }

        public QuizQuestionModel() : base()
        {
        }

        /// <summary>
        /// A question as the quiz service sends it, with its answer options; Answers is never
        /// null, so callers may add to it.
        /// </summary>
        public QuizQuestionModel(JObject question) : base(question.SearchField<string>("id", "question_id"))
        {
            // ID mirrors the id the base took from whichever of "id" or "question_id" the object
            // holds.
            ID = Id;
            Title = question.GetField<string>("title");
            Description = question.GetField<string>("description");
            Type = question.GetField<string>("type");
            AssetId = question.GetField<string>("asset_id");
            CreatedAt = question.GetField<string>("created_at");
            UpdatedAt = question.GetField<string>("updated_at");
            // Each answer object becomes a QuizAnswerModel, and a missing "answers" field gives an
            // empty list.
            Answers = question.GetField<List<JObject>>("answers")?.Select(answer => new QuizAnswerModel(answer)).ToList()
                      ?? new List<QuizAnswerModel>();
        }

        /// <summary>
        /// Questions come with their quiz (AssessmentModel.LoadQuestion); there is no request of
        /// their own.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return new SuccessfulEmptyTask();
        }

        public override void LoadFromCache()
        {
            var cachedQuestion = ReadFromCache<QuizQuestionModel>();
            if (cachedQuestion == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            ID = cachedQuestion.ID;
            Title = cachedQuestion.Title;
            Description = cachedQuestion.Description;
            Type = cachedQuestion.Type;
            AssetId = cachedQuestion.AssetId;
            CreatedAt = cachedQuestion.CreatedAt;
            UpdatedAt = cachedQuestion.UpdatedAt;
            // A cached entry without answers still leaves Answers as an empty list, not null.
            Answers = cachedQuestion.Answers ?? new List<QuizAnswerModel>();
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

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
