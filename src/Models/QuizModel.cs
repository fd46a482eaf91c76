/*
 * Describes one quiz as the quiz service lists it and carries state used while the quiz is taken:
 * the user's past attempts and a countdown. Fields arrive through the data-taking constructors or
 * LoadFromCache, and each of these sets durationTimeout to Duration. LoadFromServer fetches only
 * the trial history into userTakes. ResetTimer and StartTimer share durationTimeout, so a timer
 * started without a reset continues from where the last one stopped.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Task = Dravinor.Tasks.CoroutineTask;
using static Dravinor.Tasks.Extensions;
using Newtonsoft.Json;
using Dravinor.Base;
using Dravinor.Collections;
using Dravinor.Data;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.UIElements;
using static Dravinor.Tasks.CoroutineTask;
using TaskStatus = Dravinor.Tasks.TaskStatus;
namespace Dravinor.Models
{
    public class QuizModel : Model
    {
        [JsonProperty("title")]
        public string Title { get; private set; }
        [JsonProperty("description")]
        public string Description { get; private set; }
        [JsonProperty("thumbnail")]
        public string Thumbnail { get; private set; }
        [JsonProperty("duration")]
        public int Duration { get; private set; }
        [JsonProperty("project_id")]
        public string ProjectID { get; private set; }
        [JsonProperty("workspace_id")]
        public string WorkspaceID { get; private set; }
        [JsonProperty("question_num")]
        public string QuestionNum { get; private set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; private set; }
        [JsonProperty("updated_at")]
        public string UpdatedAt { get; private set; }
        public ProjectModel project
        {
            get
            {
                // Looks the project up in the current workspace each time it is read and gives
                // null when ProjectID is not found there.
                ProjectModel project = AppSession.CurrentWorkspace.GetProjectById(ProjectID);
                if(project != null) return project;
                return null;
            }
        }
        public SelectionList<AssetModel> AssetList { get; private set; } = new();

        /// <summary>
        /// Replaced as a whole by LoadTrialHistory on success and left as it is on failure.
        /// </summary>
        public List<QuizTakeModel> userTakes = new List<QuizTakeModel>();
        /// <summary>
        /// Seconds left on the countdown, counted down by StartTimer.
        /// </summary>
        public int durationTimeout;

        [JsonConstructor]
        public QuizModel(string title,string description,string thumbnail,int duration, string id, string project_id, string workspace_id, string created_at, string updated_at, string questionNum) : base()
        {
            Title = title;
            Description = description;
            QuestionNum = questionNum;
            Thumbnail = thumbnail;
            Duration = duration;
            // Sets the base Id directly, because base() receives no id.
            Id = id;
            ProjectID = project_id;
            CreatedAt = created_at;
            UpdatedAt = updated_at;
            WorkspaceID = workspace_id;
            durationTimeout = Duration;
        }

        public QuizModel() : base()
        {
        }

        /// <summary>
        /// A quiz as the quiz service lists it (GET quiz).
        /// </summary>
        public QuizModel(JObject quiz) : base(quiz.SearchField<string>("id", "quiz_id"))
        {
            Title = quiz.GetField<string>("title");
            Description = quiz.GetField<string>("description");
            Thumbnail = quiz.GetField<string>("thumbnail");
            Duration = quiz.GetField<int>("duration");
            ProjectID = quiz.GetField<string>("project_id");
            WorkspaceID = quiz.GetField<string>("workspace_id");
            QuestionNum = quiz.GetField<string>("question_num");
            CreatedAt = quiz.GetField<string>("created_at");
            UpdatedAt = quiz.GetField<string>("updated_at");
            durationTimeout = Duration;
        }

        /// <summary>
        /// Fetches the user's attempts for this quiz by quiz_id and rebuilds userTakes from the
        /// "data" array.
        /// </summary>
        public IEnumerator LoadTrialHistory(ProgressTracker progressTracker = null)
        {
            // Without a tracker, a local one is used, so an error recorded on failure reaches no
            // caller.
            if(progressTracker == null) progressTracker = new ProgressTracker();
            UpdateLoadStatus(LoadStatus.Loading);

            WebRequest webRequest
                = new WebRequest(QuizApi.Quiz.GetTrialHistory
                    , queryParameters: new Dictionary<string, object>
                    {
                        { "quiz_id", Id }
                    });

            yield return webRequest.Send(progressTracker);

            if(webRequest.Status == TaskStatus.Successful)
            {
                JObject data_queried = webRequest.GetResult<JObject>();
                // The list is cleared only after a successful response, so a failed load keeps the
                // earlier attempts.
                userTakes.Clear();
                foreach (var assetToken in data_queried["data"])
                {
                    // Each element of "data" must be a JSON object; any other token makes this
                    // cast throw.
                    var jsonData = (JObject)assetToken;
                    var questionData = new QuizTakeModel(jsonData);
                    userTakes.Add(questionData);
                }
                Logger.LogDebug("Load userTakes Data: " + userTakes.Count);  
                UpdateLoadStatus(LoadStatus.LoadedFromServer);
                
                RegisterChange();
            }
            else
            {
                UpdateLoadStatus(LoadStatus.Failed);
                progressTracker.RecordError("Failed to load data for user takes by quizId: " + Id + ".");
            }
        }

        public void ResetTimer()
        {
            durationTimeout = Duration;
        }
        
        /// <summary>
        /// Counts down once per second from the current durationTimeout. Example: starting at 3,
        /// the callback receives 2, 1 and 0, and the coroutine ends one second after the 0. A value
        /// of 0 or below ends it at once with no callback.
        /// </summary>
        public IEnumerator StartTimer(Action<int> onCallback)
        {
            while(durationTimeout > 0)
            {
                durationTimeout--;
                // onCallback must not be null, because it is invoked on every tick.
                onCallback.Invoke(durationTimeout);                
                Logger.LogDebug("timer runing: " + durationTimeout.ToString());
                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// The quiz itself comes with the quiz list; what is loaded per quiz is the user's history.
        /// </summary>
        public override CoroutineTask LoadFromServer()
        {
            return LoadTrialHistory().AsSequentialTask("Loading quiz history");
        }

        /// <summary>
        /// Restores the quiz fields and the countdown. userTakes is not restored from the cache.
        /// </summary>
        public override void LoadFromCache()
        {
            var cachedQuiz = ReadFromCache<QuizModel>();
            if (cachedQuiz == null)
            {
                UpdateLoadStatus(LoadStatus.Failed);
                return;
            }
            Title = cachedQuiz.Title;
            Description = cachedQuiz.Description;
            Thumbnail = cachedQuiz.Thumbnail;
            Duration = cachedQuiz.Duration;
            ProjectID = cachedQuiz.ProjectID;
            WorkspaceID = cachedQuiz.WorkspaceID;
            QuestionNum = cachedQuiz.QuestionNum;
            CreatedAt = cachedQuiz.CreatedAt;
            UpdatedAt = cachedQuiz.UpdatedAt;
            durationTimeout = Duration;
            UpdateLoadStatus(LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Quizzes are written outside the app, so there is nothing to send.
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
