/*
 * Runs the screen where a user takes an assessment quiz. Init takes the active assessment and quiz
 * from AppSession and resets the quiz timer. It loads the current question and starts the
 * countdown only after that load finishes. It then loads every asset in the quiz's project and
 * indexes three UI documents by their root element names. Each time the assessment model changes,
 * UpdateOnChange compares the active question with the last one it saw and, on a switch, rebuilds
 * the split-screen subcontroller for that question's asset. View events go to the assessment
 * model; closing stops the timer, unloads the assets and loads the preview scene.
 */
using System.Collections.Generic;
using Dravinor.Base;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using Vector2 = UnityEngine.Vector2;

namespace Dravinor.Controllers
{
    public class AssessmentPlayController : Controller<AssessmentPlayView>, ISceneController
    {
        private AssessmentModel assessmentModel;
        private QuizModel quiz;

        [SerializeField]
        private UIDocument splitscreenUIDocument;

        [SerializeField]
        private UIDocument videoPlayerUIDocument;

        [SerializeField]
        private UIDocument surfaceAssetUIDocument;

        private QuizQuestionModel currentQuestion;
        /// <summary>
        /// Keyed by each document's root visual element name. Dictionary.Add throws on a duplicate
        /// key, so the three documents need distinct root names and Init can add them only once per
        /// controller.
        /// </summary>
        private readonly Dictionary<string, UIDocument> uIDocumentReferences = new();
        public Dictionary<string, UIDocument> UiDocumentReferences => uIDocumentReferences;

        protected override void Init()
        {
            assessmentModel = AppSession.Assessment;
            quiz = assessmentModel.activeQuiz;
            quiz.ResetTimer();
            // Then chains the timer start after the question load, so the clock does not count
            // while the first question is still loading.
            assessmentModel.LoadQuestion().Then(OnStartTime).Start();
            AppSession.CurrentWorkspace.SetActiveProjectById(quiz.ProjectID);
            quiz.project.AssetList.ForEach(assetModel => assetModel.GetViewModel().Load());
            uIDocumentReferences.Add(splitscreenUIDocument.rootVisualElement.name, splitscreenUIDocument);
            uIDocumentReferences.Add(videoPlayerUIDocument.rootVisualElement.name, videoPlayerUIDocument);
            uIDocumentReferences.Add(surfaceAssetUIDocument.rootVisualElement.name, surfaceAssetUIDocument);
        }

        private void OnStartTime()
        {
            // The coroutine handle is kept on the view so OnCloseModal can stop it; each duration
            // the quiz timer reports is passed to the view's clock.
            View.timer = StartCoroutine(quiz.StartTimer((duration) =>
            {
                View.SetClock(duration);
            }));
        }

        protected override void RegisterModels()
        {
            SubscribeTo(assessmentModel);
        }

        protected override void UpdateOnChange()
        {
            // This is a reference comparison, so only a switch to a different question object
            // rebuilds the split screen; other changes, such as answer registration, leave it in
            // place.
            if (currentQuestion != assessmentModel.activeQuestion)
            {
                currentQuestion = assessmentModel.activeQuestion;
                // Old split screens are destroyed before a new one is made, so a null question, or
                // one whose AssetId matches no project asset, leaves no split view at all.
                this.DestroySubcontrollers<SplitscreenComponentController>();
                if(currentQuestion != null)
                {
                    AssetModel assetModel = quiz.project.AssetList.Find(assetModel =>
                        assetModel.Id == assessmentModel.activeQuestion.AssetId);
                    if(assetModel != null)
                    {
                        AssetViewModel asset = assetModel.GetViewModel();
                        // Builds split-screen settings holding only this question's asset id, with
                        // vertical orientation, and passes their view model to the new
                        // subcontroller.
                        var splitscreenModel = new SplitscreenSettingModel(
                            null, new List<string> { asset.Id },
                            TwoPaneSplitViewOrientation.Vertical);
                        SplitscreenViewModel clone = splitscreenModel.GetViewModel();
                        Create<SplitscreenComponentController>(this, splitscreenUIDocument, clone);
                    }
                }
            }
        }

        protected override AssessmentPlayView InstantiateView()
        {
            return new AssessmentPlayView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
            View.EvtAnswerItem += OnAnswerItem;
            View.EvtNextQuestion += OnNextQuestion;
            View.EvtPrevQuestion += OnPrevQuestion;
            View.EvtCloseModal += OnCloseModal;
            View.EvtSubmitQuestion += OnSubmitQuestion;
        }

        private void OnSubmitQuestion(List<AnswerRequest> answerRequests)
        {
            // Elapsed time is Duration minus durationTimeout; e.g. with Duration 600 and
            // durationTimeout 450 the payload reports "150".
            string duration = (quiz.Duration - quiz.durationTimeout).ToString();
            SubmitAnswerPayload payload = new SubmitAnswerPayload
            {
                comment = "user submit",
                duration = duration,
            };
            foreach (var answerRequest in answerRequests)
            {
                var answer = new SubmitQuizPayloadAnswers();
                // Each answer request becomes one payload entry with its question id and its
                // selected answer ids as an array.
                answer.answer_id = answerRequest.answerID.ToArray();
                answer.question_id = answerRequest.questionID;
                payload.answers.Add(answer);
            }
            // Submission starts as a coroutine and is not awaited; this handler returns before the
            // server replies.
            assessmentModel.SubmitAnswer(payload).StartAsCoroutine();
        }
        private void OnCloseModal()
        {
            // The handle is null until OnStartTime runs, which happens only after the first
            // question loads; closing earlier skips the stop.
            if(View.timer != null) StopCoroutine(View.timer);
            // The scene change destroys the assets' objects, so their view models are unloaded, as
            // the theater does, to load again in the next game or the theater.
            quiz.project.AssetList.ForEach(assetModel => assetModel.GetViewModel().Unload());
            SceneManager.LoadScene("AssessmentPreview");
        }
        private void OnPrevQuestion()
        {
            assessmentModel.PrevQuestion();
        }
        private void OnNextQuestion()
        {
            assessmentModel.NextQuestion();
        }
        private void OnAnswerItem(VisualElement element, AssessmentPlayView.AnswerType answerType)
        {
            // The element and answer type are not used; the handler only marks the assessment
            // model as changed.
            assessmentModel.RegisterChange();
        }
    }
}
