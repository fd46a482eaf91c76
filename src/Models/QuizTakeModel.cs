/*
 * Holds one quiz take: its score, correct and failed question ids, timing and status. A take is
 * built by Newtonsoft from JSON or from a quiz service JObject, and WebRequest coroutines fetch
 * more data for it. DownloadReport asks the trial API for a report and writes its bytes into the
 * user's Downloads folder, at the path GetReportPath gives. It may first fill DownloadPath from
 * the reply's file name. GetTakeDetail rebuilds userAnswers as QuizQuestionModel items with their
 * QuizAnswerModel answers, and both coroutines report through UpdateLoadStatus, moving from
 * Loading to LoadedFromServer or Failed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using IO = Dravinor.IO;

namespace Dravinor.Models
{
    public class QuizTakeModel : Model
    {
        //variables
        [JsonProperty("id")] public string ID { get; private set; }
        [JsonProperty("quiz_id")] public string QuizID { get; private set; }
        [JsonProperty("download_path")] public string DownloadPath { get; private set; }

        /// <summary>
        /// Score and Status start at -1, and the JObject constructor passes that -1 as the third
        /// argument of GetField when it reads "score" and "status".
        /// </summary>
        [JsonProperty("score")] public int Score { get; private set; } = -1;
        [JsonProperty("correct_question")] public List<string> CorrectQuestion { get; private set; } = new List<string>();
        [JsonProperty("fail_question")] public List<string> FailQuestion { get; private set; } = new List<string>();
        [JsonProperty("finished_at")] public string FinishedAt { get; private set; }
        [JsonProperty("start_at")] public string StartAt { get; private set; }
        [JsonProperty("reference_id")] public string ReferenceID { get; private set; }

        [JsonProperty("status")] public int Status { get; private set; } = -1;

        /// <summary>
        /// Has no JsonProperty name of its own; only GetTakeDetail clears and refills it.
        /// </summary>
        public List<QuizQuestionModel> userAnswers = new List<QuizQuestionModel>();

        /// <summary>
        /// Assigns each argument as given, so a list missing from the JSON arrives here as null
        /// instead of the empty list the JObject constructor uses. The base is called without an
        /// id.
        /// </summary>
        [JsonConstructor]
        public QuizTakeModel(int score, List<string> correct_question, List<string> fail_question, string id,
        string finishedAt,
         string startAt, int status, string quiz_id, string download_path, string reference_id) : base() // json constructor
        {
            this.Score = score;
            this.CorrectQuestion = correct_question;
            this.FailQuestion = fail_question;
            this.ID = id;
            this.FinishedAt = finishedAt;
            this.StartAt = startAt;
            this.Status = status;
            this.QuizID = quiz_id;
            this.DownloadPath = download_path;
            this.ReferenceID = reference_id;


        }

        public QuizTakeModel()
        {

        }

        /// <summary>
        /// A take as the quiz service sends it: an item of the history, or the reply to a submit,
        /// which may carry the take under "data".
        /// </summary>
        public QuizTakeModel(JObject take) : base((take.GetField<JObject>("data") ?? take).SearchField<string>("id", "take_id"))
        {
            // The object unwrapped in the base call is not kept, so "data" is unwrapped again here
            // and every field is read from the same object the id came from. For example, the
            // reply {"data": {"id": "t1", "score": 8}} gives ID "t1" and Score 8.
            take = take.GetField<JObject>("data") ?? take;
            // Id is the value the base constructor took from "id" or "take_id".
            ID = Id;
            QuizID = take.GetField<string>("quiz_id");
            DownloadPath = take.GetField<string>("download_path");
            Score = take.GetField("score", true, Score);
            // With this constructor, missing lists become empty lists, so CorrectQuestion and
            // FailQuestion can be iterated without null checks.
            CorrectQuestion = take.GetField<List<string>>("correct_question") ?? new List<string>();
            FailQuestion = take.GetField<List<string>>("fail_question") ?? new List<string>();
            FinishedAt = take.GetField<string>("finished_at");
            StartAt = take.GetField<string>("start_at");
            ReferenceID = take.GetField<string>("reference_id");
            Status = take.GetField("status", true, Status);
        }

        /// <summary>
        /// Requests the report for this take and quiz. On success the reply's "data" holds the file
        /// content and "file_name" holds the server's name for it.
        /// </summary>
        public IEnumerator DownloadReport()
        {
            this.UpdateLoadStatus(LoadStatus.Loading);

            WebRequest webRequest = new WebRequest(QuizApi.Trial.DownloadReport, null,
                new Dictionary<string, object>() {
                {"take_id", this.ID },
                { "quiz_id", this.QuizID } } );
            yield return webRequest.Send();

            if (webRequest.Status == TaskStatus.Successful)
            {
                var jObject = webRequest.GetResult<JObject>();
                //get report data
                var reportData = jObject["data"];
                var reportName = jObject["file_name"];

                // The report is written under the take's download_path name, the one
                // GetReportPath looks for, so the open and view buttons find it, also once the
                // history is reloaded. A take without one keeps the server's file name.
                if (string.IsNullOrEmpty(this.DownloadPath))
                    this.DownloadPath = (string)reportName;
                // GetFileName drops any directory part, so "reports/take_12.pdf" is written as
                // Downloads/take_12.pdf, matching what GetReportPath builds.
                string fileName = global::System.IO.Path.GetFileName(this.DownloadPath);
                // An empty name (no download_path and no file_name) or a bare "." or ".." would
                // make GetReportPath point at a folder, so the take is marked Failed and nothing
                // is written.
                if (string.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
                {
                    this.UpdateLoadStatus(LoadStatus.Failed);
                    Logger.LogError($"Invalid report file name for take: {this.ID}.");
                    yield break;
                }

                // Newtonsoft reads a base64 string token as a byte array.
                byte[] fileData = reportData.ToObject<byte[]>();
                IO.File.Write(GetReportPath(), fileData);
                this.UpdateLoadStatus(LoadStatus.LoadedFromServer);
                // Registers a change because DownloadPath may have just been set from the reply.
                this.RegisterChange();
            }
            else
            {
                this.UpdateLoadStatus(LoadStatus.Failed);
                Logger.LogError($"Failed to load data for user takes by quizId: {this.ID}.");
            }
        }

        /// <summary>
        /// Where DownloadReport writes this take's report: Downloads/ and the file name of its
        /// download_path.
        /// </summary>
        public string GetReportPath()
        {
            // A null DownloadPath gives an empty name, so the result is the Downloads folder
            // itself; DownloadReport rejects that case before writing.
            return IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads",
                global::System.IO.Path.GetFileName(this.DownloadPath ?? ""));
        }

        /// <summary>
        /// Replaces userAnswers with the take's answered questions. The tracker receives the
        /// request progress and, on failure, the error.
        /// </summary>
        public IEnumerator GetTakeDetail(ProgressTracker progressTracker)
        {
            this.UpdateLoadStatus(LoadStatus.Loading);
            WebRequest webRequest = new WebRequest(QuizApi.Trial.GetDetails, null,
                new Dictionary<string, object>() { {"take_id", this.ID } } );
            yield return webRequest.Send(progressTracker);
            if (webRequest.Status == TaskStatus.Successful)
            {
                JObject result = webRequest.GetResult<JObject>();
                // The list is cleared only after a successful reply, so a failed request keeps the
                // earlier answers and a repeated call does not duplicate them.
                this.userAnswers.Clear();
                foreach (JToken data in result["data"])
                {
                    var newQuizQuestion = new QuizQuestionModel(data as JObject);
                    // Each question element must carry an "answers" array, and its items are added
                    // to the question in reply order.
                    foreach (JToken answer in data["answers"])
                    {
                        QuizAnswerModel newAnswer = new QuizAnswerModel(answer as JObject);
                        newQuizQuestion.Answers.Add(newAnswer);
                    }
                    this.userAnswers.Add(newQuizQuestion);
                }

                this.UpdateLoadStatus(LoadStatus.LoadedFromServer);
            }
            else
            {
                this.UpdateLoadStatus(LoadStatus.Failed);
                progressTracker.RecordError($"Failed to load data for user takes by quizId: {this.ID}.");
            }
        }

        public override void LoadFromCache()
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask UpdateToServerTask()
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask UploadToServerTask()
        {
            throw new NotImplementedException();
        }

        public override CoroutineTask LoadFromServer()
        {
            throw new NotImplementedException();
        }
    }
}
