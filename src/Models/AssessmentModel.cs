/*
 * Holds the quiz-taking state for the current user: the workspace's quiz list, the selected quiz,
 * that quiz's questions with a cursor into them, and the server's record of a submitted take. Each
 * coroutine sends a WebRequest and swaps the reply into these fields. It moves LoadStatus through
 * Loading to LoadedFromServer or Failed and calls RegisterChange so observers refresh.
 * LoadQuestion and SubmitAnswer both send activeQuiz.Id, so SetActiveQuiz has to run before them.
 * NextQuestion and PrevQuestion then walk the loaded questions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Networking;
using Dravinor.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using TaskStatus = Dravinor.Tasks.TaskStatus;

namespace Dravinor.Models
{
    public class AssessmentModel : Model
    {
        
        /// <summary>
        /// Cursor into questions. LoadQuestion, NextQuestion and PrevQuestion keep activeQuestion
        /// equal to questions[questionIndex] whenever the list is non-empty.
        /// </summary>
        public int                    questionIndex = 0;
        public QuizModel              activeQuiz    = new QuizModel();
        public LoadStatus             loadStatus;
        public QuizTakeModel          userTake;
        public List<QuizModel>        quizzes       = new List<QuizModel>();
        public List<QuizQuestionModel>  questions     = new List<QuizQuestionModel>();
        public QuizQuestionModel      activeQuestion= new QuizQuestionModel();
        /// <summary>
        /// Id of the workspace whose quizzes are currently in quizzes. An empty string means
        /// nothing is cached, so the next LoadQuizzesAPI call fetches.
        /// </summary>
        public string loadedQuizByWorkspaceID       = "";

        /// <summary>
        /// With 3 questions and questionIndex 2, 2 + 1 &lt; 3 is false, so there is no next
        /// question.
        /// </summary>
        public bool hasNext =>  questionIndex + 1 < questions.Count;
        public bool hasPrev => questionIndex - 1 >= 0;

        public void SetActiveQuiz(QuizModel quiz)
        {
            // Only the selection changes; questions and userTake keep their contents until
            // LoadQuestion or Reset runs.
            this.activeQuiz = quiz;
            RegisterChange();
        }
        /// <summary>
        /// Clears the take and questions and sets questionIndex back to 0, but leaves activeQuiz.
        /// </summary>
        public void Reset()
        {
            userTake = null;
            questionIndex = 0;
            this.questions = new List<QuizQuestionModel>();
            this.activeQuestion =  new QuizQuestionModel();
        }

        public IEnumerator LoadQuizzesAPI(ProgressTracker progressTracker)
        {
            // The request is skipped when the list already belongs to the active workspace, so a
            // workspace switch is what triggers a reload.
            if (loadedQuizByWorkspaceID != AppSession.CurrentUser.ActiveWorkspace.Id)
            {
                UpdateLoadStatus(LoadStatus.Loading);

                // The id is recorded before the request is sent, so a second call made while this
                // one waits takes the skip path.
                loadedQuizByWorkspaceID = AppSession.CurrentUser.ActiveWorkspace.Id;
                WebRequest webRequest = new WebRequest(
                    QuizApi.Workspace.ListQuizzes, queryParameters:
                    new Dictionary<string, object>()
                    {
                        { "workspace_id", AppSession.CurrentUser.ActiveWorkspace.Id }
                    });

                yield return webRequest.Send(new ProgressTracker());

                if (webRequest.Status == TaskStatus.Successful)
                {
                    var data = webRequest.GetResult<JObject>();
                    // The list is cleared first, so the server reply replaces the old quizzes
                    // rather than being appended to them.
                    quizzes.Clear();
                    foreach (var quiz in data["data"])
                    {
                        var quizModel = new QuizModel((JObject) quiz);
                        quizzes.Add(quizModel);
                    }

                    Logger.LogDebug("Load Quizzes Data: " + quizzes.Count);
                    UpdateLoadStatus(LoadStatus.LoadedFromServer);
                    RegisterChange();

                }
                else
                {
                    UpdateLoadStatus(LoadStatus.Failed);
                    // The id is cleared so the next call retries instead of treating the failed
                    // workspace as cached.
                    loadedQuizByWorkspaceID = "";
                    progressTracker.RecordError(
                        "Failed to load data for workspace " + activeQuiz.ProjectID + ".");
                }
            }
        }
        
        
        public IEnumerator LoadQuestion()
        {
            UpdateLoadStatus(LoadStatus.Loading);
            WebRequest webRequest = new WebRequest(
                QuizApi.Question.GetChoices, queryParameters:
                new Dictionary<string, object>()
                {
                    { "quiz_id", activeQuiz.Id }
                });

            yield return webRequest.Send();

            if (webRequest.Status == TaskStatus.Successful)
            {
                
                Logger.LogDebug("Load Question successfully: ");
                
                JObject data = webRequest.GetResult<JObject>();
                questions.Clear();
                // Select pairs each question with its position, so a question's Index equals its
                // place in the questions list.
                foreach (var (question, i) in
                    data["data"].Select((question, i) => (question, i)))
                {
                    var questionModel = new QuizQuestionModel((JObject) question);
                    questionModel.Index = i;
                    questions.Add(questionModel);
                }
                // A fresh load always starts at the first question, whatever the previous cursor
                // was.
                questionIndex = 0;
                // An empty data array leaves an empty active question.
                activeQuestion = questions.Count > 0 ? questions[0] : new QuizQuestionModel();
                Logger.LogDebug("Load Question Data: " + questions.Count + activeQuestion);
                UpdateLoadStatus(LoadStatus.LoadedFromServer);
                RegisterChange();
            }
            else
            {
                UpdateLoadStatus(LoadStatus.Failed);
            }
        }
        
        public IEnumerator SubmitAnswer(SubmitAnswerPayload payload)
        {
            
            UpdateLoadStatus(LoadStatus.Loading);
            // Serializing and then deserializing without a type turns the payload into a generic
            // JSON object shaped by its JSON attributes. That object is sent as the request body,
            // with quiz_id as a query parameter.
            var data = JsonConvert.SerializeObject(payload);

                WebRequest webRequest = new WebRequest(
                QuizApi.Trial.SubmitAnswers, JsonConvert.DeserializeObject(data),
                new Dictionary<string, object>()
                {
                    { "quiz_id", activeQuiz.Id }
                });

            yield return webRequest.Send();

            // After a failed submit the load status is Failed and userTake keeps its previous value.
            if (webRequest.Status == TaskStatus.Successful)
            {
                Logger.LogDebug("Submit Question successfully: ", this);
                JObject retdata= webRequest.GetResult<JObject>();

                UpdateLoadStatus(LoadStatus.LoadedFromServer);
                // The server's reply becomes the new take, replacing any earlier one.
                var quiztakemodel = new QuizTakeModel(retdata);
                userTake = quiztakemodel;
                RegisterChange();
            }
            else
            {
                UpdateLoadStatus(LoadStatus.Failed);
            }
                     
        }
        
            
        public void NextQuestion()
        {
            // On the last question this returns without change, so questionIndex never passes the
            // end of the list.
            if(!hasNext) return;
            questionIndex += 1;
            activeQuestion = questions[questionIndex];
            RegisterChange();
        }

        public void PrevQuestion()
        {
            // At index 0 hasPrev is false, so the cursor never goes negative.
            if(!hasPrev) return;
            
            questionIndex -= 1;
            activeQuestion = questions[questionIndex];
            RegisterChange();
        }
        
        public override CoroutineTask LoadFromServer()
        {
            return null;
        }

        public override void LoadFromCache()
        {
        }

        public override CoroutineTask UpdateToServerTask()
        {
            return null;
        }

        public override CoroutineTask UploadToServerTask()
        {
            return null;
        }
    }
}
