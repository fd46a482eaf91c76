using Task = Dravinor.Tasks.CoroutineTask;
using static Dravinor.Tasks.Extensions; 
using Newtonsoft.Json;
using System.Collections.Generic;
namespace Dravinor.Models
{
    /// <summary>
    /// One quiz question linked to an asset, with its list of answers.
    /// </summary>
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
        /// Not part of the JSON. The caller sets it, so it stays at 0 until assigned.
        /// </summary>
        public int Index { get; set; }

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
            // The list is stored as given, so it is null when the payload has no answers.
            Answers = answers;
        }

        public QuizQuestionModel() : base()
        {
        }
    }
}
