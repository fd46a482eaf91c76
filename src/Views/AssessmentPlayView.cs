/*
 * Runs a four-option quiz screen built with UI Toolkit: Init finds the named elements,
 * RegisterCallbacks turns clicks into the public events, and Display draws an AssessmentModel. The
 * learner's picks are kept in answerRequestBody as one AnswerRequest per question ID, and submit
 * hands this list out unchanged. Display draws the quiz header, then the active question, then the
 * user's take, in that order. A non-null take replaces the play container with the result modal.
 * Answer tracking reads AppSession.Assessment.activeQuestion, so the session's active question
 * must be the one on screen when an answer is clicked.
 */
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using System.Linq;
using System;
using UnityEngine.UIElements;
using System.Collections.Generic;
using UnityEngine;
using Dravinor.Models;

namespace Dravinor.Views
{
    public class AssessmentPlayView : View, ICompositeView
    {
        /// <summary>
        /// Each value doubles as an index, 0 to 3, into answerItems and toggleItems, so A to D must
        /// follow the order of the elements in the visual tree.
        /// </summary>
        public enum AnswerType
        {
            A, B, C, D
        }

        public Coroutine timer;
        const string QUIZ_MODAL = "quiz-modal";
        const string CLOSE_MODAL = "close-modal";
        const string QUIZ_TITLE = "quiz-title";
        const string QUESTION_CURRENT = "question-current";
        const string QUESTION_TOTAL = "question-total";
        const string QUESTION_TITLE = "question-title";
        const string ASSET_VIEW_AREA = "asset-view-area";
        const string CLOCK = "time";
        const string ANSWER_ITEM = "answer-item";
        const string ANSWER_TEXT = "answer-text";
        const string TOGGLE_ITEM = "answer-checkbox-toggle";
        const string NEXT_QUESTION = "next-btn";
        const string PREV_QUESTION = "prev-btn";
        const string SUBMIT_QUESTION = "submit-btn";
        const string ASSESSMENT_PLAY_CONTAINER = "assessment-play-container";
        const string ASSESSMENT_PLAY_RESULT_MODAL = "assessment-play-result";
        const string TITLE_RESULT = "title-result";
        const string CLOSE_RESULT_MODAL = "close-modal-win";
        const string SCORE_RESULT = "score-result";
        const string ANSWER_RESULT = "answer-result";
        const string THUMBNAIL_RESULT = "thumbnail-result";

        /// <summary>
        /// Paths go to Resources.Load, so they are relative to a Resources folder and carry no file
        /// extension.
        /// </summary>
        private const string THUMBNAIL_WIN_QUIZ = "UI/Icons/Quiz/win-quiz";
        private const string THUMBNAIL_LOOSE_QUIZ = "UI/Icons/Quiz/loose-quiz";


        CustomButton closeModalButton;
        Label quizTitle;
        Label questionCurrent;
        Label questionTotal;
        Label questionTitle;
        VisualElement assetViewArea;
        Label clock;
        VisualElement quizModal;
        List<VisualElement> answerItems;
        List<Label> answerTexts;
        List<Toggle> toggleItems;
        CustomButton nextBtn;
        CustomButton prevBtn;
        CustomButton submitBtn;
        VisualElement assessmentPlayContainer;
        VisualElement assessmentPlayResultModal;

        Label titleResultModal;
        Label scoreResultModal;
        Label answerResultModal;
        CustomButton closeResultModal;
        VisualElement thumbnailResultModal;

        SplitscreenViewModel splitscreenViewModel;
        /// <summary>
        /// Every event starts with an empty handler, so it can be raised before anything
        /// subscribes.
        /// </summary>
        public event Action EvtCloseModal = () => { };
        public event Action<VisualElement, AnswerType> EvtAnswerItem = (a, b) => { };
        public event Action EvtNextQuestion = () => { };
        public event Action EvtPrevQuestion = () => { };
        public event Action<List<AnswerRequest>> EvtSubmitQuestion = (a) => { };
        AssetViewModel currentAssetViewModel = AssetViewModel.Create(null);

        /// <summary>
        /// Holds at most one entry per question ID across the whole quiz. The same list instance is
        /// passed on submit, so handlers see the live choices.
        /// </summary>
        public List<AnswerRequest> answerRequestBody = new();
        public AssessmentPlayView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {

        }
        public AssessmentPlayView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public AssessmentPlayView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Q returns the first element with the given name, while Query(...).ToList() collects
        /// every match in tree order, which lines answer slots up with AnswerType.
        /// RegisterCallbacks indexes slots 0 to 3, so the layout needs at least four answer-item
        /// elements. Submit starts disabled until DisplayQuizInfo finds every question answered.
        /// </summary>
        protected override void Init()
        {
            closeModalButton = RootVisualElement.Q<CustomButton>(CLOSE_MODAL);
            quizTitle = RootVisualElement.Q<Label>(QUIZ_TITLE);
            questionCurrent = RootVisualElement.Q<Label>(QUESTION_CURRENT);
            questionTotal = RootVisualElement.Q<Label>(QUESTION_TOTAL);
            questionTitle = RootVisualElement.Q<Label>(QUESTION_TITLE);
            assetViewArea = RootVisualElement.Q<VisualElement>(ASSET_VIEW_AREA);
            clock = RootVisualElement.Q<Label>(CLOCK);
            answerItems = RootVisualElement.Query<VisualElement>(ANSWER_ITEM).ToList();
            toggleItems = RootVisualElement.Query<Toggle>(TOGGLE_ITEM).ToList();
            answerTexts = RootVisualElement.Query<Label>(ANSWER_TEXT).ToList();
            nextBtn = RootVisualElement.Q<CustomButton>(NEXT_QUESTION);
            prevBtn = RootVisualElement.Q<CustomButton>(PREV_QUESTION);
            submitBtn = RootVisualElement.Q<CustomButton>(SUBMIT_QUESTION);
            closeResultModal = RootVisualElement.Q<CustomButton>(CLOSE_RESULT_MODAL);

            assessmentPlayContainer = RootVisualElement.Q<VisualElement>(ASSESSMENT_PLAY_CONTAINER);
            assessmentPlayResultModal = RootVisualElement.Q<VisualElement>(ASSESSMENT_PLAY_RESULT_MODAL);
            titleResultModal = RootVisualElement.Q<Label>(TITLE_RESULT);
            scoreResultModal = RootVisualElement.Q<Label>(SCORE_RESULT);
            answerResultModal = RootVisualElement.Q<Label>(ANSWER_RESULT);
            thumbnailResultModal = RootVisualElement.Q<VisualElement>(THUMBNAIL_RESULT);
            assessmentPlayContainer.Show();
            assessmentPlayResultModal.Hide();
            // DisplaySuccessFailModal adds this class, so removing it here returns the result
            // panel to its closed styling.
            assessmentPlayResultModal.RemoveFromClassList("assessment-play-result-open");
            submitBtn.Button.SetEnabled(false);
        }

        /// <summary>
        /// The choice is recorded before EvtAnswerItem is raised, so a handler that redraws the
        /// question already sees the new selection. For example, clicking the third slot passes C,
        /// which reads answerItems[2].
        /// </summary>
        private void SelectAnswer(AnswerType type)
        {
            var selectItem = answerItems[(int)type];
            UpdateAnswerRequestBody(selectItem);
            EvtAnswerItem?.Invoke(selectItem, type);
        }
        protected override void RegisterCallbacks()
        {
            // Both close buttons raise the same event.
            closeResultModal.Button.RegisterCallback<ClickEvent>(evt => EvtCloseModal?.Invoke());
            closeModalButton.Button.RegisterCallback<ClickEvent>(evt => EvtCloseModal?.Invoke());

            answerItems[0].RegisterCallback<ClickEvent>(evt => SelectAnswer(AnswerType.A));
            answerItems[1].RegisterCallback<ClickEvent>(evt => SelectAnswer(AnswerType.B));
            answerItems[2].RegisterCallback<ClickEvent>(evt => SelectAnswer(AnswerType.C));
            answerItems[3].RegisterCallback<ClickEvent>(evt => SelectAnswer(AnswerType.D));

            nextBtn.Button.RegisterCallback<ClickEvent>(evt => EvtNextQuestion?.Invoke());
            prevBtn.Button.RegisterCallback<ClickEvent>(evt => EvtPrevQuestion?.Invoke());
            submitBtn.Button.RegisterCallback<ClickEvent>(evt =>
            {
                EvtSubmitQuestion?.Invoke(answerRequestBody);
            });
        }

        /// <summary>
        /// Assigning value raises a ChangeEvent on the toggle when the value actually changes, so
        /// any toggle listeners also run.
        /// </summary>
        public void SetCheckbox(AnswerType answerType, bool value)
        {
            var index = (int)answerType;
            toggleItems[index].value = value;
        }

        /// <summary>
        /// The slot's userData holds the answer ID written by DisplayQuestionAndAnswer. A slot with
        /// no answer for the current question has null userData, and the click is ignored. An
        /// existing entry has its list cleared and refilled, so each question keeps one answer ID.
        /// For example, picking a1 and then a2 on Q1 leaves Q1 holding [a2].
        /// </summary>
        private void UpdateAnswerRequestBody(VisualElement element)
        {
            var currentQuestion = AppSession.Assessment.activeQuestion;
            var item = this.answerRequestBody.Find(body => body.questionID == currentQuestion.ID);
            var answerID = (string)element.userData;
            if (answerID == null)
            {
                return;
            }

            if (item == null)
            {
                var newBody = new AnswerRequest();
                newBody.answerID.Add(answerID);
                newBody.questionID = currentQuestion.ID;
                this.answerRequestBody.Add(newBody);
                return;
            }

            item.answerID.Clear();
            item.answerID.Add(answerID);
        }

        /// <summary>
        /// A null question or an empty ID returns early and leaves the previous question, slots and
        /// navigation buttons on screen. Otherwise every slot is blanked, the slots are filled from
        /// Answers in order, and the earlier pick is restored from answerRequestBody. More than
        /// four answers would index past the slot lists.
        /// </summary>
        private void DisplayQuestionAndAnswer(QuizQuestionModel question)
        {
            if (string.IsNullOrEmpty(question?.ID))
            {
                return;
            }

            questionTitle.text = question.Title;
            questionCurrent.text = (question.Index + 1).ToString();
            var currentQuestionID = question.ID;

            var bodyElement = this.answerRequestBody.Find(m => m.questionID == currentQuestionID);

            // Slots are reset first so that any slot beyond this question's answers is blank.
            foreach (var text in answerTexts)
            {
                text.text = "";
            }
            foreach (var item in answerItems)
            {
                item.userData = null;
                item.RemoveFromClassList("answer-selected");
            }
            foreach (var toggle in toggleItems)
            {
                toggle.value = false;
            }

            if (question.Answers != null && question.Answers.Count > 0)
            {
                foreach (var (value, i) in question.Answers.Select((value, i) => (value, i)))
                {
                    var answerID = value.ID;
                    var optionValue = value.Option;
                    answerTexts[i].text = optionValue;
                    answerItems[i].userData = answerID;
                    answerItems[i].RemoveFromClassList("answer-selected");

                    // When the question has a recorded entry, each slot's toggle and highlight
                    // follow whether its answer ID is the recorded one. Despite the variable name,
                    // this does not check whether the answer is right.
                    if (bodyElement != null && bodyElement.answerID != null)
                    {
                        var isCorrect = bodyElement.answerID.Contains(answerID);
                        SetCheckbox((AnswerType)i, isCorrect);

                        if (isCorrect)
                        {
                            answerItems[i].AddToClassList("answer-selected");
                            continue;
                        }
                    }
                    else
                    {
                        SetCheckbox((AnswerType)i, false);
                    }

                }
            }
            else
            {
                // With no answers, all four text slots and toggles are cleared, which repeats the
                // reset above.
                foreach (var (answer, i) in answerTexts.Select((answer, i) => (answer, i)))
                {
                    answer.text = "";
                    SetCheckbox((AnswerType)i, false);
                }
            }

            // Setting visible hides the button but keeps its layout space, so the surrounding
            // controls do not shift.
            nextBtn.visible = AppSession.Assessment.hasNext;
            prevBtn.visible = AppSession.Assessment.hasPrev;
        }

        public void ClearBackground()
        {
            assetViewArea.style.backgroundImage = null;
        }

        /// <summary>
        /// Submit is enabled only when every question in the session has an entry with at least one
        /// answer ID. For example, with three questions and two answered, the loop breaks on the
        /// gap and the button is disabled. If the question list is null or empty, the button keeps
        /// its current state.
        /// </summary>
        private void DisplayQuizInfo(QuizModel quiz)
        {
            questionTotal.text = "/ " + quiz.QuestionNum;
            quizTitle.text = quiz.Title;

            if (AppSession.Assessment.questions != null && AppSession.Assessment.questions.Count > 0)
            {
                var hasChoice = true;
                foreach (var question in AppSession.Assessment.questions)
                {
                    var questionID = question.ID;
                    var choice = this.answerRequestBody.Find(question => question.questionID == questionID);

                    if (!(choice != null && choice.answerID.Count > 0))
                    {
                        hasChoice = false;
                        break;
                    }
                }
                submitBtn.Button.SetEnabled(hasChoice);
            }
        }

        /// <summary>
        /// The format shows only minutes and seconds, so hours are dropped. For example, 3725
        /// seconds (1h 2m 5s) displays as "02:05".
        /// </summary>
        public void SetClock(int duration)
        {
            var duractionTimeSpan = TimeSpan.FromSeconds(duration);
            clock.text = duractionTimeSpan.ToString(@"mm\:ss");
        }

        /// <summary>
        /// Returns true whether or not Resources.Load found a texture. When nothing exists at the
        /// path, Load yields null.
        /// </summary>
        public bool TrySetIconTextureFromPath(string path)
        {
            var iconTexture = Resources.Load<Texture2D>(path);
            thumbnailResultModal.style.backgroundImage = new StyleBackground(iconTexture);
            thumbnailResultModal.Show();
            return true;
        }
        /// <summary>
        /// A null take leaves the play screen as it is. Otherwise the result modal opens and the
        /// branch is chosen by Score, with 80 counted as a pass. For example, a score of 80 shows
        /// "Congrats!", while 79 shows "Loose!" with red text. The total is correct plus failed
        /// questions, so 7 correct and 3 failed read "7/10 is correct".
        /// </summary>
        private void DisplaySuccessFailModal(QuizTakeModel userTake)
        {
            if (userTake == null)
            {
                return;
            }

            assessmentPlayContainer.Hide();
            assessmentPlayResultModal.Show();
            assessmentPlayResultModal.AddToClassList("assessment-play-result-open");

            if (userTake.Score >= 80)
            {

                titleResultModal.text = "Congrats!";
                scoreResultModal.text = userTake.Score.ToString() + "% SCORE";
                var answerTotal = userTake.CorrectQuestion.Count + userTake.FailQuestion.Count;
                answerResultModal.text = String.Join("/", userTake.CorrectQuestion.Count, answerTotal) + " is correct";
                TrySetIconTextureFromPath(THUMBNAIL_WIN_QUIZ);
            }
            else
            {
                titleResultModal.text = "Loose!";
                scoreResultModal.text = userTake.Score.ToString() + "% SCORE";
                scoreResultModal.style.color = Color.red;
                var answerTotal = userTake.CorrectQuestion.Count + userTake.FailQuestion.Count;
                answerResultModal.text = String.Join("/", userTake.CorrectQuestion.Count, answerTotal) + " is correct";
                TrySetIconTextureFromPath(THUMBNAIL_LOOSE_QUIZ);
            }
        }
        /// <summary>
        /// Objects that are not an AssessmentModel are ignored. The header is drawn first, so the
        /// submit button reflects the current answers before the question and any result are shown.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is AssessmentModel activeAssessment)
            {
                Logger.LogDebug("active assessment 1: ");
                DisplayQuizInfo(activeAssessment.activeQuiz);
                DisplayQuestionAndAnswer(activeAssessment.activeQuestion);
                DisplaySuccessFailModal(activeAssessment.userTake);
            }
        }

        /// <summary>
        /// Only a SplitscreenComponentView is placed in the asset area. Any other view is silently
        /// dropped.
        /// </summary>
        public void AddSubView(View subView)
        {
            if (subView is SplitscreenComponentView a)
            {
                assetViewArea.Add(a);
            }
        }

        public void RegisterSubviewEvents(View subView)
        {
        }
    }
}
