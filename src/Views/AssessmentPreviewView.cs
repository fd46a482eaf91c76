/*
 * Drives a UI Toolkit screen that previews one assessment: its details and linked project, a tab
 * listing past attempts, and a side panel that replays one attempt's answers. Display is the entry
 * point and dispatches on the type of object it receives. A quiz fills the overview and the
 * history. A progress tracker updates either the report button or the project download buttons. A
 * project refreshes only the action buttons. User clicks are raised as events for a listener to
 * act on, and the take opened in the answer panel is kept as shared state that the report buttons
 * and progress matching depend on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;
using VisualElement = UnityEngine.UIElements.VisualElement;

namespace Dravinor.Views
{
    public class AssessmentPreviewView : View, ICompositeView
    {
        /// <summary>
        /// Element names looked up with Q in Init and in the row templates; each must match a name
        /// in the UXML, or the lookup returns null and the first use of that field throws.
        /// </summary>
        const string BACK_BUTTON = "back-to-assessment";
        const string TITLE = "title";
        const string DESCRIPTION = "description";
        const string THUMBNAIL = "preview-thumbnail";
        const string CREATED_DATE= "date";
        const string TIME_LIMIT= "time-limit";
        const string QUESTIONS = "questions";
        const string TRY_TIMES = "try-times";
        const string START_QUIZ= "start-quiz-btn";
        const string LOADING_QUIZ= "loading-asset-btn";
        const string DOWNLOAD_PROJECT= "download-project-btn";
        const string QUIZ_MODAL = "quiz-modal";
        const string HISTORY_SCROLL_VIEW = "history-scroll-view";
        /// <summary>
        /// Built-in name of a UI Toolkit ScrollView's content container; history rows are added to
        /// it rather than to the scroll view directly.
        /// </summary>
        const string HISTORY_BODY_CONTAINER = "unity-content-container";
        const string USER_ANSWER_TITLE = "user-answer-title";
        const string USER_ANSWER_SCROLL_VIEW = "user-answer-scrollview";
        const string DOWNLOAD_REPORT = "download-report";
        const string VIEW_REPORT = "view-report";
        const string OVERVIEW_TAB = "overview-tab";
        const string OVERVIEW_CONTAINER = "overview-container";
        const string HISTORY_TAB = "history-tab";
        const string HISTORY_CONTAINER = "history-container";
        const string RESULT_INFO_DRAWER = "result-info";
        const string USER_ANSWER_CLOSE_ICON = "user-answer-close-icon";
        const string USER_ANSWER_STATUS = "user-answer-status";
        const string PROJECT_INFO_OWNER = "project-info-owner";
        const string PROJECT_INFO_OWNER_THUMBNAIL = "owner-thumbnail";
        const string PROJECT_NAME = "project-name";
        const string PROJECT_DESCRIPTION = "project-description";
        const string HISTORY_STT_TABLE = "history-stt";
        const string HISTORY_SCORE_TABLE = "history-score";
        const string HISTORY_EMPTY = "history-empty";
        const string HISTORY_TIME_SPENT_TABLE = "history-time-spent";
        const string HISTORY_STATUS_TABLE = "history-status";
        const string HISTORY_FINISHED_AT_TABLE = "history-finished-at";
        const string HISTORY_VIEW_REPORT = "history-view-report";
        /// <summary>
        /// Names of the per-row elements inside the AssessmentHistoryBody template, queried on each
        /// cloned row rather than on the root.
        /// </summary>
        const string HISTORY_OPEN_REPORT = "history-action-open";

        CustomButton backButton;
        CustomLabel title;
        CustomLabel description;
        CustomLabel createdAt;
        CustomLabel timeLimit;
        CustomLabel questions;
        CustomButton startQuiz;
        CustomButton loadingQuiz;
        VisualElement resultInfo;
        CustomButton closeIcon;
        Label userAnswerStatus;
        VisualElement overviewTab;
        VisualElement overviewContainer;
        VisualElement historyTab;
        VisualElement historyContainer;
        CustomButton downloadProject;
        VisualElement thumbnail;
        VisualElement quizModal;
        Label historyEmpty;
        CustomLabel projectName;
        CustomLabel projectDescription;
        VisualElement projectOwnerThumbnail;
        CustomLabel projectOwnerName;
        CustomButton tryTimes;
        VisualElement historyBodyContainer;
        ScrollView userAnswerScrollView;
        Label userAnswerTitle;
        CustomButton downloadReportButton;
        CustomButton viewReport;

        /// <summary>
        /// The take whose answers are shown in the result panel, set by ShowResultInfoPanel;
        /// DownloadReport, ViewReport, ShowUserAnswerViewReportButton and DisplayProgress all read
        /// it, so they rely on that panel having been opened first.
        /// </summary>
        QuizTakeModel currentTake;
        
        /// <summary>
        /// Each event starts with an empty delegate, so raising it works even when nothing has
        /// subscribed.
        /// </summary>
        public event Action EvtBackToAssessmentPage = delegate { };
        public event Action EvtViewProject = delegate { };
        public event Action EvtStartQuiz = delegate { };
        public event Action<QuizTakeModel> EvtDownloadReport = delegate(QuizTakeModel a) { };
        public event Action<QuizTakeModel> EvtViewReport = delegate(QuizTakeModel a) { };
        public event Action<string> EvtOpenReport = delegate(string a) { };
        public event Action EvtDownloadProject = delegate{};
        public event Action<VisualElement> EvtLoadThumbnail = delegate(VisualElement a) { };
        public event Action EvtLoadHistory = delegate { };
        public AssessmentPreviewView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) :
            base(uiDocument, rootVisualElementId, viewId) { }
        public AssessmentPreviewView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId) { }
        public AssessmentPreviewView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId) { }

        private enum ASSESSMENT_STATUS
        {
            PASS,
            FAIL
        }

        private enum TABS
        {
            Overview,
            History
        }
        /// <summary>
        /// Caches every element once and sets the starting state: result panel and empty-history
        /// label hidden, overview visible and history hidden; RegisterCallbacks uses these fields,
        /// so it depends on Init having run.
        /// </summary>
        protected override void Init()
        {
            backButton = RootVisualElement.Q<CustomButton>(BACK_BUTTON);
            title = RootVisualElement.Q<CustomLabel>(TITLE);
            description = RootVisualElement.Q<CustomLabel>(DESCRIPTION);
            thumbnail = RootVisualElement.Q<VisualElement>(THUMBNAIL);
            createdAt = RootVisualElement.Q<CustomLabel>(CREATED_DATE);
            timeLimit = RootVisualElement.Q<CustomLabel>(TIME_LIMIT);
            questions = RootVisualElement.Q<CustomLabel>(QUESTIONS);
            tryTimes = RootVisualElement.Q<CustomButton>(TRY_TIMES);
            startQuiz = RootVisualElement.Q<CustomButton>(START_QUIZ);
            loadingQuiz = RootVisualElement.Q<CustomButton>(LOADING_QUIZ);
            downloadProject = RootVisualElement.Q<CustomButton>(DOWNLOAD_PROJECT);
            quizModal = RootVisualElement.Q<VisualElement>(QUIZ_MODAL);
            resultInfo = RootVisualElement.Q<VisualElement>(RESULT_INFO_DRAWER);
            closeIcon = RootVisualElement.Q<CustomButton>(USER_ANSWER_CLOSE_ICON);
            userAnswerStatus = RootVisualElement.Q<Label>(USER_ANSWER_STATUS);
            resultInfo.Hide();
            projectName = RootVisualElement.Q<CustomLabel>(PROJECT_NAME);
            projectDescription = RootVisualElement.Q<CustomLabel>(PROJECT_DESCRIPTION);
            projectOwnerName = RootVisualElement.Q<CustomLabel>(PROJECT_INFO_OWNER);
            projectOwnerThumbnail = RootVisualElement.Q<VisualElement>(PROJECT_INFO_OWNER_THUMBNAIL);
            overviewTab = RootVisualElement.Q<VisualElement>(OVERVIEW_TAB);
            overviewContainer = RootVisualElement.Q<VisualElement>(OVERVIEW_CONTAINER);
            historyTab = RootVisualElement.Q<VisualElement>(HISTORY_TAB);
            historyContainer = RootVisualElement.Q<VisualElement>(HISTORY_CONTAINER);
            historyEmpty = RootVisualElement.Q<Label>(HISTORY_EMPTY);
            historyEmpty.Hide();
            overviewContainer.Show();
            historyContainer.Hide();
            backButton.IconButton.Variant = Icon.Variants.ExtraSmall;
            backButton.IconButton.IconColor = Color.white;
            // The history rows live in the scroll view's content container, found by a nested
            // query under the scroll view.
            historyBodyContainer = RootVisualElement.Q<VisualElement>(HISTORY_SCROLL_VIEW).Q<VisualElement>(HISTORY_BODY_CONTAINER);
            userAnswerScrollView = RootVisualElement.Q<ScrollView>(USER_ANSWER_SCROLL_VIEW);
            userAnswerTitle = RootVisualElement.Q<Label>(USER_ANSWER_TITLE);
            downloadReportButton = RootVisualElement.Q<CustomButton>(DOWNLOAD_REPORT);
            viewReport = RootVisualElement.Q<CustomButton>(VIEW_REPORT);
        }

        void HideResultInfoPanel()
        {
            resultInfo.Hide();
        }

        /// <summary>
        /// The in-panel view-report button appears only when the current take's report file is
        /// already on disk.
        /// </summary>
        public void ShowUserAnswerViewReportButton()
        {
            if (ShowViewReportButton(currentTake))
            {
                viewReport.Show();
            }
            else
            {
                viewReport.Hide();
            }
        }

        /// <summary>
        /// Sets both text and color on whichever label is passed in; for example a score of 80
        /// gives green "Pass" and 79 gives "Fail".
        /// </summary>
        void ShowUserAnswerStatus(int score, Label element)
        {
            // A score of 80 or more counts as a pass, as in the attempt's result. The
            // history table and the answers panel both use this method, so they always agree.
            if (score >= 80)
            {
                element.text = "Pass";
                element.style.color = Color.green;
            }
            else
            {
                element.text = "Fail";
                element.style.color = new Color(0.7490196f, 0.14901961f, 0, 1);
            }
        }

        /// <summary>
        /// Stores the take, fills status, title and report button, then rebuilds the answer list
        /// from scratch; Clear comes first so reopening the panel for another take does not append
        /// to the old list.
        /// </summary>
        public void ShowResultInfoPanel(QuizTakeModel take)
        {
            resultInfo.Show();
            // Counts only questions that have a recorded answer, so numbering skips unanswered
            // ones; if questions 1 and 3 were answered, they show as Question 1 and Question 2.
            int i = 0;
            currentTake = take;
            ShowUserAnswerStatus(take.Score, userAnswerStatus);
            userAnswerTitle.text = $"View Report # {take.ReferenceID}";
            ShowUserAnswerViewReportButton();
            userAnswerScrollView.Clear();
            // Walks the assessment's question list in its own order, matching each question to the
            // take's answer by ID; only the first chosen answer of each is shown.
            AppSession.Assessment.questions.ForEach(item =>
            {
                var userAnswer = take.userAnswers.Find(userItem => userItem.ID == item.ID);
                if (userAnswer != null && userAnswer.Answers.Count > 0)
                {
                    VisualElement answerQuestionItem = CreateUserAnswer(i++, item, userAnswer.Answers[0]);
                    userAnswerScrollView.Add(answerQuestionItem);
                }
            });
        }

        /// <summary>
        /// Despite the name, this only reports whether the take's report file exists; both the
        /// answer panel and each history row use it to decide what to show.
        /// </summary>
        public bool ShowViewReportButton(QuizTakeModel take)
        {
            return File.Exists(take.GetReportPath());
        }

        /// <summary>
        /// Builds one expandable question card from the AssessmentQuestion template; i is
        /// zero-based and shown one-based. The question is expected to carry at least four answers,
        /// since indices 0 to 3 are read directly.
        /// </summary>
        VisualElement CreateUserAnswer(int i, QuizQuestionModel question, QuizAnswerModel userAnswer)
        {
            int sttQuestion = i + 1;
            // The template is loaded from Resources on every call, and each card gets its own
            // cloned tree.
            VisualTreeAsset Uxml = Resources.Load<VisualTreeAsset>($"Uxml/AssessmentQuestion");
            VisualElement visualTree = Uxml.CloneTree();

            visualTree.style.position = Position.Relative;
            visualTree.style.height = StyleKeyword.Auto;
            visualTree.Q<Label>("question").text = $"Question {sttQuestion}. {question.Title}";
            Label A = visualTree.Q<Label>("answer-A");
            Label B = visualTree.Q<Label>("answer-B");
            Label C = visualTree.Q<Label>("answer-C");
            Label D = visualTree.Q<Label>("answer-D");

            VisualElement questionElement = visualTree.Q<VisualElement>("history-question-container");
            VisualElement answersContainer = visualTree.Q<VisualElement>("history-question-answers");
            CustomButton collapseIcon = visualTree.Q<CustomButton>("history-question-collapse-icon");
            // Clicking the question header toggles the answer list, and the chevron follows the
            // new visibility: down while open, right while collapsed.
            questionElement.RegisterCallback<ClickEvent>((ClickEvent evt) =>
            {
                answersContainer.ToggleVisibility();
                if (answersContainer.IsVisible())
                {
                    collapseIcon.IconPath = "UI/Icons/Actions/chevron-down";
                }
                else
                {
                    collapseIcon.IconPath = "UI/Icons/Actions/chevron-right";
                }
            });

            // First every correct option is colored green; afterwards the user's choice is
            // recolored, so a wrong pick turns red while the correct option stays green, and a
            // right pick stays green.
            List<Label> answers = new List<Label> { A, B, C, D };
            answers[0].text = $"A. {question.Answers[0].Option}";
            if (question.Answers[0].Correct)
            {
                answers[0].style.color = Color.green;
            }
            else
            {
                answers[0].style.color = Color.white;
            }

            answers[1].text = $"B. {question.Answers[1].Option}";
            if (question.Answers[1].Correct)
            {
                answers[1].style.color = Color.green;
            }

            answers[2].text = $"C. {question.Answers[2].Option}";
            if (question.Answers[2].Correct)
            {
                answers[2].style.color = Color.green;
            }

            answers[3].text = $"D. {question.Answers[3].Option}";
            if (question.Answers[3].Correct)
            {
                answers[3].style.color = Color.green;
            }

            // The chosen option is found by answer ID, so its position in the list decides which
            // of the four labels is recolored.
            int idxAnswer = question.Answers.FindIndex(answer => answer.ID == userAnswer.ID);
            if (question.Answers[idxAnswer].Correct)
            {
                answers[idxAnswer].style.color = Color.green;
            }
            else
            {
                answers[idxAnswer].style.color = Color.red;
            }

            return visualTree;
        }

        /// <summary>
        /// Builds one history table row from the AssessmentHistoryBody template; i is zero-based
        /// and shown one-based in the first column.
        /// </summary>
        VisualElement CreateHistoryItem(int i, QuizTakeModel take)
        {
            int sttColumn = i + 1;
            var status = take.Status.ToString();
            var correctQuestion = take.CorrectQuestion.Count;
            var failedQuestion = take.FailQuestion.Count;

            // Both timestamps are strings parsed with DateTime.Parse under the current culture;
            // the finish time is shown as abbreviated month, day and 12-hour time with an AM/PM
            // designator.
            string formattedDate =
                DateTime.Parse(take.FinishedAt).ToString("MMM dd, hh:mm tt");
            TimeSpan takeInstance = DateTime.Parse(take.FinishedAt) - DateTime.Parse(take.StartAt);

            VisualTreeAsset Uxml = Resources.Load<VisualTreeAsset>($"Uxml/AssessmentHistoryBody");
            VisualElement visualTree = Uxml.CloneTree();

            visualTree.style.position = Position.Relative;
            visualTree.style.height = StyleKeyword.Auto;
            // Every row after the first gets a top border, so lines appear only between rows.
            if (sttColumn > 1)
            {
                visualTree.style.borderTopWidth = 1;
                visualTree.style.borderTopColor = new Color(0.15294118f, 0.15294118f, 0.16470589f, 1);
            }

            Label scoreTable = visualTree.Q<Label>(HISTORY_SCORE_TABLE);
            Label statusTable = visualTree.Q<Label>(HISTORY_STATUS_TABLE);

            visualTree.Q<Label>(HISTORY_STT_TABLE).text = $"{sttColumn}";
            // Uses the Minutes and Seconds parts of the span and leaves out zero parts: 2 minutes
            // 5 seconds gives "2 min 5 sec ", 3 minutes exactly gives "3 min ", and under one
            // second gives an empty cell.
            string duration = "";
            if (takeInstance.Minutes > 0)
            {
                duration += $"{takeInstance.Minutes} min ";
            }
            if (takeInstance.Seconds > 0)
            {
                duration += $"{takeInstance.Seconds} sec ";
            }

            visualTree.Q<Label>(HISTORY_TIME_SPENT_TABLE).text = duration;
            // Score plus correct over answered count; for example Score 75 with 3 correct and 1
            // failed gives "75% (3/4)".
            scoreTable.text = $"{take.Score}% ({string.Join("/", new string[] {correctQuestion.ToString(), (correctQuestion+failedQuestion).ToString()})})";
            ShowUserAnswerStatus(take.Score, statusTable);
            visualTree.Q<Label>(HISTORY_FINISHED_AT_TABLE).text = formattedDate;
            // The view-report action always raises EvtViewReport with this row's take, whether or
            // not a report file exists.
            visualTree.Q<CustomButton>(HISTORY_VIEW_REPORT).Button.RegisterCallback(
                (ClickEvent evt) =>
                {
                    EvtViewReport(take);
                });

            CustomButton actionOpen = visualTree.Q<CustomButton>(HISTORY_OPEN_REPORT);
            // The open action is wired only if the report file exists when the row is built; after
            // a report finishes, DisplayProgress rebuilds the history so the new row picks it up.
            bool haveReport = ShowViewReportButton(take);
            if (haveReport)
            {
                actionOpen.Show();
                actionOpen.Button.RegisterCallback((ClickEvent evt) =>
                {
                    EvtOpenReport(take.GetReportPath());
                });
            }
            else
            {
                actionOpen.Hide();
            }
            return visualTree;
        }

        /// <summary>
        /// Each button forwards its click as an event or switches local state. The try-times button
        /// opens the history tab just as the tab header does.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            backButton.Button.RegisterCallback<ClickEvent>((e) =>
            {
                EvtBackToAssessmentPage?.Invoke();
            });
            tryTimes.Button.RegisterCallback<ClickEvent>((e) =>
            {
                OnTabChange(TABS.History);
            });
            startQuiz.Button.RegisterCallback<ClickEvent>((e) =>
            {
                EvtStartQuiz?.Invoke();
            });
            downloadProject.Button.RegisterCallback<ClickEvent>((e) =>
            {
                EvtDownloadProject?.Invoke();
            });
            projectName.RegisterCallback<ClickEvent>((e) =>
            {
                EvtViewProject?.Invoke();
            });

            overviewTab.RegisterCallback<ClickEvent>((e) =>
            {
                OnTabChange(TABS.Overview);
            });

            historyTab.RegisterCallback<ClickEvent>((e) =>
            {
                OnTabChange(TABS.History);
            });
            closeIcon.Button.RegisterCallback<ClickEvent>((e) =>
            {
                HideResultInfoPanel();
            });
            downloadReportButton.Button.RegisterCallback<ClickEvent>((e) =>
            {
                DownloadReport();
            });
            viewReport.Button.RegisterCallback<ClickEvent>((e) =>
            {
                ViewReport();
            });
        }

        /// <summary>
        /// Both report actions act on currentTake, the take last opened in the result panel.
        /// </summary>
        void DownloadReport()
        {
            EvtDownloadReport(currentTake);
            
        }
        void ViewReport()
        {
            EvtOpenReport(currentTake.GetReportPath());
        }

        /// <summary>
        /// Swaps the active tab class and container visibility. Choosing History raises
        /// EvtLoadHistory every time, so a listener can refresh the takes and call
        /// DisplayTakeHistory.
        /// </summary>
        void OnTabChange(TABS tab)
        {
            if (tab == TABS.History)
            {
                overviewTab.RemoveFromClassList("tabs-item-active");
                historyTab.AddToClassList("tabs-item-active");
                historyContainer.Show();
                overviewContainer.Hide();
                EvtLoadHistory?.Invoke();

            }
            else
            {
                historyTab.RemoveFromClassList("tabs-item-active");
                overviewTab.AddToClassList("tabs-item-active");
                historyContainer.Hide();
                overviewContainer.Show();
            }
        }

        public void ClearQuizPlayModal()
        {
            quizModal.Clear();
        }
        public void ShowQuizPlayModal()
        {
            quizModal.Show();
        }
        public void HideQuizPlayModal()
        {
            quizModal.Hide();
        }
        
        /// <summary>
        /// Rebuilds the history table from the list given, in list order; an empty list clears all
        /// rows and shows the empty-history label instead.
        /// </summary>
        public void DisplayTakeHistory(List<QuizTakeModel> takes)
        {
            historyBodyContainer.Clear();

            if (takes.Count > 0)
            {
                historyEmpty.Hide();
                for (int i = 0; i < takes.Count; i++)
                {
                    VisualElement historyTable = CreateHistoryItem(i, takes[i]);
                    historyBodyContainer.Add(historyTable);
                }
            }
            else
            {
                historyEmpty.Show();
            }
        }

        /// <summary>
        /// Fills the overview from the quiz. Duration is divided by 60 and joined with "mins", so a
        /// Duration of 1800 shows "30 mins".
        /// </summary>
        void DisplayAssessmentPreview(QuizModel quiz)
        {
            title.Text = quiz.Title;
            description.Text = quiz.Description;
            createdAt.Text = DateTime.Parse(quiz.CreatedAt).ToString("MMMM dd, yyyy");
            timeLimit.Text = string.Join(" ", quiz.Duration / 60, "mins");
            questions.Text = quiz.QuestionNum;
            // The try-times button works as a link to the history only when the user has at least
            // one take; with none it is shown as ghost and disabled.
            var tryTimesValue = quiz.userTakes.Count;
            if (tryTimesValue > 0)
            {
                tryTimes.Variant = CustomButton.ButtonVariants.LINK;
                tryTimes.SetEnabled(true);
            }
            else
            {
                tryTimes.Variant = CustomButton.ButtonVariants.GHOST;
                tryTimes.SetEnabled(false);
            }
            // One take gives "1 time", two give "2 times", and zero gives "0 time", because only
            // counts above 1 get the plural.
            tryTimes.Text = tryTimesValue + " " + (tryTimesValue > 1 ? "times" : "time");
            if (quiz.LoadStatus == LoadStatus.Loading)
            {
                startQuiz.Loading = true;
            }
            else
            {
                startQuiz.Loading = false;
            }
            DisplayButton(quiz.project);
        }

        /// <summary>
        /// Picks exactly one of three action buttons: start when the project is downloaded, a
        /// loading button while it loads, and download otherwise, including when there is no
        /// project.
        /// </summary>
        void DisplayButton(ProjectModel project)
        {
            if (project != null && project.IsDownloaded)
            {
                downloadProject.Hide();
                startQuiz.Show();
                loadingQuiz.Hide();
                loadingQuiz.Loading = false;
            }
            else if (project != null && project.LoadStatus == LoadStatus.Loading)
            {
                downloadProject.Hide();
                startQuiz.Hide();
                loadingQuiz.Show();
                loadingQuiz.Loading = true;
            }
            else
            {
                downloadProject.Show();
                startQuiz.Hide();
                loadingQuiz.Hide();
                loadingQuiz.Loading = false;
            }
            
            // The thumbnail is replaced only when the project has a thumbnail file, passing the
            // default project thumbnail to Load; with no file the previous image stays.
            if (project != null && project.ThumbnailFile != null)
            {
                thumbnail.style.backgroundImage = project.ThumbnailFile.Load<Texture2D>(AppResource.DefaultProjectThumbnail);
            }
            if (project != null)
            {
                projectName.Text = project.Name;
                // Empty or null notes and owner names are shown as "-". Owner itself is read
                // without a null check, so it must be set whenever project is.
                projectDescription.Text = !String.IsNullOrEmpty(project.Notes) ? project.Notes : "-";
                projectOwnerName.Text = !String.IsNullOrEmpty(project.Owner.Name) ? project.Owner.Name : "-";
              
                LoadOwnerThumbnail(project.Owner.ThumbnailFile);
            }
        }

        /// <summary>
        /// Uses the owner image only when a local copy exists; otherwise it clears the image and
        /// sets a fixed background color. The element check lets layouts without an owner thumbnail
        /// skip this.
        /// </summary>
        void LoadOwnerThumbnail(SyncableFile thumbnailFile)
        {
            if (projectOwnerThumbnail != null)
            {
                if (thumbnailFile != null && thumbnailFile.LocalFileExists)
                {
                    projectOwnerThumbnail.style.backgroundImage = thumbnailFile.GetContentAsBytes().ToTexture2D();
                }
                else
                {
                    projectOwnerThumbnail.style.backgroundImage = StyleKeyword.Null;
                    projectOwnerThumbnail.style.backgroundColor = new Color(0.38039216f, 0.38039216f, 0.38039216f, 1);
                }
            }
        }

        /// <summary>
        /// Type dispatch: a quiz redraws both the overview and the history, a progress tracker
        /// updates download state, and a project refreshes only the action buttons. Other objects
        /// are ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is QuizModel)
            {
                var quiz = (QuizModel) obj;
                DisplayAssessmentPreview(quiz);
                DisplayTakeHistory(quiz.userTakes);
                return;
            }

            if (obj is Tasks.ProgressTracker)
            {
                var progress = (Tasks.ProgressTracker) obj;
                DisplayProgress(progress);
                return;
            }

            if (obj is ProjectModel)
            {
                DisplayButton((ProjectModel)obj);
            }
        }

        /// <summary>
        /// Routes a progress update by its owner: a task for the take open in the result panel
        /// drives the report button, and a task owned by any project drives the project download
        /// buttons.
        /// </summary>
        void DisplayProgress(Tasks.ProgressTracker progress)
        {
            if (progress.TaskOwner == currentTake)
            {
                // On completion the button is re-enabled, the history is rebuilt from the active
                // quiz's takes, and the view-report button is checked again, because the new
                // report file may now exist on disk.
                if (progress.IsEnded)
                {
                    downloadReportButton.Loading = false;
                    downloadReportButton.SetEnabled(true);
                    DisplayTakeHistory(AppSession.Assessment.activeQuiz.userTakes);
                    ShowUserAnswerViewReportButton();
                }
                else
                {
                    downloadReportButton.Loading = true;
                    downloadReportButton.SetEnabled(false);
                }
            } else if (progress.TaskOwner is ProjectModel)
            {
                // On end the loading button's text and spinner are reset first; the branch below
                // then decides which button replaces it.
                if (progress.IsEnded)
                {
                    loadingQuiz.Text = "Loading";
                    loadingQuiz.Loading = false;
                }

                // A task still running shows the download percent, rounded to a whole number by
                // N0. An ended task that failed brings the download button back.
                if (progress.IsSuccessful)
                {
                    startQuiz.Show();
                    loadingQuiz.Hide();
                }
                else if (progress.IsEnded)
                {
                    downloadProject.Show();
                    loadingQuiz.Hide();
                }
                else
                {
                    loadingQuiz.Text = $"Downloading {progress.GetCompletionPercent():N0}%";
                    loadingQuiz.Loading = true;
                }
            }
        }
         

        /// <summary>
        /// Only an AssessmentPlayView is attached, added under this view's root; any other view
        /// type is ignored.
        /// </summary>
        public void AddSubView(View subView)
        {
            if (subView is AssessmentPlayView)
            {
                this.RootVisualElement.Add((AssessmentPlayView) subView);
            }
        }
        public void RegisterSubviewEvents(View subView)
        {
        }
    }
}
