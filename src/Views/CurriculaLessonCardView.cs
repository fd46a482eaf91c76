/*
 * Renders one curriculum card and turns its button clicks into events for a controller to handle.
 * Display takes either a CollectionModel, which fills the title, description, progress counts,
 * asset-type icons and asset names, or a ProgressTracker, which switches the card between
 * downloading and launchable states. The two calls share state: the collection stored by the first
 * supplies the Id that download-progress events carry, and the isDownloading flag set by the
 * second stops a later redraw from changing the buttons. Project cards are added as subviews into
 * a horizontal strip. Custom next/prev buttons scroll that strip, wheel movement over it is
 * forwarded as a scroll amount, and button visibility is recomputed after each scroll or layout
 * change.
 */
using System;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class CurriculaLessonCardView : View, ICompositeView
    {
        /// <summary>
        /// Distance in pixels that one next/prev click moves the lesson strip, clamped at both
        /// ends.
        /// </summary>
        private const float SCROLL_BY_PIXEL = 300.0f;
        
        // Constants
        private const string CURRICULA_TITLE_ELEMENT_NAME = "curricula-title";
        private const string CURRICULA_SCROLL_VIEW = "curricula-scroll-view";
        private const string CURRICULA_DOWNLOAD_BTN = "lesson-download-btn";
        private const string CURRICULA_DOWNLOAD_PROGRESS_BTN = "lesson-download-progress";
        private const string CURRICULA_LAUNCH_BTN = "lesson-launch-btn";
        private const string CURRICULA_OPEN_CURRICULA_INFO_BTN = "lesson-open-btn";
        private const string CURRICULA_DELETE_BTN = "lesson-delete-btn";
        private const string CURRICULA_ASSET_NAME_ELEMENT_NAME = "curricula-assets-name";
        private const string CURRICULA_COMPLETED_PROJECT_ELEMENT_NAME = "curricula-completed-project";
        private const string CURRICULA_COMPLETED_PROJECT_LABEL_ELEMENT_NAME = "curricula-completed-project-label";
        private const string CURRICULA_DESCRIPTION_ELEMENT_NAME = "curricula-description";
        private const string CURRICULA_LESSON_GRID_VIEW = "lesson-grid-view";
        private const string CURRICULA_LESSON_SCROLL_VIEW = "lesson-scroll-view";
        private const string CURRICULA_LESSON_SCROLL_NEXT = "lesson-scroll-next";
        private const string CURRICULA_LESSON_SCROLL_PREV = "lesson-scroll-prev";

        private const string CURRICULA_SURFACE_ICON = "curricula-surface-icon";
        private const string CURRICULA_VOLUMETRIC_ICON = "curricula-volumetric-icon";
        private const string CURRICULA_MULTIMEDIA_ICON = "curricula-multimedia-icon";
        private const string CURRICULA_LABEL_ICON = "curricula-label-icon";

        // Events
        public event Action<string> EvtProjectClick = delegate { };
        public event Action<string, float> EvtDownloading = delegate { };
        public event Action EvtStartDownloadLesson = delegate { };
        public event Action<float> EvtStartCurriculaScroll = delegate { };
        public event Action EvtLaunchLesson = delegate { };
        public event Action EvtRefreshId = delegate { };
        public event Action<string> EvtViewCurriculaClicked = delegate {};
        public event Action EvtDeleteLesson = delegate { };
        
        // Properties
        private Label titleLabel;
        private CustomLabel description;
        private RadialProgress radialDownloadProgress;
        private CustomButton downloadBtn;
        private CustomButton launchBtn;
        private CustomButton openCurriculaInfoBtn;
        private CustomButton deleteBtn;
        private CustomLabel assetNameList;
        private LinearProgress completedProjectProgress;
        private CustomLabel completedProjectProgressLabel;
        private VisualElement lessonGridView;
        private ScrollView lessonScrollView;
        private CustomButton lessonScrollNext;
        private CustomButton lessonScrollPrev;
        private ScrollView curriculaScrollView;
        private Icon surfaceIcon;
        private Icon volumetricIcon;
        private Icon multimediaIcon;
        private Icon labelIcon;
        private readonly List<CurricularProjectCardView> curriculaProjectCardViews = new List<CurricularProjectCardView>();

        /// <summary>
        /// True while a download is in progress; DisplayLesson then leaves the download and launch
        /// buttons as ShowDownloadProgress set them.
        /// </summary>
        private bool isDownloading;
        /// <summary>
        /// Last collection passed to DisplayLesson; ShowDownloadProgress reads its Id, so a
        /// collection has to be displayed before any progress tracker.
        /// </summary>
        private CollectionModel _collection;

        #region Constructors

        public CurriculaLessonCardView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CurriculaLessonCardView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CurriculaLessonCardView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        #endregion

        #region Methods

        protected override void Init()
        {
            titleLabel = RootVisualElement.Q<Label>(CURRICULA_TITLE_ELEMENT_NAME);
            radialDownloadProgress = RootVisualElement.Q<RadialProgress>(CURRICULA_DOWNLOAD_PROGRESS_BTN);
            downloadBtn = RootVisualElement.Q<CustomButton>(CURRICULA_DOWNLOAD_BTN);
            launchBtn = RootVisualElement.Q<CustomButton>(CURRICULA_LAUNCH_BTN);
            openCurriculaInfoBtn = RootVisualElement.Q<CustomButton>(CURRICULA_OPEN_CURRICULA_INFO_BTN);
            deleteBtn = RootVisualElement.Q<CustomButton>(CURRICULA_DELETE_BTN);
            assetNameList = RootVisualElement.Q<CustomLabel>(CURRICULA_ASSET_NAME_ELEMENT_NAME);
            completedProjectProgress = RootVisualElement.Q<LinearProgress>(CURRICULA_COMPLETED_PROJECT_ELEMENT_NAME);
            completedProjectProgress.ShowOnlyLinearProgress = true;
            completedProjectProgressLabel = RootVisualElement.Q<CustomLabel>(CURRICULA_COMPLETED_PROJECT_LABEL_ELEMENT_NAME);
            description = RootVisualElement.Q<CustomLabel>(CURRICULA_DESCRIPTION_ELEMENT_NAME);
            surfaceIcon = RootVisualElement.Q<Icon>(CURRICULA_SURFACE_ICON);
            volumetricIcon = RootVisualElement.Q<Icon>(CURRICULA_VOLUMETRIC_ICON);
            multimediaIcon = RootVisualElement.Q<Icon>(CURRICULA_MULTIMEDIA_ICON);
            labelIcon = RootVisualElement.Q<Icon>(CURRICULA_LABEL_ICON);

            lessonGridView = RootVisualElement.Q<VisualElement>(CURRICULA_LESSON_GRID_VIEW);
            lessonScrollView = RootVisualElement.Q<ScrollView>(CURRICULA_LESSON_SCROLL_VIEW);
            lessonScrollNext = RootVisualElement.Q<CustomButton>(CURRICULA_LESSON_SCROLL_NEXT);
            lessonScrollPrev = RootVisualElement.Q<CustomButton>(CURRICULA_LESSON_SCROLL_PREV);
            // Tags the grid and all six buttons with DrawerContainerView's
            // NO_EFFECT_CLICK_OUTSIDE_CLASS, so any click-outside handling keyed on that class
            // covers them.
            lessonGridView.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            lessonScrollNext.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            lessonScrollPrev.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            launchBtn.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            openCurriculaInfoBtn.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            downloadBtn.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            deleteBtn.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
        }

        /// <summary>
        /// Counts each distinct project once, using List.Contains, and the viewed ones among them.
        /// Example: projects [A, B, A] with only A viewed gives total 2, viewed 1, progress 50 and
        /// label "1 / 2".
        /// </summary>
        private void UpdateCompletedProject(CollectionModel collection)
        {
            List<ProjectModel> uniqueProjects = new List<ProjectModel>();
            float totalProjects = 0;
            float viewedProjects = 0;
            float progress = 0;

            collection.ProjectList.ForEach(project =>
            {
                if(!uniqueProjects.Contains(project))
                {
                    totalProjects++;
                    viewedProjects += project.UserViewed ? 1 : 0;
                    uniqueProjects.Add(project);
                }
            });

            // Guards against dividing by zero: an empty project list yields 0 percent.
            progress = totalProjects > 0 ? viewedProjects / totalProjects * 100 : 0;
            completedProjectProgress.UpdateProgress(progress);
            completedProjectProgressLabel.Text = $"{viewedProjects} / {totalProjects}";
        }

        /// <summary>
        /// Stores the collection for later progress events, hides the radial indicator, and only
        /// picks download or launch when no download is running.
        /// </summary>
        private void DisplayLesson(CollectionModel collection)
        {
            _collection = collection;
            titleLabel.text = collection.Name;
            description.Text = collection.Description;

            radialDownloadProgress.Hide();

            UpdateCompletedProject(collection);
            if (!isDownloading)
            {
                // Any project not yet downloaded shows the download button; an empty list makes
                // Exists false and shows launch.
                if (collection.ProjectList.Exists(e => !e.IsDownloaded))
                {
                    downloadBtn.Show();
                    launchBtn.Hide();
                }
                else
                {
                    launchBtn.Show();
                    downloadBtn.Hide();
                }
            }

            DisplayAssetTypeIcons(collection);
            DisplayAssetNames(collection);
        }

        /// <summary>
        /// Each icon is shown when at least one project has that asset type or a setting label,
        /// ORing the flags over every project.
        /// </summary>
        private void DisplayAssetTypeIcons(CollectionModel collection)
        {
            var hasSurface = false;
            var hasVolumetric = false;
            var hasMultimedia = false;
            var hasLabelled = false;
            
            collection.ProjectList.ForEach(project =>
            {
                // Merges the project's list of asset types into one flags value so HasFlag can
                // test each type.
                var assetTypes = AssetTypeExtensions.UnionAssetTypes(project.AssetTypes);
                if (assetTypes.HasFlag(AssetType.Surface))
                {
                    hasSurface = true;
                }

                if (assetTypes.HasFlag(AssetType.Volumetric))
                {
                    hasVolumetric = true;
                }

                if (assetTypes.HasFlag(AssetType.Multimedia))
                {
                    hasMultimedia = true;
                }

                if (project.HasAssetSettingLabel)
                {
                    hasLabelled = true;
                }
            });
            
            surfaceIcon.SetVisible(hasSurface);
            volumetricIcon.SetVisible(hasVolumetric);
            multimediaIcon.SetVisible(hasMultimedia);
            labelIcon.SetVisible(hasLabelled);
        }

        /// <summary>
        /// Joins every asset name across every project with ", ", keeping duplicates; the text is
        /// empty when no project has assets.
        /// </summary>
        private void DisplayAssetNames(CollectionModel collection)
        {
            string assetNames = "";
            collection.ProjectList.ForEach(project =>
            {
                project.AssetList.ForEach(asset =>
                {
                    assetNames += (assetNames == "" ? "" : ", ") + asset.Name;
                });
            });
            assetNameList.Text = assetNames;
        }

        /// <summary>
        /// A finished tracker clears the flag and, after 1000 ms, shows launch and hides download
        /// and the radial indicator. An unfinished tracker hides both buttons and shows the live
        /// percentage.
        /// </summary>
        private void ShowDownloadProgress(ProgressTracker progressTracker)
        {
            if (progressTracker.IsEnded)
            {
                isDownloading = false;
                launchBtn.ShowAfterMiliseconds(1000L);
                downloadBtn.HideAfterMiliseconds(1000L);
                radialDownloadProgress.HideAfterMiliseconds(1000L);
            }
            else
            {
                isDownloading = true;
                downloadBtn.Hide();
                launchBtn.Hide();
                radialDownloadProgress.Show();
                // Raised before the radial indicator updates, with the stored collection's Id and
                // the same percentage.
                EvtDownloading(_collection.Id, (float)progressTracker.GetCompletionPercent());
                radialDownloadProgress.UpdateProgress((float)progressTracker.GetCompletionPercent());
            }
        }
        
        protected override void RegisterCallbacks()
        {
            // Scroll callback
            lessonScrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;

            // Block the scrollview scroll event
            lessonScrollView.RegisterCallback<WheelEvent>(evt =>   
            {
                // The computed delta reduces to evt.delta.y, so vertical wheel movement is
                // forwarded as a horizontal scroll amount. Registering for TrickleDown runs this
                // on the way down to the target, and StopPropagation keeps the event from
                // travelling further along its path.
                float horizontalSpaceContentAfter = lessonScrollView.contentContainer.worldBound.width;
                float horizontalSpaceViewAfter = lessonScrollView.worldBound.width;
                float scrollOffsetX = lessonScrollView.scrollOffset.x;
                float horizontalPosition = scrollOffsetX + evt.delta.y;
                var deltaInX = horizontalPosition - scrollOffsetX;

                EvtStartCurriculaScroll(deltaInX);
                
                evt.StopPropagation();
            }, TrickleDown.TrickleDown);
            
            lessonScrollView.RegisterCallback<PointerMoveEvent>(evt =>   
            {
                // Stops pointer moves over the strip in the trickle-down phase, so no later
                // handler receives them.
                evt.StopImmediatePropagation();    
            }, TrickleDown.TrickleDown);

            // Custom scroll button callback.
            lessonScrollNext.Button.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                // The furthest offset is content width minus view width. Example: content 1000 and
                // view 400 give a maximum of 600, so an offset of 450 moves to min(750, 600) =
                // 600.
                float contentWidth = lessonScrollView.contentContainer.worldBound.width;
                float viewWidth = lessonScrollView.worldBound.width;
                float maxHorizontalPosition = contentWidth - viewWidth;

                float scrollOffsetX = lessonScrollView.scrollOffset.x;
                float targetOffsetX = UnityEngine.Mathf.Min(scrollOffsetX + SCROLL_BY_PIXEL, maxHorizontalPosition);
                // The vertical offset is reset to 0; the strip scrolls only horizontally.
                lessonScrollView.scrollOffset = new UnityEngine.Vector2(targetOffsetX, 0);
                UpdateScrollButtonVisibility();
            });
            lessonScrollPrev.Button.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                float scrollOffsetX = lessonScrollView.scrollOffset.x;
                // Clamped at 0, so an offset of 200 moves to max(-100, 0) = 0.
                float targetOffsetX = UnityEngine.Mathf.Max(scrollOffsetX - SCROLL_BY_PIXEL, 0);
                lessonScrollView.scrollOffset = new UnityEngine.Vector2(targetOffsetX, 0);
                UpdateScrollButtonVisibility();
            });

            lessonScrollView.RegisterCallback<GeometryChangedEvent>(evt =>
            {
                // Layout changes such as added cards or a resize alter the widths, so visibility
                // is recomputed.
                UpdateScrollButtonVisibility();
            });

            // Handle mouse wheel events
            lessonScrollView.RegisterCallback<WheelEvent>(evt =>
            {
                UpdateScrollButtonVisibility();
            });

            downloadBtn.Button.RegisterCallback<ClickEvent>(evt =>
            {
                // Stopping propagation keeps the click from also reaching handlers on the
                // enclosing card.
                evt.StopPropagation();
                EvtStartDownloadLesson();
            }); 
            launchBtn.Button.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                EvtLaunchLesson();
            });

            deleteBtn.Button.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                EvtDeleteLesson();
            });

            openCurriculaInfoBtn.Button.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                // EvtRefreshId fires first so a subscriber can update Id through SetId before Id
                // is read for EvtViewCurriculaClicked.
                EvtRefreshId?.Invoke();
                EvtViewCurriculaClicked?.Invoke(Id);
            });
        }
        public override void Display(in object obj)
        {
            // Both checks run independently, and any other object type is ignored.
            if (obj is CollectionModel collection)
            {
                DisplayLesson(collection);
            }

            if (obj is ProgressTracker progressTracker)
            {
                ShowDownloadProgress(progressTracker);
            }
        }

        public void ClearProjectCards()
        {
            lessonGridView?.Clear();
        }
        
        public void AddSubView(View subView)
        {
            // Only CurricularProjectCardView subviews are kept and placed in the grid; any other
            // view is silently ignored.
            if (subView is CurricularProjectCardView projectView)
            {
                curriculaProjectCardViews.Add(projectView);
                lessonGridView.Add(projectView);
            }
        }

        public void BringToFrontProjectCardView(string projectId)
        {
            // projectId must match a subview's Id. BringToFront moves that card last among its
            // siblings so it draws on top.
            var view = SubviewList.Find(view => view.Id == projectId);
            view.RootVisualElement.BringToFront();
        }

        public void RegisterSubviewEvents(View subView)
        {
            if (subView is CurricularProjectCardView projectView)
            {
                // Forwards a project card's click as this card's EvtProjectClick with the same
                // project id.
                projectView.EvtProjectClick += projectId => { EvtProjectClick(projectId); };
            }
        }

        public void SetId(string id)
        {
            Id = id;
        }
        #endregion
        private void UpdateScrollButtonVisibility()
        {
            // Prev hides at offset 0 or less. Next hides once the offset reaches content width
            // minus view width. When content is narrower than the view, for example 300 against
            // 400, that maximum is -100, so next is hidden at offset 0.
            lessonScrollPrev.style.display = lessonScrollView.scrollOffset.x <= 0 ? DisplayStyle.None : DisplayStyle.Flex;
            float contentWidth = lessonScrollView.contentContainer.worldBound.width;
            float viewWidth = lessonScrollView.worldBound.width;
            float maxHorizontalPosition = contentWidth - viewWidth;
            lessonScrollNext.style.display = lessonScrollView.scrollOffset.x >= maxHorizontalPosition ? DisplayStyle.None : DisplayStyle.Flex;
        }
    }
}
