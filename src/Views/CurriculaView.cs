/*
 * Drives a curricula screen built from named UI Toolkit elements. Init binds those elements and
 * hides the empty-state panel, the download section and the spinner. Display takes a
 * WorkspaceModel and fills the overview: each collection counts as a lesson, and projects are
 * counted once each along with how many the user has viewed. Lesson cards enter through
 * AddSubView. RegisterSubviewEvents forwards the cards' click events outward, feeds their
 * per-collection download percentages into a shared dictionary that drives the aggregate progress
 * bar, and scrolls the scroll view by each card's requested delta.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class CurriculaView : View, ICompositeView
    {
        //consts
        private const string CURRICULA_GRID_VIEW = "gallery-curricula-gridview";
        private const string CURRICULA_SPINNER = "curricula-spinning";
        private const string EMPTY_CURRICULA = "empty-curricula";
        private const string TOTAL_CURRICULA_PROGRESS = "total-curricula-progress";
        private const string TOTAL_CURRICULA_LABEL = "total-curricula-label";
        private const string TOTAL_PERCENT_CURRICULA_LABEL = "total-percent-curricula-label";
        private const string CURRICULA_DOWNLOAD_SECTION = "curricula-download-section";
        private const string CURRICULA_CLOSE_DOWNLOAD_SECTION = "curricula-close-download-section";
        private const string CURRICULA_PROGRESS_LABEL = "curricula-progress-label";
        private const string CURRICULA_PROGRESS = "curricula-progress";
        private const string TOTAL_LESSON_LABEL = "total-lesson-label";
        private const string TOTAL_PROJECT_LABEL = "total-project-label";
        private const string CURRICULA_SCROLL_VIEW = "curricula-scroll-view";

        //event
        public event Action<string> EvtViewProjectDetail = (projectId) => { };
        /// <summary>
        /// Both events start with an empty handler, so the Invoke calls in RegisterSubviewEvents
        /// work even when nobody has subscribed.
        /// </summary>
        public event Action<string> EvtViewCurriculaClicked = (collectionId) => { };

        //vars
        private SpinningWheel spinner;
        private VisualElement curriculaGridview;
        private TemplateContainer emptyCurricula;
        private CustomLabel totalCurriculaLabel;
        private CustomLabel totalPercentCurriculaLabel;
        private VisualElement curriculaDownloadSection;
        private CustomButton curriculaCloseDownloadSection;
        private LinearProgress totalCurriculaProgress;
        private LinearProgress curriculaProgress;
        private CustomLabel curriculaProgressLabel;
        private CustomLabel totalLessonLabel;
        private CustomLabel totalProjectLabel;
        private ScrollView curriculaScrollView;

        //dict/list
        private Dictionary<string, float> curriculaTotalProgressDict = new Dictionary<string, float>();
        private readonly List<CurriculaLessonCardView> curriculaLessonViews = new List<CurriculaLessonCardView>();

        public CurriculaView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CurriculaView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CurriculaView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Every field is bound by element name. The empty-state panel, download section and
        /// spinner start hidden, and the other methods show them later.
        /// </summary>
        protected override void Init()
        {
            spinner = RootVisualElement.Q<SpinningWheel>(CURRICULA_SPINNER);
            emptyCurricula = RootVisualElement.Q<TemplateContainer>(EMPTY_CURRICULA);

            emptyCurricula.Hide();

            totalCurriculaProgress = RootVisualElement.Q<LinearProgress>(TOTAL_CURRICULA_PROGRESS);
            totalCurriculaLabel = RootVisualElement.Q<CustomLabel>(TOTAL_CURRICULA_LABEL);
            totalPercentCurriculaLabel = RootVisualElement.Q<CustomLabel>(TOTAL_PERCENT_CURRICULA_LABEL);
            curriculaDownloadSection = RootVisualElement.Q<VisualElement>(CURRICULA_DOWNLOAD_SECTION);
            curriculaCloseDownloadSection = RootVisualElement.Q<CustomButton>(CURRICULA_CLOSE_DOWNLOAD_SECTION);
            curriculaDownloadSection.Hide();

            curriculaGridview = RootVisualElement.Q<VisualElement>(CURRICULA_GRID_VIEW);
            spinner.Hide();
            curriculaProgressLabel = RootVisualElement.Q<CustomLabel>(CURRICULA_PROGRESS_LABEL);
            curriculaProgress = RootVisualElement.Q<LinearProgress>(CURRICULA_PROGRESS);
            totalLessonLabel = RootVisualElement.Q<CustomLabel>(TOTAL_LESSON_LABEL);
            totalProjectLabel = RootVisualElement.Q<CustomLabel>(TOTAL_PROJECT_LABEL);

            curriculaScrollView = RootVisualElement.Q<ScrollView>(CURRICULA_SCROLL_VIEW);
        }

        public void ShowSpinner()
        {
            spinner.Show();
        }

        public void HideSpinner()
        {
            spinner.Hide();
        }

        /// <summary>
        /// The close button only hides the section. The percentages already recorded in
        /// curriculaTotalProgressDict stay in place.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            curriculaCloseDownloadSection.Button.clicked += (() => curriculaDownloadSection.Hide());
        }

        /// <summary>
        /// Removes the visual children only. curriculaLessonViews and the progress dictionary keep
        /// their entries.
        /// </summary>
        public void ClearCurriculaCards()
        {
            curriculaGridview.Clear();
        }

        public void DisplayEmptyCurricula(bool show)
        {
            emptyCurricula.SetVisible(show);
        }

        /// <summary>
        /// Averages the latest percentage reported per collection. For example, entries of 100 and
        /// 50 give totalLessons 2, totalPercentages 200, a sum of 150 and one completion. That
        /// yields "1 of 2 lessons completed" and 75.00%. The only caller sets an entry first, so
        /// the count is at least 1 and the division never has a zero denominator.
        /// </summary>
        private void UpdateCurriculaProgress()
        {
            int totalLessons = curriculaTotalProgressDict.Count;
            float totalPercentages = totalLessons * 100;
            int completedLessons = 0;
            float currentCompletedProgress = 0;
            foreach (var (key, value) in curriculaTotalProgressDict)
            {
                currentCompletedProgress += value;
                if (value >= 100)
                {
                    completedLessons++;
                }
            }

            // The plural "s" is added only when more than one collection is tracked, so a count of
            // 1 reads "lesson".
            totalCurriculaLabel.Text = $"{completedLessons} of {totalLessons} lesson{((totalLessons > 1) ? "s" : "")} completed";

            float completedProgress = (currentCompletedProgress / totalPercentages) * 100;
            totalPercentCurriculaLabel.Text = $"{completedProgress:F2}%";

            totalCurriculaProgress.UpdateProgress(completedProgress, 500);

            // Only collections that have reported progress are counted. The section hides once
            // every reported collection has reached 100 or more.
            if (completedLessons == totalLessons)
            {
                curriculaDownloadSection.HideAfterMiliseconds(1500);
            }
        }

        /// <summary>
        /// Counts collections as lessons and deduplicates projects with List.Contains. If
        /// collections A{p1,p2} and B{p2,p3} exist and p1 and p2 are viewed, the result is 2
        /// lessons, 3 projects, "2 of 3 completed" and about 66.67%.
        /// </summary>
        private void DisplayOverview(WorkspaceModel workspaceModel)
        {
            float viewedProjects = 0;
            List<ProjectModel> uniqueProjects = new List<ProjectModel>();

            float totalProjects = 0;
            float totalLessons = 0;
            float curriculaProgressPercentage = 0;

            if (workspaceModel.CollectionList.Count > 0)
            {
                workspaceModel.CollectionList.ForEach(collection =>
                {
                    totalLessons++;

                    collection.ProjectList.ForEach(project =>
                    {
                        if (!uniqueProjects.Contains(project))
                        {
                            totalProjects++;
                            viewedProjects += project.UserViewed ? 1 : 0;
                            uniqueProjects.Add(project);
                        }
                    });
                });

                // Collections with no projects would otherwise divide by zero. In that case the
                // percentage stays 0.
                if (totalProjects > 0)
                {
                    curriculaProgressPercentage = (viewedProjects / totalProjects) * 100;
                }
            }

            // The counts are floats, but whole values print without decimals, such as "2 of 3".
            curriculaProgressLabel.Text = $"{viewedProjects} of {totalProjects} completed";
            curriculaProgress.UpdateProgress(curriculaProgressPercentage, 1000);

            totalProjectLabel.Text = totalProjects.ToString();
            totalLessonLabel.Text = totalLessons.ToString();
        }

        /// <summary>
        /// Only a WorkspaceModel updates the view. Any other object is ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is WorkspaceModel workspaceModel)
            {
                DisplayOverview(workspaceModel);
            }
        }

        /// <summary>
        /// Only CurriculaLessonCardView instances are accepted. Each one is stretched to the grid's
        /// full width.
        /// </summary>
        public void AddSubView(View subView)
        {
            if (subView is CurriculaLessonCardView curriculaLessonCardView)
            {
                curriculaLessonViews.Add(curriculaLessonCardView);
                curriculaGridview.Add(curriculaLessonCardView);
                curriculaLessonCardView.RootVisualElement.style.flexGrow = 1;
                curriculaLessonCardView.RootVisualElement.style.width = Length.Percent(100);
                // Every added card empties the dictionary, so the aggregate progress starts over
                // from the next reported percentage.
                curriculaTotalProgressDict.Clear();
            }
        }

        /// <summary>
        /// Wiring is separate from AddSubView. Each call adds a new set of handlers, so calling it
        /// twice for the same card doubles every forwarded event.
        /// </summary>
        public void RegisterSubviewEvents(View subView)
        {
            if (subView is CurriculaLessonCardView curriculaLessonCardView)
            {
                curriculaLessonCardView.EvtProjectClick += (projectId) => { EvtViewProjectDetail.Invoke(projectId); };
                curriculaLessonCardView.EvtViewCurriculaClicked += (collectionId) => { EvtViewCurriculaClicked.Invoke(collectionId); };
                // Reports are keyed by collection id. A later report for the same id overwrites
                // the earlier one instead of adding to it.
                curriculaLessonCardView.EvtDownloading += (collectionId, percent) =>
                {
                    curriculaTotalProgressDict[collectionId] = percent;
                    UpdateCurriculaProgress();
                };
                curriculaLessonCardView.EvtStartDownloadLesson += () =>
                {
                    curriculaDownloadSection.ShowAfterMiliseconds(100);
                };

                curriculaLessonCardView.EvtStartCurriculaScroll += scrollDelta =>
                {
                    // This value is the content height minus the viewport height, which is the
                    // scrollable range. With content 1200 and viewport 800 the range is 400, and
                    // an offset of 350 plus a delta of 100 clamps to 400. Math.Abs keeps the upper
                    // bound non-negative when the content is shorter than the viewport.
                    float contentHeight = curriculaScrollView.contentContainer.worldBound.height - curriculaScrollView.worldBound.height;
                    float runScroll = Mathf.Clamp(curriculaScrollView.scrollOffset.y + scrollDelta, 0, Math.Abs(contentHeight));
                    curriculaScrollView.scrollOffset = new Vector2(curriculaScrollView.scrollOffset.x, runScroll);
                };
            }
        }
    }
}
