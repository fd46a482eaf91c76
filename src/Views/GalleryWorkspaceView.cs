using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Dravinor.Collections;
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using Dravinor.Data;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    /// <summary>
    /// A view that showcase user's workspace in their user account.
    /// </summary>
    public class GalleryWorkspaceView : View, ICompositeView
    {
        private const string WORKSPACE_DROPDOWN = "gallery-workspace-dropdown";
        private const string WORKSPACE_DROPDOWN_APP = "gallery-workspace-dropdown-app";
        private const string PROJECT_GRIDVIEW_CONTAINER = "project-scroll-view";
        private const string PROJECT_GRIDVIEW = "gallery-project-gridview";
        
        private const string SPINNER = "SpinningWheelGallery";
        
        private const string SEARCH_FIELD = "search-field";

        private const string REFRESH_WORKSPACE = "workspace-refresh";
        private const string EDIT_WORKSPACE = "workspace-edit-button";

        private const string WORKSPACE_BUTTON_CONTAINER = "workspace-button-container";
        private const string WORKSPACE_FILTER_BUTTON = "workspace-filter-button";
        private const string WORKSPACE_SORT_BUTTON = "workspace-sort-button";
        private const string WORKSPACE_LIST_VIEW_BUTTON = "workspace-list-view-button";
        private const string WORKSPACE_CARD_VIEW_BUTTON = "workspace-card-view-button";
        private const string WORKSPACE_EXPORT_CSV_BUTTON = "workspace-export-csv-button";

        private const string WORKSPACE_FILTER_BUBBLE = "workspace-filter-bubble";
        private const string WORKSPACE_SORT_BUBBLE = "workspace-sort-bubble";

        private const string FILTER_POPUP_WINDOW = "filter-options-popup";
        private const string SORT_POPUP_WINDOW = "sort-options-popup";

        private const string FILTER_ASSET_TYPE_GROUP = "filter__asset-type-group";
        private const string FILTER_SURFACE_SUBTYPE_GROUP = "filter__surface-subtype-group";
        private const string FILTER_MULTIMEDIA_SUBTYPE_GROUP = "filter__multimedia-subtype-group";
        private const string FILTER_VOLUMETRIC_SUBTYPE_GROUP = "filter__volumetric-subtype-group";
        private const string FILTER_LABEL_TOGGLE = "filter__label-toggle";
        private const string ASSET_SUBTYPE_FILTER_DIVIDER = "filter__asset-subtype-divider";
        private const string CLEAR_ALL_FILTER_BUTTON = "filter__clear-all-button";

        private const string NAME_SORT_BUTTON_ASCENDING = "name-sort__button--ascending";
        private const string NAME_SORT_BUTTON_DESCENDING = "name-sort__button--descending";

        private const string TYPE_SORT_BUTTON_ASCENDING = "type-sort__button--ascending";
        private const string TYPE_SORT_BUTTON_DESCENDING = "type-sort__button--descending";

        private const string NAME_SORT_TOGGLE = "name-sort__toggle";
        private const string TYPE_SORT_TOGGLE = "type-sort__toggle";
        private const string ASSESSMENT_ITEM = "assessment-item";
        private const string STUDIO_INQUIRY_PANEL = "CardioscapeStudioInquiryPanel";
        private const string STUDIO_INQUIRY_BUTTON = "submit-studio-inquiry";

        /// <summary>
        /// Delegate to request an edit workspace
        /// </summary>
        public event Action EvtWorkspaceEditingRequested = () => {};

        /// <summary>
        /// Delegate fired when selected workspace dropdown value is changed
        /// </summary>
        public event Action<string> EvtSelectedWorkspaceChanged = _ => {};

        /// <summary>
        /// Delegate fired to request reloading of user's workspaces and projects
        /// </summary>
        public event Action EvtReloadWorkspace = () => {};

        /// <summary>
        /// Delegate fired when the studio inquiry popup should be submitted.
        /// </summary>
        public event Action EvtSubmitStudioInquiry;

        /// <summary>
        /// Breakpoint that determines number of project card on a row
        /// </summary>
        private enum BreakPointScreen
        {
            BREAK_POINT_4 = 1600,
            BREAK_POINT_3 = 1400,
            BREAK_POINT_2 = 1100,
            BREAK_POINT_1 = 400,
            BREAK_POINT_0 = 100
        }
        
        /// <summary>
        /// Responsive modes for navigation elements based on screen size
        /// </summary>
        private enum NavbarMode
        {
            /// <summary>
            /// Full size mode: Show everything with full navigation elements
            /// </summary>
            FullSize,
            /// <summary>
            /// Compact mode 1: Hide corpus dropdown, filter, and sort dropdowns
            /// </summary>
            Compact1,
            /// <summary>
            /// Compact mode 2: Hide selected dropdown choices for corpus and search dropdowns.
            /// Hide filter and sort dropdowns
            /// </summary>
            Compact2,
            /// <summary>
            /// Compact mode 3: Hide selected dropdown choices for corpus, search, 
            /// Hide prefix dropdown text for corpus and search dropdown, filter and sort dropdowns
            /// </summary>
            Compact3
        }

        /// <summary>
        /// Last sortable column for list view; used when no column is actively sorted.
        /// </summary>
        private enum ListViewSortColumn
        {
            Name,
            Created,
            IPCCC,
            CaptureID
        }

        /// <summary>
        /// Gets or sets whether to force show project card container
        /// </summary>
        public static bool DoesForceShowProjectCardContainer = false;

        private ListViewSortColumn listViewSortColumn = ListViewSortColumn.Name;
        private bool isListViewNameSortAsc = true;
        private bool isListViewCreatedSortAsc = true;
        private bool isListViewIpcccSortAsc = true;
        private bool isListViewCaptureIdSortAsc = true;
        private UserModel displayedUser;
        private WorkspaceModel displayedWorkspace;

        private DropdownField workspaceDropdown;
        private DropdownApp workspaceDropdownApp;
        private DropdownApp searchFieldDropdownApp;
        // assessment menu handling
        private CustomButton assessmentMenuItem;

        private ScrollView projectCardGridContainer;
        private VisualElement projectCardGrid;
        private SearchDropdownController searchFieldController;

        /// <summary>
        /// Refresh workspace button
        /// </summary>
        private Button refreshWorkspaceButton;

        /// <summary>
        /// Opens the edit workspace panel
        /// </summary>
        private CustomButton editWorkspaceButton;

        /// <summary>
        /// A spinner while the project cards are being loaded
        /// </summary>
        private SpinningWheel spinner;
        
        //for filter sort bubble
        private VisualElement workspaceButtonContainer;
        private Button filterButton;
        private Button sortButton;
        private CustomButton listViewButton;
        private CustomButton cardViewButton;
        private Popup filterPopup;
        private Popup sortPopup;
        private Bubble filterBubble;
        private Bubble sortBubble;
        private CustomButton clearAllFilterButton;
        private ToggleButtonGroup assetTypeFilterGroup;
        private ToggleButtonGroup surfaceSubtypeFilterGroup;
        private ToggleButtonGroup multimediaSubtypeFilterGroup;
        private ToggleButtonGroup volumetricSubtypeFilterGroup;
        private CustomToggle labelFilterToggle;
        private Divider assetSubtypeFilterDivider;

        private AssetType filterOptions = AssetType.None;
        private AssetSubType subTypeFilterOptions = AssetSubType.None;
        
        private ToggleButton nameSortAscButton;
        private ToggleButton nameSortDescButton;
        private ToggleButton typeSortAscButton;
        private ToggleButton typeSortDescButton;
        private CustomToggle nameSortToggle;
        private CustomToggle typeSortToggle;

        private readonly List<ProjectCardView> projectCardViews = new List<ProjectCardView>();

        private bool isAllProjectFinishedLoading = false;
        private int loadedSubviewCounter = 0;
        private string selectedProjectId;

        private CreateWorkspacePanelView createWorkspacePanelView;
        private ShareProjectPanelView shareProjectPanelView;

        private ProjectInfoView projectInfoView;
        private CurriculaLessonInfoView curriculaLessonInfoView;
        private CreateProjectView createProjectView;
        private CreateCurriculaView createCurriculaView;
        private AddAssetPanelView addAssetPanelView;

        private EditWorkspacePanelView editWorkspacePanelView;

        //Not Implemented or used yet
        private LicensePanelView licensePanelView;

        private ProjectCardView clickedCard;

        private VisualElement inquiryPanel;
        private Button inquiryButton;

        private bool isListViewMode;
        private VisualElement projectListView;
        private CustomButton exportCsvButton;

        /// <summary>
        /// Constructor of the Gallery View using UIDocument
        /// </summary>
        /// <param name="uiDocument">Cardioscape's UIDocument</param>
        /// <param name="rootVisualElementId">Root visual element Id</param>
        /// <param name="viewId">View Id</param>
        public GalleryWorkspaceView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : 
            base(uiDocument, rootVisualElementId, viewId)
        {
            
        }

        /// <summary>
        /// Constructs this View using a root visual element and View Id
        /// </summary>
        /// <param name="rootVisualElement">VisualElement of the root node</param>
        /// <param name="viewId">view Id</param>
        public GalleryWorkspaceView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {

        }

        /// <summary>
        /// Constructor of the Gallery View using TVA
        /// </summary>
        /// <param name="visualTreeAsset">Reference to the visual tree asset</param>
        /// <param name="viewId"> Reference to the view id</param>
        public GalleryWorkspaceView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
            
        }

        /// <summary>
        /// Initialize this view's elements
        /// </summary>
        protected override void Init()
        {
            spinner = RootVisualElement.Q<SpinningWheel>(SPINNER);
            spinner.Hide();
            workspaceDropdown = RootVisualElement.Q<DropdownField>(WORKSPACE_DROPDOWN);
            workspaceDropdownApp = RootVisualElement.Q<DropdownApp>(WORKSPACE_DROPDOWN_APP);
            refreshWorkspaceButton = RootVisualElement.Q<Button>(REFRESH_WORKSPACE);
            editWorkspaceButton = RootVisualElement.Q<CustomButton>(EDIT_WORKSPACE);
            searchFieldDropdownApp = (DropdownApp)RootVisualElement.Q<DropdownField>(SEARCH_FIELD).parent;
            projectCardGridContainer = RootVisualElement.Q<ScrollView>(PROJECT_GRIDVIEW_CONTAINER);
            projectCardGrid = RootVisualElement.Q<VisualElement>(PROJECT_GRIDVIEW);
            //new filter sort buble code
            workspaceButtonContainer = RootVisualElement.Q<VisualElement>(WORKSPACE_BUTTON_CONTAINER);
            filterButton = RootVisualElement.Q<Button>(WORKSPACE_FILTER_BUTTON);
            sortButton = RootVisualElement.Q<Button>(WORKSPACE_SORT_BUTTON);
            clearAllFilterButton = RootVisualElement.Q<CustomButton>(CLEAR_ALL_FILTER_BUTTON);
            filterBubble = RootVisualElement.Q<Bubble>(WORKSPACE_FILTER_BUBBLE);
            sortBubble = RootVisualElement.Q<Bubble>(WORKSPACE_SORT_BUBBLE);
            // Bubbles start at 0 so the navbar hides them until a filter or sort is active.
            if (filterBubble != null) filterBubble.Value = 0;
            if (sortBubble != null) sortBubble.Value = 0;
            listViewButton = RootVisualElement.Q<CustomButton>(WORKSPACE_LIST_VIEW_BUTTON);
            cardViewButton = RootVisualElement.Q<CustomButton>(WORKSPACE_CARD_VIEW_BUTTON);
            if (workspaceButtonContainer != null)
            {
                // Insert list view button adjacent to sort button
                if (sortButton != null && sortButton.parent == workspaceButtonContainer)
                {
                    int sortIndex = workspaceButtonContainer.IndexOf(sortButton);
                    // The list button goes right after the sort button when both share the
                    // container. Otherwise it goes at the end.
                    workspaceButtonContainer.Insert(sortIndex + 1, listViewButton);
                }
                else
                {
                    workspaceButtonContainer.Add(listViewButton);
                }
            }
            
            // Create list view container (same structure as create project)
            projectListView = new VisualElement
            {
                name = "gallery-project-listview",
                style =
                {
                    display = DisplayStyle.None,
                    flexDirection = FlexDirection.Column,
                    marginTop = 10,
                    marginLeft = 10,
                    marginRight = 10
                }
            };
            
            // Add list view to scroll view container (like create project)
            projectCardGridContainer.Add(projectListView);
            exportCsvButton = RootVisualElement.Q<CustomButton>(WORKSPACE_EXPORT_CSV_BUTTON);
            if (workspaceButtonContainer != null)
            {
                // Insert export CSV button adjacent to list view button
                if (listViewButton != null && listViewButton.parent == workspaceButtonContainer)
                {
                    int listIndex = workspaceButtonContainer.IndexOf(listViewButton);
                    // The export button sits right after the list button, which depends on the
                    // list button having been placed first.
                    workspaceButtonContainer.Insert(listIndex + 1, exportCsvButton);
                }
                else
                {
                    workspaceButtonContainer.Add(exportCsvButton);
                }
            }
            filterPopup = RootVisualElement.Q<Popup>(FILTER_POPUP_WINDOW);
            sortPopup = RootVisualElement.Q<Popup>(SORT_POPUP_WINDOW);
            assetTypeFilterGroup = filterPopup.Q<ToggleButtonGroup>(FILTER_ASSET_TYPE_GROUP);
            surfaceSubtypeFilterGroup = filterPopup.Q<ToggleButtonGroup>(FILTER_SURFACE_SUBTYPE_GROUP);
            multimediaSubtypeFilterGroup = filterPopup.Q<ToggleButtonGroup>(FILTER_MULTIMEDIA_SUBTYPE_GROUP);
            volumetricSubtypeFilterGroup = filterPopup.Q<ToggleButtonGroup>(FILTER_VOLUMETRIC_SUBTYPE_GROUP);
            assetSubtypeFilterDivider = filterPopup.Q<Divider>(ASSET_SUBTYPE_FILTER_DIVIDER);
            labelFilterToggle = RootVisualElement.Q<CustomToggle>(FILTER_LABEL_TOGGLE);
            
            surfaceSubtypeFilterGroup.Hide();
            multimediaSubtypeFilterGroup.Hide();
            volumetricSubtypeFilterGroup.Hide();
            assetSubtypeFilterDivider.Hide();
            
            nameSortAscButton = RootVisualElement.Q<ToggleButton>(NAME_SORT_BUTTON_ASCENDING);
            nameSortDescButton = RootVisualElement.Q<ToggleButton>(NAME_SORT_BUTTON_DESCENDING);
            typeSortAscButton = RootVisualElement.Q<ToggleButton>(TYPE_SORT_BUTTON_ASCENDING);
            typeSortDescButton = RootVisualElement.Q<ToggleButton>(TYPE_SORT_BUTTON_DESCENDING);
            nameSortToggle = RootVisualElement.Q<CustomToggle>(NAME_SORT_TOGGLE);
            typeSortToggle = RootVisualElement.Q<CustomToggle>(TYPE_SORT_TOGGLE);
            //label sorting end

            inquiryPanel = RootVisualElement.Q<VisualElement>(STUDIO_INQUIRY_PANEL);
            inquiryButton = RootVisualElement.Q<Button>(STUDIO_INQUIRY_BUTTON);

            assessmentMenuItem = RootVisualElement.Q<CustomButton>(ASSESSMENT_ITEM);
            assessmentMenuItem.Hide();
            
            ClearProjectCards();
            UpdateNavbarViewModeButtonVisibility();
          
        }

        /// <summary>
        /// Display the assessment menu if studio mode is enabled and the demo assessment has entries.
        /// </summary>
        public void DisplayAssessmentMenu()
        {
            bool assessmentAvailable = AppSession.Assessment.quizzes.Count > 0;
            
            Logger.LogDebug("DisplayAssessmentMenu: " + assessmentAvailable);

            assessmentMenuItem.SetVisible(assessmentAvailable);
        }

        /// <summary>
        /// Register callbacks for UI widgets that reside in this view
        /// </summary>
        protected override void RegisterCallbacks()
        {
            searchFieldDropdownApp.EvtCustomSearch += ApplySearchString;
            searchFieldDropdownApp.Dropdown.RegisterValueChangedCallback(evt =>
            {
                ApplySearchDropdown(evt.newValue);
            });
            workspaceDropdownApp.EvtUtilButtonClicked += () =>
            {
                createWorkspacePanelView.ShowPanel();
            };

            refreshWorkspaceButton.clicked += () =>
            {
                EvtReloadWorkspace();
            };
            editWorkspaceButton.Button.clicked += () =>
            {
                EvtWorkspaceEditingRequested();
            };
            workspaceDropdown.RegisterValueChangedCallback(evt =>
            {
                //when changing workspace, reset "free" fields (search bar, tag filter, asset type filter)
                searchFieldDropdownApp.ResetValues();
                // The search is reset before the change is raised, so the new workspace starts
                // unfiltered by text.
                EvtSelectedWorkspaceChanged?.Invoke(evt.newValue);
                projectInfoView?.CloseProjectInfo();
                addAssetPanelView?.ClosePanel();
                curriculaLessonInfoView?.ClosePanel();
                createProjectView?.ClosePanel();
                createCurriculaView?.ClosePanel();
            });
            filterButton.clicked += () =>
            {
                filterPopup.ShowAndFocus();
            };
            sortButton.clicked += () =>
            {
                sortPopup.ShowAndFocus();
            };
            listViewButton.Button.clicked += ToggleListViewMode;
            cardViewButton.Button.clicked += ToggleListViewMode;
            exportCsvButton.Button.clicked += DownloadListViewCsv;
            // filter AssetType callbacks. Only one AssetType can be selected at a time
            clearAllFilterButton.Button.clicked += () =>
            {
                filterOptions = AssetType.None;
                // A state of 0 with length 3 means none of the three asset-type buttons is on. The
                // length must match the button count.
                assetTypeFilterGroup.value = new ToggleButtonGroupState(0, 3);
                ResetAllSubtypeFilterGroup();
                ApplyFilter();
            };
            assetTypeFilterGroup.RegisterValueChangedCallback(evt =>
            {
                // The group value is the whole selection, so the options are rebuilt from None and
                // never accumulated. Subtype choices are cleared because the groups they belong to
                // may disappear.
                filterOptions = AssetType.None;
                ResetAllSubtypeFilterGroup();
                
                // Labelled lives in the same flags but comes from a separate toggle. It has to be
                // put back after the reset just above.
                if (labelFilterToggle.value) filterOptions |= AssetType.Labelled;

                // Convert ToggleButtonGroupState to binary string and process bits
                string binaryString = evt.newValue.ToString();
                
                // Process bits from right to left (little-endian)
                int length = binaryString.Length;
                
                // Bit 0 (rightmost)
                if (length >= 1 && binaryString[length - 1] == '1')
                {
                    filterOptions |= AssetType.Surface;
                }
                
                // Bit 1
                if (length >= 2 && binaryString[length - 2] == '1')
                {
                    filterOptions |= AssetType.Multimedia;
                }
                
                // Bit 2 (leftmost for 3-bit)
                if (length >= 3 && binaryString[length - 3] == '1')
                {
                    filterOptions |= AssetType.Volumetric;
                }

                UpdateSubtypeVisibility();
                ApplyFilter();
            });
            
            surfaceSubtypeFilterGroup.RegisterValueChangedCallback(evt =>
            {
                // Each subtype group rebuilds subTypeFilterOptions from None. Picking in one group
                // therefore drops whatever was picked in another group.
                subTypeFilterOptions = AssetSubType.None;
                // Convert ToggleButtonGroupState to binary string and process bits
                string binaryString = evt.newValue.ToString();
                
                // Process bits from right to left (little-endian)
                int length = binaryString.Length;
                
                // Bit 0 (rightmost)
                if (length >= 1 && binaryString[length - 1] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Photogrammetry;
                }
                
                // Bit 1
                if (length >= 2 && binaryString[length - 2] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Sculpted;
                }
                
                // Bit 2 (leftmost for 3-bit)
                if (length >= 3 && binaryString[length - 3] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Segmented;
                }
                
                ApplyFilter();
            });
            multimediaSubtypeFilterGroup.RegisterValueChangedCallback(evt =>
            {
                subTypeFilterOptions = AssetSubType.None;
                // Convert ToggleButtonGroupState to binary string and process bits
                string binaryString = evt.newValue.ToString();
                
                // Process bits from right to left (little-endian)
                int length = binaryString.Length;
                
                // Bit 0 (rightmost)
                if (length >= 1 && binaryString[length - 1] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Video;
                }
                
                // Bit 1
                if (length >= 2 && binaryString[length - 2] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Image;
                }
                
                // Bit 2
                if (length >= 3 && binaryString[length - 3] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Audio;
                }
                
                // Bit 3 (leftmost for 4-bit)
                if (length >= 4 && binaryString[length - 4] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.AssetRecording;
                }
                
                ApplyFilter();
            });
            volumetricSubtypeFilterGroup.RegisterValueChangedCallback(evt =>
            {
                subTypeFilterOptions = AssetSubType.None;
                // Convert ToggleButtonGroupState to binary string and process bits
                string binaryString = evt.newValue.ToString();
                
                // Process bits from right to left (little-endian)
                int length = binaryString.Length;
                
                // Bit 0 (rightmost)
                if (length >= 1 && binaryString[length - 1] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.CT;
                }
                
                // Bit 1
                if (length >= 2 && binaryString[length - 2] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.MRI;
                }
                
                // Bit 2 (leftmost for 3-bit)
                if (length >= 3 && binaryString[length - 3] == '1')
                {
                    subTypeFilterOptions |= AssetSubType.Echo;
                }
                
                ApplyFilter();
            });
            labelFilterToggle.RegisterValueChangedCallback(evt =>
            {
                if (evt.newValue) filterOptions |= AssetType.Labelled;
                else filterOptions &= ~AssetType.Labelled;
                ApplyFilter();
            });
            //label filter end
            
            //label sorting
            nameSortToggle.RegisterValueChangedCallback(evt =>
            {
                AppSession.GallerySceneData.DoesSortProjectsByName = evt.newValue;
                // Turning one sort toggle on turns the other off. That toggle's callback then sees
                // this one already on and skips ResetSort.
                if (evt.newValue)
                {
                    typeSortToggle.value = false;
                    ApplySort();
                }
                else
                {
                    // Sorting is reset only when both toggles end up off.
                    if (!typeSortToggle.value)
                    {
                        ResetSort();
                    }
                }
            });
            typeSortToggle.RegisterValueChangedCallback(evt =>
            {
                AppSession.GallerySceneData.DoesSortProjectsByTypeCount = evt.newValue;
                if (evt.newValue)
                {
                    nameSortToggle.value = false;
                    ApplySort();
                }
                else
                {
                    if (!nameSortToggle.value)
                    {
                        ResetSort();
                    }
                }
            });
            
            typeSortAscButton.clicked += () =>
            {
                typeSortDescButton.IsSelected = false;
                AppSession.GallerySceneData.IsTypeSortAscEnabled = true;

                // The direction is saved even when name or type sorting is off, so it applies the
                // next time sorting is turned on.
                if (typeSortToggle.value)
                {
                    SortProjectCardsByAssetTypeCount();
                }
            };
            typeSortDescButton.clicked += () =>
            {
                typeSortAscButton.IsSelected = false;
                AppSession.GallerySceneData.IsTypeSortAscEnabled = false;

                if (typeSortToggle.value)
                {
                    SortProjectCardsByAssetTypeCount();
                }
            };
            nameSortAscButton.clicked += () =>
            {
                nameSortDescButton.IsSelected = false;
                AppSession.GallerySceneData.IsNameSortAscEnabled = true;
                if (nameSortToggle.value)
                {
                    SortProjectCardsByName();
                }
            };
            nameSortDescButton.clicked += () =>
            {
                nameSortAscButton.IsSelected = false;
                AppSession.GallerySceneData.IsNameSortAscEnabled = false;
                if (nameSortToggle.value)
                {
                    SortProjectCardsByName();
                }
            };

            //label sorting end
            inquiryButton.clicked += SubmitStudioInquiry;
            
            //subscription to resize list view  
            projectCardGridContainer.RegisterCallback<GeometryChangedEvent>(e => {
                // Resizes are ignored until every card has reported loading, so a partly built
                // grid is never measured.
                if (isAllProjectFinishedLoading)
                {
                    if (isListViewMode)
                    {
                        UpdateListViewDimensions();
                    }
                    else
                    {
                        DynamicResizeProjectCardBaseOnContainer();
                    }
                }
            }, TrickleDown.NoTrickleDown);
            
        }

        private void ResetAllSubtypeFilterGroup()
        {
            subTypeFilterOptions = AssetSubType.None;
            // The lengths 3, 4 and 3 match the button counts of the surface, multimedia and
            // volumetric groups. The bit decoders above and the encoder below use the same counts.
            surfaceSubtypeFilterGroup.value = new ToggleButtonGroupState(0, 3);
            multimediaSubtypeFilterGroup.value = new ToggleButtonGroupState(0, 4);
            volumetricSubtypeFilterGroup.value = new ToggleButtonGroupState(0, 3);
        }

        /// <summary>
        /// Changes the size of the project card and its container
        /// based on the breakpoint
        /// </summary>
        /// <param name="currentWidth">Current container width</param>
        private void UpdateProjectCardResponsive(BreakPointScreen currentWidth)
        {
                
            projectCardViews.ForEach(view =>
            {
                switch (currentWidth)
                {
                    // Enum values compare as numbers. Widths below 100 fall through to the default
                    // 33%.
                    case >= BreakPointScreen.BREAK_POINT_0 and < BreakPointScreen.BREAK_POINT_1:
                        UpdateProjectCardSize(view, "100%");
                        break;
                    case >= BreakPointScreen.BREAK_POINT_1 and < BreakPointScreen.BREAK_POINT_2:
                        UpdateProjectCardSize(view, "50%");
                        break;
                    case >= BreakPointScreen.BREAK_POINT_4:
                        UpdateProjectCardSize(view, "25%");
                        break;
                    case >= BreakPointScreen.BREAK_POINT_2 and < BreakPointScreen.BREAK_POINT_4:
                    default:
                        UpdateProjectCardSize(view, "33%");
                        break;
                }
            });
        }
        
        /// <summary>
        /// Update navbar responsiveness based on screen width with 3 compact modes
        /// </summary>
        /// <param name="currentWidth">Current container width</param>
        private void UpdateNavbarResponsive(BreakPointScreen currentWidth)
        {
            // Don't update navbar responsiveness for zero or uninitialized width values
            if (currentWidth <= 0)
                return;
                
            switch (currentWidth)
            {
                // Full Screen: >= 1400px
                case >= BreakPointScreen.BREAK_POINT_3:
                    UpdateNavbarItems(NavbarMode.FullSize);
                    break;
                // Compact Mode 1: 1100px - 1399px (Hide corpus dropdown, filter, sort)
                case >= BreakPointScreen.BREAK_POINT_2 and < BreakPointScreen.BREAK_POINT_3:
                    UpdateNavbarItems(NavbarMode.Compact1);
                    break;
                // Compact Mode 2: 400px - 1099px (Hide choices for corpus and search, filter, sort)
                case >= BreakPointScreen.BREAK_POINT_1 and < BreakPointScreen.BREAK_POINT_2:
                    UpdateNavbarItems(NavbarMode.Compact2);
                    break;
                // Compact Mode 3: < 400px (Hide choices for corpus and search, hide prefixes for search, filter, sort)
                default:
                    UpdateNavbarItems(NavbarMode.Compact3);
                    break;
            }
        }

        /// <summary>
        /// Update the project card's width
        /// </summary>
        /// <param name="view">Project card view to be changed</param>
        /// <param name="width">Project card width in form of percentage</param>
        private static void UpdateProjectCardSize(ProjectCardView view, string width)
        {
            // The width must end in "%". For "33%", the digits before the sign, 33, become the
            // percent width.
            if (width[^1..] != "%") return;
            
            var number = width[..^1];
            view.RootVisualElement.style.width = Length.Percent(int.Parse(number));
            view.RootVisualElement.style.paddingTop = 5;
            view.RootVisualElement.style.paddingLeft = 5;
            view.RootVisualElement.style.paddingRight = 5;
            view.RootVisualElement.style.paddingBottom = 5;
            view.RootVisualElement.style.transitionProperty = new List<StylePropertyName> {"width"};
            view.RootVisualElement.style.transitionDuration = new List<TimeValue> { new (.5f, TimeUnit.Second) };
        }
        
        /// <summary>
        /// Update navbar items visibility based on responsive mode
        /// </summary>
        /// <param name="navbarMode">Navbar responsive mode</param>
        private void UpdateNavbarItems(NavbarMode navbarMode)
        {
            switch (navbarMode)
            {
                // Full Screen Mode: Show everything (unchanged)
                // Show filter, sort, list view, card view, corpus dropdown with prefix text and selected choice
                case NavbarMode.FullSize:
                    filterButton.Show();
                    // Bubbles only show with a nonzero count, so returning to a wider layout does
                    // not show empty badges.
                    if (filterBubble.Value > 0) filterBubble.Show();
                    sortButton.Show();
                    if (sortBubble.Value > 0) sortBubble.Show();
                    UpdateNavbarViewModeButtonVisibility();
                    workspaceDropdownApp.SetPrefixTextVisibility(true);
                    workspaceDropdownApp.SetSelectedChoiceVisibility(true);
                    searchFieldDropdownApp.SetPrefixTextVisibility(true);
                    searchFieldDropdownApp.SetSelectedChoiceVisibility(true);
                    break;
                // Compact Mode 1 (1100px - 1399px): Hide corpus dropdown, filter, sort dropdowns
                // Show list view, card view as icons only (icons stay)
                // Keep other corpus dropdown elements (prefix text, selected choice)
                case NavbarMode.Compact1:
                    searchFieldDropdownApp.SetPrefixTextVisibility(true);
                    searchFieldDropdownApp.SetSelectedChoiceVisibility(true);
                    filterButton.Show();
                    if (filterBubble.Value > 0) filterBubble.Show();
                    sortButton.Show();
                    if (sortBubble.Value > 0) sortBubble.Show();
                    UpdateNavbarViewModeButtonVisibility();
                    workspaceDropdownApp.SetPrefixTextVisibility(false);
                    break;
                // Compact Mode 2 (400px - 1099px): Hide selected dropdown choices for corpus and search dropdowns.
                // Hide filter and sort dropdowns
                // Show list view and card view buttons as icons only
                case NavbarMode.Compact2:
                    workspaceDropdownApp.SetSelectedChoiceVisibility(true);
                    searchFieldDropdownApp.SetPrefixTextVisibility(true);
                    searchFieldDropdownApp.SetSelectedChoiceVisibility(true);
                    workspaceDropdownApp.SetPrefixTextVisibility(false);
                    filterButton.Hide();
                    filterBubble.Hide();
                    sortButton.Hide();
                    sortBubble.Hide();
                    listViewButton.Hide();
                    cardViewButton.Hide();
                    exportCsvButton.Hide();
                    break;
                // Compact Mode 3 (< 400px): Hide selected dropdown choices for corpus, search,
                // Hide prefix dropdown text for corpus and search dropdown, filter and sort dropdowns
                case NavbarMode.Compact3:
                    filterButton.Hide();
                    filterBubble.Hide();
                    sortBubble.Hide();
                    sortButton.Hide();
                    listViewButton.Hide();
                    cardViewButton.Hide();
                    exportCsvButton.Hide();
                    workspaceDropdownApp.SetSelectedChoiceVisibility(false);
                    searchFieldDropdownApp.SetPrefixTextVisibility(false);
                    searchFieldDropdownApp.SetSelectedChoiceVisibility(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(navbarMode), navbarMode, null);
            }
        }

        /// <summary>
        /// Updates the visibility of the view mode buttons based on current mode.
        /// In list view mode, show only the grid view button; in grid view mode, show only the list view button.
        /// </summary>
        private void UpdateNavbarViewModeButtonVisibility()
        {
            // Export is only offered in list mode, because DownloadListViewCsv reads the list
            // rows.
            if (isListViewMode)
            {
                cardViewButton.Show();
                exportCsvButton.Show();
                listViewButton.Hide();
            }
            else
            {
                listViewButton.Show();
                cardViewButton.Hide();
                exportCsvButton.Hide();
            }
        }

        /// <summary>
        /// Applies sort
        /// </summary>
        private void ApplySort()
        {
            // If in list view mode, reapply filters and sort; if no sort is set, default to Project Name.
            if (isListViewMode)
            {
                ShowProjectListView();
            }
            else
            {
                int sortCount = 0;
                if (nameSortToggle.value) { SortProjectCardsByName(); ++sortCount; }
                else if (typeSortToggle.value) { SortProjectCardsByAssetTypeCount(); ++sortCount; }
                else { ResetSort(); }
                // The bubble shows 1 while a sort is active and 0 otherwise.
                if (sortBubble != null) sortBubble.Value = sortCount;
            }

            var searchTextField = searchFieldDropdownApp.Q<TextField>();
            
            // The search is re-run after sorting so hidden cards stay hidden.
            if (searchTextField.value != string.Empty)
                ApplySearchString(searchFieldDropdownApp.InputApp.value);
        }

        private void SortProjectCardsByAssetTypeCount()
        {
            List<ProjectCardView> sortedProjects = new List<ProjectCardView>(projectCardViews);

            if (typeSortAscButton.IsSelected)
            {
                sortedProjects.Sort((x, y) =>
                {
                    // false sorts before true, so featured cards go to the end of the list and
                    // therefore appear first once the SendToBack loop reverses it.
                    int cmpFeatured = x.isFeatured.CompareTo(y.isFeatured);
                    if (cmpFeatured != 0) return cmpFeatured;

                    int countX = x.AssetTypeBitmask.CountTypes();
                    int countY = y.AssetTypeBitmask.CountTypes();

                    int cmpCount = countY.CompareTo(countX);
                    if (cmpCount != 0) return cmpCount;

                    // Passing false reverses both the prefix and the number comparison. After the
                    // SendToBack reversal, ties on count end up in ascending name order.
                    return CompareProjectCardNames(x, y, false);
                });
            }
            else if (typeSortDescButton.IsSelected)
            {
                sortedProjects.Sort((x, y) =>
                {
                    int cmpFeatured = x.isFeatured.CompareTo(y.isFeatured);
                    if (cmpFeatured != 0) return cmpFeatured;

                    int countX = x.AssetTypeBitmask.CountTypes();
                    int countY = y.AssetTypeBitmask.CountTypes();

                    int cmpCount = countX.CompareTo(countY);
                    if (cmpCount != 0) return cmpCount;

                    return CompareProjectCardNames(x, y, false);
                });
            }

            // SendToBack moves each element to index 0, so the last item in sortedProjects ends up
            // first on screen. The sorted list [A, B, C] is shown as C, B, A, and every comparator
            // above is read in that reversed sense.
            foreach (var project in sortedProjects) project.RootVisualElement.SendToBack();
        }
        
        /// <summary>
        /// Names compare by their first non-digit run, then by the digits right after it. For
        /// "Heart 2" and "Heart 10", both prefixes are "Heart " and 2 &lt; 10, so the numbers
        /// compare as numbers, not as text.
        /// </summary>
        private int CompareProjectCardNames(ProjectCardView x, ProjectCardView y, bool ascending)
        {
            string textX = x.Name;
            string textY = y.Name;

            // Regex captures: (non-digit prefix)(optional digits)
            var regex = new Regex(@"(\D+)(\d+)?");

            // Match finds the first place the pattern fits. For "12abc" that is "abc" with no
            // digits after it, so the number becomes 0. A name made only of digits has no match at
            // all, and its prefix is "".
            Match matchX = regex.Match(textX);
            Match matchY = regex.Match(textY);

            string prefixX = matchX.Groups[1].Value;
            string prefixY = matchY.Groups[1].Value;

            // Default: ascending
            int prefixComparison = string.Compare(prefixX, prefixY);

            // Apply descending reversal
            if (!ascending)
                prefixComparison = -prefixComparison;

            if (prefixComparison != 0)
                return prefixComparison; // primary sort by prefix

            // Prefixes are equal: compare numeric suffixes (treat missing as 0)
            int numX = matchX.Groups[2].Success ? int.Parse(matchX.Groups[2].Value) : 0;
            int numY = matchY.Groups[2].Success ? int.Parse(matchY.Groups[2].Value) : 0;

            // Numeric always ascending by default, reversed if descending
            if (!ascending)
                return numY.CompareTo(numX);

            return numX.CompareTo(numY);
        }

        private void SortProjectCardsByName()
        {
            List<ProjectCardView> sortedProjects = new List<ProjectCardView>(projectCardViews);
            
            if (nameSortAscButton.IsSelected)
            {
                // The prefix and number comparisons are written Y-before-X here. Because the
                // SendToBack loop reverses the list, this is the branch whose comparisons run
                // opposite to the descending branch below.
                sortedProjects.Sort((x, y) =>
                {
                    string textX = x.Name;
                    string textY = y.Name;

                    // Regex captures: (non-digit prefix)(optional digits)
                    var regex = new Regex(@"(\D+)(\d+)?");

                    Match matchX = regex.Match(textX);
                    Match matchY = regex.Match(textY);

                    string prefixX = matchX.Groups[1].Value;
                    string prefixY = matchY.Groups[1].Value;

                    // First compare the non-numeric parts
                    int prefixComparison = string.Compare(prefixY, prefixX);
                    if (prefixComparison != 0)
                        return prefixComparison; // if prefix differ, sort by prefix

                    int numX = matchX.Groups[2].Success ? int.Parse(matchX.Groups[2].Value) : 0;
                    int numY = matchY.Groups[2].Success ? int.Parse(matchY.Groups[2].Value) : 0;

                    return numY.CompareTo(numX);
                });
            }
            else if (nameSortDescButton.IsSelected)
            {
                sortedProjects.Sort((x, y) =>
                {
                    string textX = x.Name;
                    string textY = y.Name;

                    // Regex captures: (non-digit prefix)(optional digits)
                    var regex = new Regex(@"(\D+)(\d+)?");

                    Match matchX = regex.Match(textX);
                    Match matchY = regex.Match(textY);

                    string prefixX = matchX.Groups[1].Value;
                    string prefixY = matchY.Groups[1].Value;

                    // First compare the non-numeric parts
                    int prefixComparison = string.Compare(prefixX, prefixY);
                    if (prefixComparison != 0)
                        return prefixComparison; // if prefix differ, sort by prefix

                    int numX = matchX.Groups[2].Success ? int.Parse(matchX.Groups[2].Value) : 0;
                    int numY = matchY.Groups[2].Success ? int.Parse(matchY.Groups[2].Value) : 0;

                    return numX.CompareTo(numY);
                });
            }

            // This has the same reversal as the type sort: the on-screen order is the reverse of
            // sortedProjects.
            foreach (var project in sortedProjects)
                project.RootVisualElement.SendToBack();
        }

        /// <summary>
        /// Applies filter
        /// </summary>
        private void ApplyFilter()
        {
            AppSession.GallerySceneData.FilterOptions = filterOptions;
            AppSession.GallerySceneData.SubTypeFilterOptions = subTypeFilterOptions;
            bool typeFilterActive = filterOptions != AssetType.None;
            bool subTypeFilterActive = subTypeFilterOptions != AssetSubType.None;

            int activeCount = CountActiveFilterRules();
            if (filterBubble != null) filterBubble.Value = activeCount;

            foreach (var projectView in projectCardViews)
            {
                // This is an all-of test, not any-of: with Surface and Labelled selected, a
                // project must carry both flags. A project with only Surface fails.
                var hasSelectedAssetType = (projectView.AssetTypeBitmask & filterOptions) == filterOptions;
                var hasSelectedAssetSubType = DoesProjectContainsAnyAssetType(projectView);
                // && binds tighter than ||, so a project shows when no asset type is selected, or
                // when no subtype is selected and it has every selected type, or when it has every
                // selected type and at least one selected subtype.
                var displayProject = !typeFilterActive || !subTypeFilterActive && hasSelectedAssetType || hasSelectedAssetType && hasSelectedAssetSubType;

                if (isListViewMode)
                {
                    // Rows are found by the name "list-row-" + Id, which ShowProjectListView gives
                    // them. Without that row, no filter state is stored.
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);
                    if (listRow != null) listRow.userData = displayProject;
                }
                else
                {
                    // The filter result is parked in userData as a bool. ApplySearchString reads
                    // it back and combines it with the search match, so the filter must run before
                    // the search.
                    projectView.RootVisualElement.userData = displayProject;
                }
            }

            // Visibility is decided only by this search pass, which reads the userData written
            // above. A text search here replaces any visibility the dropdown search had set.
            ApplySearchString(searchFieldDropdownApp.InputApp.value);
        }

        /// <summary>
        /// Determines if the given ProjectCardView contains any asset type.
        /// </summary>
        /// <param name="projectCardView">a ProjectCardView instance.</param>
        /// <returns>Returns <c>true</c> if project contains any asset, <c>false</c> otherwise.</returns>
        private bool DoesProjectContainsAnyAssetType(ProjectCardView projectCardView)
        {
            // This looks in the active workspace, so a card not found there never matches a
            // subtype filter.
            ProjectModel projectModel = AppSession.CurrentUser.ActiveWorkspace.GetProjectById(projectCardView.Id);
            if (projectModel != null)
            {
                foreach (AssetModel asset in projectModel.AssetList)
                {
                    AssetSubType assetSubType = AssetViewModel.GetAssetSubTypeFlagFromAsset(asset);
                    // This is an any-of test: one asset whose subtype flag overlaps the selection
                    // is enough.
                    if ((assetSubType & subTypeFilterOptions) != 0) return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Resets sort by values
        /// </summary>
        private void ResetSort()
        {
            // SetValueWithoutNotify keeps the toggle callbacks from firing and calling ResetSort
            // again.
            nameSortToggle.SetValueWithoutNotify(false);
            typeSortToggle.SetValueWithoutNotify(false);
            if (sortBubble != null) sortBubble.Value = 0;
            
            List<ProjectCardView> sortedProjects = new List<ProjectCardView>(projectCardViews);
            sortedProjects.Sort((x, y) =>
            {
                bool isFeaturedX = AppSession.CurrentUser.ActiveWorkspace.GetProjectById(x.Id).IsFeatured;
                bool isFeaturedY = AppSession.CurrentUser.ActiveWorkspace.GetProjectById(y.Id).IsFeatured;

                int cmpFeatured = isFeaturedX.CompareTo(isFeaturedY);
                // Ties keep the order the cards were added in, once SendToBack reverses the list.
                return cmpFeatured != 0 ? cmpFeatured : projectCardViews.IndexOf(y).CompareTo(projectCardViews.IndexOf(x));
            });
            
            foreach (var project in sortedProjects)
            {
                project.RootVisualElement.SendToBack();
            }
            
            // Re-filtering here also re-runs the search, so visibility matches the current inputs
            // after the order changes.
            ApplyFilter();
            
        }
        
        /// <summary>
        /// Setup the dropdown list for user's workspaces
        /// </summary>
        /// <param name="user">Active user</param>
        private void SetupWorkspaceList(in UserModel user)
        {
            workspaceDropdown.choices.Clear();
            workspaceDropdownApp.ChoicesIcons.Clear();
            
            foreach (var name in user.ListWorkspaceNames())
            {
                workspaceDropdown.choices.Add(name);
                var workspaceIcon = user.FindWorkspaceByName(name)?.ThumbnailFile.Load<Texture2D>();
                
                // TryAdd keeps the first icon stored under a name. Workspaces with duplicate names
                // share one icon.
                if(workspaceIcon != null) workspaceDropdownApp.ChoicesIcons.TryAdd(name, workspaceIcon);
            }

            if (user.ActiveWorkspace != null)
            {
                Logger.LogDebug("Active workspace found " + user.ActiveWorkspace.Name);
                // Setting the value raises the dropdown's change callback when the name differs,
                // which resets the search and raises EvtSelectedWorkspaceChanged.
                workspaceDropdown.value = user.ActiveWorkspace.Name;
            }
            else
            {
                Logger.LogWarning("No active workspace found");
            }
        }

        private void DisplaySearchTerms(List<ProjectModel> projectList)
        {
            searchFieldDropdownApp.Dropdown.choices.Clear();
            // A fresh controller each time keeps terms from a previous workspace out of the tree.
            searchFieldController = new SearchDropdownController();
            searchFieldController.LoadCSVAndParse();

            searchFieldDropdownApp.Dropdown.choices.Add("Show All");

            foreach (ProjectModel projectModel in projectList)
            {
                // Projects without a first IPCCC term add nothing to the search hierarchy.
                if(projectModel.Ipccc_temp?[0] == null || projectModel.Ipccc_temp[0] == "") continue;
                searchFieldController.AddThesaurusKeyWithAncestors(projectModel.Ipccc_temp?[0]);
            }

            List<string> treeItems = searchFieldController.BuildHierarchyTree();
            foreach (string dropDownItem in treeItems)
            {
                searchFieldDropdownApp.Dropdown.choices.Add(dropDownItem);
            }
            searchFieldDropdownApp.CustomSearchController = searchFieldController;
        }

        /// <summary>
        /// Display the user or workspace information
        /// </summary>
        /// <param name="obj">UserModel or WorkspaceModel</param>
        public override void Display(in object obj)
        {
            if (obj is UserModel userModel)
            {
                displayedUser = userModel;
                SetupWorkspaceList(in displayedUser);
            }
            else if (obj is WorkspaceModel workspaceModel)
            {
                displayedWorkspace = workspaceModel;
                
                // An empty workspace has no cards to report loading, so it is shown at once. This
                // check must come before the counter and flag are reset below.
                if (displayedWorkspace.ProjectList.Count == 0 || isAllProjectFinishedLoading ||
                    DoesForceShowProjectCardContainer)
                {
                    OnAllSubviewLoaded();
                }
                else
                {
                    projectCardGridContainer.Hide();
                }
                
                // The counter and flag are reset for the next batch of cards.
                // IncrementalCheckIfAllSubviewLoaded counts up to the project count again.
                loadedSubviewCounter = 0;
                isAllProjectFinishedLoading = false;
                DoesForceShowProjectCardContainer = false;
                DisplaySearchTerms(displayedWorkspace.ProjectList);

                // Capture workspace thumbnail The way we capture it is how it was displayed in the EditWorkspace dropdown.
                // It will not be displayed when the page is first loaded, Until you click the edit workspacebutton for 
                // the first time, then the image stay forever until you reload.
                
                var workspaceImage = workspaceModel.ThumbnailFile?.Load<Texture2D>();
                
                if (workspaceImage != null)
                {
                    // TryAdd does not replace an icon already stored under this name.
                    workspaceDropdownApp.ChoicesIcons.TryAdd(workspaceModel.Name, workspaceImage);
                    workspaceDropdownApp.FindAndSetDropdownIcon(workspaceModel.Name);
                }
            }
            
            // Refresh list view if in list view mode
            if (isListViewMode)
            {
                ShowProjectListView();
            }
        }

        /// <summary>
        /// Removes all project cards
        /// </summary>
        public void ClearProjectCards()
        {
            projectCardViews.Clear();
            // Cards from the old workspace are dropped from both the layout and the tracking list,
            // so sorting and filtering never touch them.
            projectCardGrid.Clear();
            // The container stays hidden until the next workspace's cards finish loading.
            projectCardGridContainer.Hide();
            
            // Clear list view container
            projectListView.Clear();
        }

        /// <summary>
        /// Add a view as this view's subview. 
        /// </summary>
        /// <param name="subView">subView</param>
        public void AddSubView(View subView)
        {
            switch (subView)
            {
                case ProjectCardView projectCardView:
                    // The container stays hidden while cards are added. OnAllSubviewLoaded shows
                    // it again.
                    projectCardGridContainer.Hide();
                    projectCardGrid.Add(projectCardView);
                    projectCardViews.Add(projectCardView);
                    // The list rows are rebuilt from projectCardViews, so each new card triggers a
                    // full rebuild in list mode.
                    if (isListViewMode) ShowProjectListView();
                    break;
                case CreateWorkspacePanelView workspacePanelView:
                    createWorkspacePanelView = workspacePanelView;
                    break;
                case ShareProjectPanelView shareProjectPanelView1:
                    shareProjectPanelView = shareProjectPanelView1;
                    break;
                case ProjectInfoView projectInfoView1:
                    projectInfoView = projectInfoView1;
                    break;
                case CurriculaLessonInfoView curriculaLessonInfoView1:
                    curriculaLessonInfoView = curriculaLessonInfoView1;
                    break;
                case CreateCurriculaView createCurriculaView1:
                    createCurriculaView = createCurriculaView1;
                    break;
                case CreateProjectView createProjectView1:
                    createProjectView = createProjectView1;
                    break;
                case AddAssetPanelView addAssetPanelView1:
                    addAssetPanelView = addAssetPanelView1;
                    break;
                case EditWorkspacePanelView editWorkspacePanelView1:
                    editWorkspacePanelView = editWorkspacePanelView1;
                    break;
            }
        }
        
        //deprecated for now. Transition for card view 
        private void RemoveSelectedProjectCards()
        {
            foreach (var projectCardView in projectCardViews)
            {
                projectCardView.RootVisualElement.RemoveFromClassList("project-card--selected");
                projectCardView.RootVisualElement.RemoveFromClassList("project-card--visited");
                projectCardView.RootVisualElement.style.borderTopColor = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderBottomColor = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderLeftColor = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderRightColor = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderTopLeftRadius = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderTopRightRadius = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderBottomLeftRadius = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderBottomRightRadius = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderTopWidth = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderBottomWidth = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderLeftWidth = StyleKeyword.Null;
                projectCardView.RootVisualElement.style.borderRightWidth = StyleKeyword.Null;
                // Also reset list view
                if (isListViewMode)
                {
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectCardView.Id);
                    if (listRow != null)
                    {
                        listRow.style.borderLeftColor = new Color(0.8f, 0.8f, 0.8f, 1f);
                        listRow.style.borderLeftWidth = 2;
                    }
                }
            }
            clickedCard = null;
        }
        
        private ProjectCardView SetSelectedProjectCards(string projectId)
        {
            foreach (var projectCardView in projectCardViews)
            {
                projectCardView.RootVisualElement.RemoveFromClassList("project-card--selected");
            }

            clickedCard = projectCardViews.Find(pc => pc.Id == projectId);
            clickedCard?.RootVisualElement.AddToClassList("project-card--selected");
            return clickedCard;
        }
        
        /// <summary>
        /// Register sub-view event
        /// </summary>
        /// <param name="subView">sub-view</param>
        public void RegisterSubviewEvents(View subView)    
        {
            switch (subView)
            {
                case ProjectCardView projectCardView:
                    projectCardView.EvtViewButtonClicked += projectId =>
                    {
                        SetSelectedProjectCards(projectId);
                        // The details view is pointed at the clicked project, and the card is
                        // highlighted first.
                        projectInfoView?.Controller.ResubsribeToProject(projectId);

                    };
                    break;
                case ProjectInfoView projectInfoView1:
                    //closes transparent layer in background
                    projectInfoView1.EvtProjectInfoDismiss += () =>
                    {
                        // If the project info is being closed, ensure we scroll to the selected card
                        // to maintain relative position in the gallery
                        if (clickedCard != null)
                        {
                            // Schedule the scroll operation to happen after the info view is hidden
                            projectCardGridContainer.schedule.Execute(() =>
                            {
                                // The card may have been removed before the scheduled call runs.
                                // ScrollTo only works on an element inside the view.
                                if (projectCardGridContainer.Contains(clickedCard.RootVisualElement))
                                {
                                    projectCardGridContainer.ScrollTo(clickedCard.RootVisualElement);
                                }
                            });
                        }
                    };
                    projectInfoView1.EvtProjectInfoTransitionEnd += ((opacity, projectId) =>
                    {
                        // An opacity of 1 with an ID means the details finished opening. An
                        // opacity of 0 with no ID means they finished closing.
                        if (opacity == 1 && !string.IsNullOrEmpty(projectId))
                        {
                            var selectedCard = SetSelectedProjectCards(projectId);
                            var scrollToVe = selectedCard?.RootVisualElement;
                        
                            // add a little transition 
                            if (scrollToVe != null)
                            {
                                projectCardGridContainer.schedule.Execute(() =>
                                {
                                    if (projectCardGridContainer.Contains(scrollToVe))
                                    {
                                        projectCardGridContainer.ScrollTo(scrollToVe);
                                    }
                                });
                            }
                        }
                        else if (opacity == 0 && string.IsNullOrEmpty(projectId))
                        {
                            if (clickedCard != null)
                            {
                                // Schedule the scroll operation to ensure proper positioning after view changes
                                projectCardGridContainer.schedule.Execute(() =>
                                {
                                    // Check if the container still contains the root visual element
                                    if (projectCardGridContainer.Contains(clickedCard.RootVisualElement))
                                    {
                                        projectCardGridContainer.ScrollTo(clickedCard.RootVisualElement);
                                    }
                                });
                            }
                        }
                    });

                    break;
                case AddAssetPanelView addAssetToProjectView:
                    addAssetToProjectView.EvtAddAssetDrawerOpen += () =>
                    {
                        addAssetToProjectView?.Controller.SubsribeToProject(ProjectInfoView.ProjectId);
                    };
                    break;
                case CurriculaView curriculaView:
                    curriculaView.EvtViewProjectDetail += projectId =>
                    {
                        Logger.LogDebug(">===== view project detail" + projectId);
                        projectInfoView?.Controller.ResubsribeToProject(projectId);
                    };
                    curriculaView.EvtViewCurriculaClicked += collectionId =>
                    {
                        curriculaLessonInfoView?.Controller.ResubsribeToCollection(collectionId);
                    };
                    break;
            }
        }
        
        /// <summary>
        /// Dynamically resize project cards base on container width.
        /// </summary>
        private void DynamicResizeProjectCardBaseOnContainer()
        {
            // A width of 0 means layout has not run yet. Sizing then would give zero-width cards.
            if (projectCardGridContainer == null ||
                projectCardGridContainer.resolvedStyle.width == 0 ||
                projectCardGrid == null)
            {
                return;
            }

            float containerWidth = projectCardGridContainer.resolvedStyle.width;

            // Update navbar based on responsiveness of app
            if(!float.IsNaN(containerWidth)) UpdateNavbarResponsive((BreakPointScreen)(int)containerWidth);

            // Example of the column count: with a width of 1200, floor((1200 + 20) / (375 + 20)) =
            // 3 columns, each (1200 − 2 × 20) / 3 ≈ 386.7 wide. Below 375 it is still at least one
            // column.
            float maxAllowedWidth = projectCardGridContainer.contentContainer.worldBound.width; // Force scrollbar to display

            // Configurable values
            float cardTargetWidth = 375f;
            float cardMarginPadding = 20f; // card's left + right padding + margin

            // How many columns can fit?
            int columns = Mathf.Max(1, Mathf.FloorToInt((maxAllowedWidth + cardMarginPadding) / (cardTargetWidth + cardMarginPadding)));

            // Calculate final card width after accounting for total margins
            float finalCardWidth = (maxAllowedWidth - (cardMarginPadding * (columns - 1))) / columns;

            // Apply to each project card
            foreach (var projectCardView in projectCardViews)
            {
                if (projectCardView != null && projectCardView.RootVisualElement != null)
                {
                    var root = projectCardView.RootVisualElement;
                    root.style.width = new StyleLength(finalCardWidth);
                    root.style.minWidth = new StyleLength(finalCardWidth);
                    root.style.maxWidth = new StyleLength(finalCardWidth);
                }
            }
        }

        /// <summary>
        /// Check if All subviews has finished loading.
        /// </summary>
        public void IncrementalCheckIfAllSubviewLoaded()
        {
            loadedSubviewCounter++;
            
            // The equality check together with the flag means only one OnAllSubviewLoaded call per
            // workspace. Extra reports beyond the count do nothing.
            if (loadedSubviewCounter == displayedWorkspace.ProjectList.Count && !isAllProjectFinishedLoading)
            {
                OnAllSubviewLoaded();
            }
        }

        private void OnAllSubviewLoaded()
        {
            // Perform any necessary actions when all subviews have finished loading
            isAllProjectFinishedLoading = true;

            ApplyDefaultSettings();
            
            // The grid is shown after 0.1 s and resized after that, once layout has a width.
            DelayShowListProject().AsSequentialTask()
                .Then(DynamicResizeProjectCardBaseOnContainer)
                .Start();
        }
        
        private IEnumerator DelayShowListProject()
        {
            yield return new WaitForSeconds(.1f);
            projectCardGridContainer.Show();
        }

        /// <summary>
        /// Shows loading spinner on screen
        /// </summary>
        public void ShowSpinner()
        {
            spinner.Show();
        }
        
        /// <summary>
        /// Hides loading spinner from screen
        /// </summary>
        public void HideSpinner()
        {
            spinner.Hide();
        }

        private void ApplyDefaultSettings()
        {
            // The search text saved in the session is put back when the workspace finishes
            // loading.
            if (AppSession.GallerySceneData.SearchString != string.Empty)
            {
                searchFieldDropdownApp.Q<TextField>().value = AppSession.GallerySceneData.SearchString;
            }
            nameSortAscButton.IsSelected = AppSession.GallerySceneData.IsNameSortAscEnabled;
            // Exactly one direction button ends up selected, the opposite of the saved ascending
            // flag.
            nameSortDescButton.IsSelected = !nameSortAscButton.IsSelected;
            typeSortAscButton.IsSelected = AppSession.GallerySceneData.IsTypeSortAscEnabled;
            typeSortDescButton.IsSelected = !typeSortAscButton.IsSelected;
            nameSortToggle.SetValueWithoutNotify(AppSession.GallerySceneData.DoesSortProjectsByName);
            typeSortToggle.SetValueWithoutNotify(AppSession.GallerySceneData.DoesSortProjectsByTypeCount);
            filterOptions = AppSession.GallerySceneData.FilterOptions;
            subTypeFilterOptions = AppSession.GallerySceneData.SubTypeFilterOptions;
            ApplyFilterToggleValuesWithoutNotify();
            // Sort runs before filter. Both finish by re-running the search, and ApplyFilter here
            // uses the options just restored.
            ApplySort();
            ApplyFilter();
        }
        
        /// <summary>
        /// Applies the filter options to the filter toggles without triggering events.
        /// </summary>
        private void ApplyFilterToggleValuesWithoutNotify()
        {
           // Convert AssetType filter options from bool to ulong ToggleButtonGroupState
            ulong assetTypeState = 0;
            // This is the inverse of the decoding in RegisterCallbacks. Bit n here must be the
            // same button n, or restored filters light up the wrong toggles.
            assetTypeState |= ((filterOptions.HasFlag(AssetType.Volumetric) ? 1UL : 0UL) << 2);  // Bit 2: Volumetric
            assetTypeState |= ((filterOptions.HasFlag(AssetType.Multimedia) ? 1UL : 0UL) << 1);  // Bit 1: Multimedia
            assetTypeState |= (filterOptions.HasFlag(AssetType.Surface) ? 1UL : 0UL);            // Bit 0: Surface

            // Convert AssetSubType filter options from bool to ulong ToggleButtonGroupState
            ulong surfaceSubtypeState = 0;
            surfaceSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.Segmented) ? 1UL : 0UL) << 2);   // Bit 2: Segmented
            surfaceSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.Sculpted) ? 1UL : 0UL) << 1);    // Bit 1: Sculpted
            surfaceSubtypeState |= (subTypeFilterOptions.HasFlag(AssetSubType.Photogrammetry) ? 1UL : 0UL);      // Bit 0: Photogrammetry
            
            ulong multimediaSubtypeState = 0;
            multimediaSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.AssetRecording) ? 1UL : 0UL) << 3);  // Bit 3: AssetRecording
            multimediaSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.Audio) ? 1UL : 0UL) << 2);           // Bit 2: Audio
            multimediaSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.Image) ? 1UL : 0UL) << 1);           // Bit 1: Image
            multimediaSubtypeState |= (subTypeFilterOptions.HasFlag(AssetSubType.Video) ? 1UL : 0UL);                   // Bit 0: Video
            
            ulong volumetricSubtypeState = 0;
            volumetricSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.Echo) ? 1UL : 0UL) << 2);    // Bit 2: Echo
            volumetricSubtypeState |= ((subTypeFilterOptions.HasFlag(AssetSubType.MRI) ? 1UL : 0UL) << 1);     // Bit 1: MRI
            volumetricSubtypeState |= (subTypeFilterOptions.HasFlag(AssetSubType.CT) ? 1UL : 0UL);            // Bit 0: CT

            // These are set without notify so that restoring from the session does not run the
            // change callbacks, which would reset the subtypes and re-run filtering.
            assetTypeFilterGroup.SetValueWithoutNotify(new ToggleButtonGroupState(assetTypeState, 3));
            surfaceSubtypeFilterGroup.SetValueWithoutNotify(new ToggleButtonGroupState(surfaceSubtypeState, 3));
            multimediaSubtypeFilterGroup.SetValueWithoutNotify(new ToggleButtonGroupState(multimediaSubtypeState, 4));
            volumetricSubtypeFilterGroup.SetValueWithoutNotify(new ToggleButtonGroupState(volumetricSubtypeState, 3));
            
            // Apply label filter value without notification
            if (filterOptions.HasFlag(AssetType.Labelled))
            {
                labelFilterToggle.SetValueWithoutNotify(true);
            }
            else
            {
                labelFilterToggle.SetValueWithoutNotify(false);
            }

            // Update subtype visibility since individual toggle values were set
            UpdateSubtypeVisibility();
        }

        /// <summary>
        /// Counts the number of active filter rules based on current filter selections.
        /// </summary>
        /// <returns>The number of active filter rules.</returns>
        private int CountActiveFilterRules()
        {
            int activeCount = 0;

            // Count primary asset type filters
            if (filterOptions.HasFlag(AssetType.Surface)) activeCount++;
            if (filterOptions.HasFlag(AssetType.Multimedia)) activeCount++;
            if (filterOptions.HasFlag(AssetType.Volumetric)) activeCount++;
            if (filterOptions.HasFlag(AssetType.Labelled)) activeCount++;

            // Count subtype filters only if there are active subtype filters
            if (subTypeFilterOptions != AssetSubType.None)
            {
                if (subTypeFilterOptions.HasFlag(AssetSubType.Photogrammetry)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Sculpted)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Segmented)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Video)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Image)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Audio)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.AssetRecording)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.CT)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.MRI)) activeCount++;
                if (subTypeFilterOptions.HasFlag(AssetSubType.Echo)) activeCount++;
            }

            return activeCount;
        }

        /// <summary>
        /// Updates the visibility of subtype filter groups based on active asset type filters.
        /// </summary>
        private void UpdateSubtypeVisibility()
        {
            // Show/hide surface subtype group based on Surface filter
            if (filterOptions.HasFlag(AssetType.Surface))
            {
                surfaceSubtypeFilterGroup.Show();
            }
            else
            {
                surfaceSubtypeFilterGroup.Hide();
            }
            
            // Show/hide multimedia subtype group based on Multimedia filter
            if (filterOptions.HasFlag(AssetType.Multimedia))
            {
                multimediaSubtypeFilterGroup.Show();
            }
            else
            {
                multimediaSubtypeFilterGroup.Hide();
            }
            
            // Show/hide volumetric subtype group based on Volumetric filter
            if (filterOptions.HasFlag(AssetType.Volumetric))
            {
                volumetricSubtypeFilterGroup.Show();
            }
            else
            {
                volumetricSubtypeFilterGroup .Hide();
            }
            
            // The divider only shows when at least one subtype group is visible.
            if (filterOptions.HasAny(AssetType.Surface | AssetType.Multimedia | AssetType.Volumetric))
            {
                assetSubtypeFilterDivider.Show();
            }
            else
            {
                assetSubtypeFilterDivider .Hide();
            }
        }
        private void ApplySearchString(string searchValue)
        {
            // Save search string to app session
            AppSession.GallerySceneData.SearchString = searchValue;

            bool searchActive = !string.IsNullOrEmpty(searchValue);
            // Both sides are lower-cased, so the match ignores case. A null value becomes "",
            // which counts as no search.
            searchValue = searchValue?.ToLower() ?? "";

            var projectList = AppSession.CurrentUser?.ActiveWorkspace?.ProjectList;
            // Without an active workspace nothing is re-shown or hidden. Cards keep their current
            // display.
            if (projectList == null) return;

            foreach (var projectView in projectCardViews)
            {
                bool matchesSearch = !searchActive;

                if (searchActive)
                {
                    // Match by project name
                    if (projectView.Name.ToLower().Contains(searchValue))
                    {
                        matchesSearch = true;
                    }
                    else
                    {
                        var projectModel = projectList.GetItemById(projectView.Id);
                        if (projectModel != null)
                        {
                            // Match by notes
                            if (projectModel.Notes != null && projectModel.Notes.ToLower().Contains(searchValue))
                            {
                                matchesSearch = true;
                            }
                            // Match by ipccc thesaurus term
                            else if (projectModel.Ipccc_temp != null && projectModel.Ipccc_temp.Length > 0 && projectModel.Ipccc_temp[0] != null &&
                                     projectModel.Ipccc_temp[0].ToLower().Equals(searchValue))
                            {
                                matchesSearch = true;
                            }
                        }
                    }
                }

                bool matchesFilter = true;
                if (isListViewMode)
                {
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);
                    // Cards without a stored bool count as matching the filter.
                    if (listRow != null && listRow.userData is bool filterVal)
                        matchesFilter = filterVal;
                }
                else
                {
                    if (projectView.RootVisualElement?.userData is bool filterVal)
                        matchesFilter = filterVal;
                }
                bool isVisible = matchesFilter && matchesSearch;
                if (isListViewMode)
                {
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);
                    if (listRow != null) listRow.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
                }
                else
                {
                    projectView.RootVisualElement.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
        }

        private void ApplySearchDropdown(string searchValue)
        {
            string fullName = searchValue;
            if (searchFieldDropdownApp.Dropdown.value != null)
            {
                // Only the part before " - " is kept, with its spaces removed. "A 1 - Something"
                // becomes "A1".
                searchValue = searchFieldDropdownApp.Dropdown.value.Split(" - ")[0].Replace(" ", "");
            }

            // Save search string to app session
            AppSession.GallerySceneData.SearchString = fullName;

            // "Show All" is the first dropdown choice added in DisplaySearchTerms and clears the
            // search.
            bool searchActive = !string.IsNullOrEmpty(fullName) && fullName != "Show All";
            var projectList = AppSession.CurrentUser?.ActiveWorkspace?.ProjectList;
            if (projectList == null || searchFieldController == null) return;

            foreach (var projectView in projectCardViews)
            {
                bool matchesSearch = !searchActive;

                if (searchActive)
                {
                    var projectModel = projectList.GetItemById(projectView.Id);
                    if (projectModel?.Ipccc_temp != null && projectModel.Ipccc_temp.Length > 0 &&
                        !string.IsNullOrEmpty(projectModel.Ipccc_temp[0]) &&
                        searchFieldController.CheckIPCCCMatch(projectModel.Ipccc_temp[0].ToLower(), searchValue.ToLower()))
                    {
                        matchesSearch = true;
                    }
                }

                bool matchesFilter = true;
                if (isListViewMode)
                {
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);

                    if (listRow != null && listRow.userData is bool filterVal) matchesFilter = filterVal;
                }
                else
                {
                    if (projectView.RootVisualElement?.userData is bool filterVal) matchesFilter = filterVal;
                }
                bool isVisible = matchesFilter && matchesSearch;
                if (isListViewMode)
                {
                    var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);
                    if (listRow != null) listRow.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
                }
                else
                {
                    projectView.RootVisualElement.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
        }
        
        /// <summary>
        /// Shows the studio inquiry popup.
        /// </summary>
        public void ShowInquiryPanel()
        {
            inquiryPanel.Show();
        }

        /// <summary>
        /// Hides the studio inquiry popup.
        /// </summary>
        public void HideInquiryPanel()
        {
            inquiryPanel.Hide();
        }

        /// <summary>
        /// Handles submitting the studio popup inputs.
        /// </summary>
        private void SubmitStudioInquiry()
        {
            // invoke model data update
            EvtSubmitStudioInquiry?.Invoke();
        }
        
        // ====== Filter, Sort, Search =====//

        /// <summary>
        /// Toggle between list view and card view modes.
        /// </summary>
        private void ToggleListViewMode()
        {
            // The list and card buttons share this handler. Only one of them is visible at a time,
            // so each click flips the mode.
            isListViewMode = !isListViewMode;
            UpdateNavbarViewModeButtonVisibility();
            
            if (isListViewMode)
            {
                ShowProjectListView();
                // Schedule dimension update to ensure container is laid out
                projectCardGridContainer.schedule.Execute(() => UpdateListViewDimensions()).StartingIn(10);
            }
            else
            {
                ShowProjectCardGridView();
                // Schedule dimension update to ensure container is laid out
                projectCardGridContainer.schedule.Execute(() => DynamicResizeProjectCardBaseOnContainer()).StartingIn(10);
            }
        }

        /// <summary>
        /// Update list view container dimensions to match gallery container minus scrollbar.
        /// </summary>
        private void UpdateListViewDimensions()
        {
            if (projectListView == null || !isListViewMode) return;
            
            float maxAllowedWidth = projectCardGridContainer.contentContainer.worldBound.width;
            // Two pixels are kept back from the content width. Nothing is resized until the width
            // is positive.
            float availableWidth = maxAllowedWidth - 2;
            // Set default width before layout if not yet available
            if (availableWidth <= 0)
            {
                return; // Exit early if width not available yet
            }
            // The gallery-project-listview is added to the scroll view, so we need to match sizing
            // The available width is already reduced by the scrollbar, so just use that
            
            // Calculate height: get scroll view height and subtract header height (if sticky header exists)
            // The scroll view has flexGrow: 1, so its height is determined by its container
            // We'll set the list view to fill the scroll view height minus header height
            
            // Update list-view-outer-container width to match available width
            var outerContainer = projectListView.Q<VisualElement>("list-view-outer-container");
            if (outerContainer != null)
            {
                var listHeader = outerContainer.Q<VisualElement>("list-view-header");
                var scrollContainer = outerContainer.Q<ScrollView>("list-view-scroll-container");
                
                if (listHeader != null && scrollContainer != null)
                {
                    // Container is fixed to available width - scrolling should be disabled
                    outerContainer.style.width = availableWidth;
                    outerContainer.style.maxWidth = availableWidth;
                    outerContainer.style.minWidth = availableWidth;
                    
                    // Set header width to available width (container has fixed width, no scrolling needed)
                    listHeader.style.width = availableWidth;
                    listHeader.style.maxWidth = availableWidth;
                    listHeader.style.minWidth = availableWidth;
                    
                    // Set scroll container width to exactly 100% of list-view-outer-container width
                    // Don't subtract scrollbar width since container is fixed to fit - scrolling should be disabled
                    scrollContainer.style.width = availableWidth;
                    scrollContainer.style.maxWidth = availableWidth;
                    scrollContainer.style.minWidth = availableWidth;
                    
                    // After layout completes, adjust header width based on scroll viewport width
                    // The scroll container may automatically reduce its width to accommodate the scrollbar
                    // even when verticalScrollerVisibility is set to hidden
                    scrollContainer.schedule.Execute(() => {
                        // Update header width to match available width
                        float verticalScrollerWidth = scrollContainer.verticalScroller.resolvedStyle.width;
                        // The scroll container may still set aside room for its scroller. Its
                        // width is then taken off the header so the columns line up with the rows.
                        float actualAvailableWidth = scrollContainer.verticalScroller.resolvedStyle.display != DisplayStyle.None && verticalScrollerWidth > 0 
                            ? availableWidth - verticalScrollerWidth 
                            : availableWidth;
                        if (actualAvailableWidth > 0) {
                            listHeader.style.width = actualAvailableWidth;
                            listHeader.style.maxWidth = actualAvailableWidth;
                            listHeader.style.minWidth = actualAvailableWidth;
                            
                            // Adjust header button widths to use available space
                            // Name button should use most of the space (flex-grow)
                            // IPCCC and Created buttons should take remaining space
                            var nameButton = listHeader.Q<Button>(ListViewSortColumn.Name.ToString());
                            var createdButton = listHeader.Q<Button>(ListViewSortColumn.Created.ToString());
                            var ipcccButton = listHeader.Q<Button>(ListViewSortColumn.IPCCC.ToString());
                            var captureIdButton = listHeader.Q<Button>(ListViewSortColumn.CaptureID.ToString());
                            if (nameButton != null) nameButton.style.flexGrow = 1;
                            // These widths must match the row labels below, or the header and the
                            // columns drift apart.
                            if (createdButton != null) createdButton.style.width = 120;
                            if (ipcccButton != null) ipcccButton.style.width = 120;
                            if (captureIdButton != null) captureIdButton.style.width = 100;
                            
                            // Adjust list row widths to match header
                            foreach (var row in scrollContainer.contentContainer.Children())
                            {
                                var nameLabel = row.Q<Label>("list-row-name");
                                var createdLabel = row.Q<Label>("list-row-created");
                                var ipcccLabel = row.Q<Label>("list-row-ipccc");
                                var captureLabel = row.Q<Label>("list-row-captureid");
                                
                                if (nameLabel != null) nameLabel.style.flexGrow = 1;
                                if (createdLabel != null) createdLabel.style.width = 120;
                                if (ipcccLabel != null) ipcccLabel.style.width = 120;
                                if (captureLabel != null) captureLabel.style.width = 100;
                            }
                        }
                    }).StartingIn(1);
                }
            }
        }
        
        /// <summary>
        /// Show the project list view by hiding the card grid and showing the list container.
        /// </summary>
        private void ShowProjectListView()
        {
            // Apply list-specific sorting before populating (cards themselves still provide filter/search registration)
            SortProjectCardsForListView();
            projectCardGrid.style.display = DisplayStyle.None;
            projectListView.style.display = DisplayStyle.Flex;
            
            // Clear existing list view content
            projectListView.Clear();
            
            // Disable vertical scrolling during layout calculations to prevent scrollbar
            projectCardGridContainer.verticalScrollerVisibility = ScrollerVisibility.Hidden;
            
            // Ensure the list view fills the container width - set early to prevent horizontal scrollbar
            projectListView.style.width = Length.Percent(100);
            
            // Calculate container dimensions for fixed sizing (account for header height)
            float containerHeight = projectCardGridContainer.resolvedStyle.height;
            float headerHeight = 36f;
            
            // 36 is the header height taken off the container. 400 is used when the height has not
            // been resolved yet.
            float scrollHeight = containerHeight > 0 ? containerHeight - headerHeight : 400f;
            
            // Get available width (container minus scrollbar)
            float containerWidth = projectCardGridContainer.contentContainer.resolvedStyle.width;
            // 800 is the width used before layout gives a real one. UpdateListViewDimensions
            // corrects it later.
            if (containerWidth <= 0)
            {
                // Fallback width if not available yet
                containerWidth = 800f;
            }
            // Create outer container (like create project) - fixed width to fit within gallery container
            var sideContainerElement = new VisualElement
            {
                name = "list-view-outer-container",
                style =
                {
                    // Fixed width: container width (scrolling is disabled, so it should fit within available width)
                    width = containerWidth,
                    maxWidth = containerWidth,
                    minWidth = containerWidth,
                    flexDirection = FlexDirection.Column,
                    alignItems = Align.Stretch,
                    alignSelf = Align.Center
                }
            };
            
            // Helper function to create cell styles
            Action<IStyle> SetupCellStyle = (style) =>
            {
                style.flexGrow = 1;
                style.flexShrink = 1;
                style.flexBasis = StyleKeyword.Auto; // Auto flex-basis to allow proper wrapping
                style.minWidth = 150;
                style.paddingLeft = 4;
                style.paddingRight = 4;
                style.alignSelf = Align.Center;
            };
            
            Action<IStyle> SetupFixedCellStyle = (style) =>
            {
                style.flexGrow = 0;
                style.flexShrink = 0;
                style.width = 120;
                style.paddingLeft = 4;
                style.paddingRight = 4;
                style.alignSelf = Align.Center;
                style.unityTextAlign = TextAnchor.MiddleLeft;
            };
            
            Action<IStyle> SetupFixedCellCenterAlignedStyle = (style) =>
            {
                style.flexGrow = 0;
                style.flexShrink = 0;
                style.width = 100;
                style.paddingLeft = 4;
                style.paddingRight = 4;
                style.alignSelf = Align.Center;
                style.unityTextAlign = TextAnchor.MiddleLeft;
            };

            Action<IStyle> SetupCaptureIdCellStyle = (style) =>
            {
                style.flexGrow = 0;
                style.flexShrink = 0;
                style.width = 90;
                style.minWidth = 90;
                style.maxWidth = 90;
                style.paddingLeft = 1;
                style.paddingRight = 1;
                style.alignSelf = Align.Center;
                style.justifyContent = Justify.Center;
            };
            
            // Helper function to create sort button with visible indicator
            // Creates a sortable button with visual feedback showing whether the column is actively sorted.
            // Shows ▼ or ▲ for the active column depending on its direction, or ↕ (vertical arrows) for unsorted columns.
            Button CreateSortButton(ListViewSortColumn column, Func<bool> isAscending, Action onClick)
            {
                var sortButton = new Button(onClick)
                {
                    name = column.ToString(),
                    tooltip = $"Sort by {column}",
                    style = {
                        width = 22,
                        height = 22,
                        marginLeft = -1,
                        marginRight = 0,
                        paddingLeft = 0,
                        paddingRight = 0,
                        backgroundColor = StyleKeyword.None,
                        borderLeftWidth = 0,
                        borderRightWidth = 0,
                        borderTopWidth = 0,
                        borderBottomWidth = 0,
                        unityFontStyleAndWeight = FontStyle.Bold,
                        fontSize = 15,
                        color = Color.white
                    }
                };

                // Only the active column shows a direction: ▼ for ascending, ▲ for descending. The
                // other columns show ↕.
                sortButton.text = listViewSortColumn == column
                    ? isAscending() ? "▼" : "▲"
                    : "↕";
                return sortButton;
            }
            
            // Create header with column labels
            var listHeader = new VisualElement
            {
                name = "list-view-header",
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.FlexStart,
                    width = containerWidth, // Use calculated width that accounts for scrollbar
                    minHeight = 30,
                    marginBottom = 0,
                    paddingLeft = 8,
                    paddingRight = 50,
                    paddingTop = 4,
                    paddingBottom = 4,
                    backgroundColor = new Color(0.25f, 0.25f, 0.25f, 1f),
                    // Sticky positioning would require ScrollView-specific handling; for now just ensure visibility
                    position = Position.Relative
                }
            };
            
            // Project Name header - sort button next to text
            var nameHeaderContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center
                }
            };
            // The name cell grows to fill the row, while the other columns keep fixed widths.
            SetupCellStyle(nameHeaderContainer.style);
            
            var nameHeaderContent = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center,
                    flexGrow = 0,
                    flexShrink = 0
                }
            };
            
            var nameHeader = new Label("Project Name")
            {
                style = {
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 15,
                    color = Color.white,
                    marginRight = 0
                }
            };
            var nameSortButton = CreateSortButton(ListViewSortColumn.Name, () => isListViewNameSortAsc, () =>
            {
                // If Name is already the active sort column, toggle; otherwise, start at Ascending.
                if (listViewSortColumn == ListViewSortColumn.Name)
                    isListViewNameSortAsc = !isListViewNameSortAsc;
                else
                    isListViewNameSortAsc = true;
                listViewSortColumn = ListViewSortColumn.Name;
                ShowProjectListView();
            });
            nameHeaderContent.Add(nameHeader);
            nameHeaderContent.Add(nameSortButton);
            nameHeaderContainer.Add(nameHeaderContent);
            
            // Created header with sort button
            var createdHeaderContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center
                }
            };
            SetupFixedCellStyle(createdHeaderContainer.style);
            
            var createdHeader = new Label("Created")
            {
                style = {
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 15,
                    color = Color.white,
                    flexGrow = 1
                }
            };
            var createdSortButton = CreateSortButton(ListViewSortColumn.Created, () => isListViewCreatedSortAsc, () =>
            {
                // If Created is already the active sort column, toggle; otherwise, start at Ascending.
                if (listViewSortColumn == ListViewSortColumn.Created)
                    isListViewCreatedSortAsc = !isListViewCreatedSortAsc;
                else
                    isListViewCreatedSortAsc = true;
                listViewSortColumn = ListViewSortColumn.Created;
                ShowProjectListView();
            });
            createdSortButton.style.marginLeft = 0;
            createdSortButton.style.marginRight = 20;
            createdHeaderContainer.Add(createdHeader);
            createdHeaderContainer.Add(createdSortButton);
            
            // IPCCC Term header with sort button
            var ipcccHeaderContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center
                }
            };
            SetupFixedCellCenterAlignedStyle(ipcccHeaderContainer.style);
            
            var ipcccHeader = new Label("IPCCC")
            {
                style = {
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 15,
                    color = Color.white,
                    flexGrow = 1
                }
            };
            var ipcccSortButton = CreateSortButton(ListViewSortColumn.IPCCC, () => isListViewIpcccSortAsc, () =>
            {
                // If IPCCC is already the active sort column, toggle; otherwise, start at Ascending.
                if (listViewSortColumn == ListViewSortColumn.IPCCC)
                    isListViewIpcccSortAsc = !isListViewIpcccSortAsc;
                else
                    isListViewIpcccSortAsc = true;
                listViewSortColumn = ListViewSortColumn.IPCCC;
                ShowProjectListView();
            });
            ipcccSortButton.style.marginLeft = 0;
            ipcccSortButton.style.marginRight = 20;
            ipcccHeaderContainer.Add(ipcccHeader);
            ipcccHeaderContainer.Add(ipcccSortButton);
            
            // Assets header
            var assetsHeader = new Label("Assets")
            {
                style = {
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 15,
                    color = Color.white,
                    unityTextAlign = TextAnchor.MiddleCenter
                }
            };
            SetupCaptureIdCellStyle(assetsHeader.style);

            // Capture ID header with sort button
            var captureIdHeaderContainer = new VisualElement
            {
                style =
                {
                    flexDirection = FlexDirection.Row,
                    alignItems = Align.Center
                }
            };
            SetupFixedCellCenterAlignedStyle(captureIdHeaderContainer.style);

            var captureIdHeader = new Label("Capture ID")
            {
                style = {
                    unityFontStyleAndWeight = FontStyle.Bold,
                    fontSize = 15,
                    color = Color.white,
                    flexGrow = 1
                }
            };
            var captureIdSortButton = CreateSortButton(ListViewSortColumn.CaptureID, () => isListViewCaptureIdSortAsc, () =>
            {
                // If Capture ID is already the active sort column, toggle; otherwise, start at Ascending.
                if (listViewSortColumn == ListViewSortColumn.CaptureID)
                    isListViewCaptureIdSortAsc = !isListViewCaptureIdSortAsc;
                else
                    isListViewCaptureIdSortAsc = true;
                listViewSortColumn = ListViewSortColumn.CaptureID;
                ShowProjectListView();
            });
            captureIdHeaderContainer.Add(captureIdHeader);
            captureIdHeaderContainer.Add(captureIdSortButton);
            
            listHeader.Add(nameHeaderContainer);
            listHeader.Add(createdHeaderContainer);
            listHeader.Add(ipcccHeaderContainer);
            listHeader.Add(assetsHeader);
            listHeader.Add(captureIdHeaderContainer);
            
            sideContainerElement.Add(listHeader);
            
            // Create scrollable container for rows (like createCurricula list view)
            // Fixed width and height since container is fixed size - scrolling should be disabled
            // Normalize width to available width (scrollbar already accounted for)
            float scrollWidth = containerWidth; // No scrollbar subtraction
            var scrollContainer = new ScrollView(ScrollViewMode.Vertical)
            {
                name = "list-view-scroll-container",
                style =
                {
                    // flex-direction: column;
                    flexDirection = FlexDirection.Column,
                    // flex-grow: 1;
                    flexGrow = 1,
                    // flex-shrink: 1;
                    flexShrink = 1,
                    // fixed width
                    width = scrollWidth,
                    maxWidth = scrollWidth,
                    minWidth = scrollWidth,
                    // height: calculated fixed height;
                    height = scrollHeight,
                    // position: relative;
                    position = Position.Relative,
                    // overflow: hidden;
                    overflow = Overflow.Hidden,
                    // background-color: none;
                    backgroundColor = StyleKeyword.None,
                    // margin-top: 0px;
                    marginTop = 0,
                    // padding-top: 0px;
                    paddingTop = 0,
                    // align-items: flex-start;
                    alignItems = Align.FlexStart
                }
            };
            
            // Populate list rows
            foreach (var projectCardView in projectCardViews)
            {
                var projectId = projectCardView.Id;
                string createdDate = "-";
                string ipccc = "-";
                
                var project = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(projectCardView.Id);
                if (project != null)
                {
                    if (!string.IsNullOrEmpty(project.CreationTimeStamp))
                    {
                        if (DateTime.TryParse(project.CreationTimeStamp, out DateTime dateTime))
                        {
                            // Parsed dates display as year-month-day. Text that does not parse is
                            // shown unchanged.
                            createdDate = dateTime.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            createdDate = project.CreationTimeStamp;
                        }
                    }
                    
                    if (project.Ipccc_temp != null && project.Ipccc_temp.Length > 0 && !string.IsNullOrEmpty(project.Ipccc_temp[0]))
                    {
                        ipccc = project.Ipccc_temp[0];
                    }
                }

                var listRow = new VisualElement
                {
                    name = "list-row-" + projectCardView.Id,
                    style =
                    {
                        flexDirection = FlexDirection.Row,
                        alignItems = Align.Center,
                        width = Length.Percent(100), // Fill container width - scrollbar already accounted for
                        minHeight = 32,
                        marginBottom = 4,
                        paddingLeft = 8,
                        paddingRight = 8,
                        paddingTop = 6,
                        paddingBottom = 6,
                        backgroundColor = new Color(0.18f, 0.18f, 0.18f, 1f),
                        borderBottomWidth = 1,
                        borderBottomColor = new Color(0.25f, 0.25f, 0.25f, 1f),
                        borderLeftWidth = 2,
                        borderLeftColor = new Color(0.8f, 0.8f, 0.8f, 1f),
                        position = Position.Relative
                    }
                };

                var nameLabel = new Label(projectCardView.Name) { name = "list-row-name", style = {  fontSize = 16, color = Color.white, whiteSpace = WhiteSpace.Normal } };
                SetupCellStyle(nameLabel.style);
                
                var createdLabel = new Label(createdDate) { name = "list-row-created", style = {  fontSize = 15, color = Color.white } };
                SetupFixedCellStyle(createdLabel.style);
                
                var ipcccLabel = new Label(ipccc) { name = "list-row-ipccc", style = {  fontSize = 15, color = Color.white } };
                SetupFixedCellCenterAlignedStyle(ipcccLabel.style);
                
                var assetTypeIcons = new VisualElement
                {
                    style =
                    {
                        flexDirection = FlexDirection.Row,
                        alignItems = Align.Center
                    }
                };
                SetupCaptureIdCellStyle(assetTypeIcons.style);
                assetTypeIcons.style.justifyContent = Justify.FlexStart;
                
                // Helper to add icon
                void AddIcon(string className, string resourcePath)
                {
                    var icon = new VisualElement();
                    icon.AddToClassList(className);
                    icon.style.width = 18;
                    icon.style.height = 18;
                    // Resources.Load returns null for a missing path. The icon then shows just its
                    // gray background.
                    icon.style.backgroundImage = Resources.Load<Texture2D>(resourcePath);
                    icon.style.marginLeft = 1;
                    icon.style.marginRight = 1;
                    icon.style.alignSelf = Align.Center;
                    icon.style.backgroundColor = new Color(0.35f, 0.35f, 0.35f, 1f); // Gray circle background
                    icon.style.unityBackgroundImageTintColor = Color.white; // Tint icon white
                    
                    assetTypeIcons.Add(icon);
                }
                
                // Assets column shows only asset type icons (no capture ID icon here).
                if (projectCardView.AssetTypeBitmask.HasFlag(AssetType.Surface)) AddIcon("surface-asset-icon", "UI/Icons/Actions/surface");
                if (projectCardView.AssetTypeBitmask.HasFlag(AssetType.Volumetric)) AddIcon("volumetric-asset-icon", "UI/Icons/Actions/volumetric");
                if (projectCardView.AssetTypeBitmask.HasFlag(AssetType.Multimedia)) AddIcon("multimedia-asset-icon", "UI/Icons/Actions/multimedia");
                if (projectCardView.AssetTypeBitmask.HasFlag(AssetType.Labelled)) AddIcon("label-asset-icon", "UI/Icons/Actions/label");
                
                // Capture ID column: show the value from project.Notes like "CaptureID: <id>"
                string captureIdValue = GetCaptureID(project);

                // A missing ID shows as "-", and the CSV exports it that way.
                var captureIdLabel = new Label(captureIdValue.Length > 0 ? captureIdValue : "-")
                {
                    name = "list-row-captureid"
                };
                captureIdLabel.style.width = 100;
                captureIdLabel.style.flexShrink = 0;
                captureIdLabel.style.color = Color.white;
                
                listRow.Add(nameLabel);
                listRow.Add(createdLabel);
                listRow.Add(ipcccLabel);
                listRow.Add(assetTypeIcons);
                listRow.Add(captureIdLabel);
                
                // Click to select and show project info
                listRow.RegisterCallback<ClickEvent>(evt =>
                {
                    // Clicking a row selects and opens the same way a card's view button does.
                    SetSelectedProjectCards(projectId);
                    projectInfoView?.Controller.ResubsribeToProject(projectId);
                });
                
                // Hover effect
                listRow.RegisterCallback<MouseEnterEvent>(evt =>
                {
                    listRow.style.backgroundColor = new Color(0.3f, 0.3f, 0.3f, 1f);
                });
                
                listRow.RegisterCallback<MouseLeaveEvent>(evt =>
                {
                    listRow.style.backgroundColor = new Color(0.18f, 0.18f, 0.18f, 1f);
                });
                
                scrollContainer.Add(listRow);
            }

            sideContainerElement.Add(scrollContainer);
            projectListView.Add(sideContainerElement);

            var filterText = AppSession.GallerySceneData.SearchString;
            // A term picked in the dropdown switches the IPCCC test to hierarchical matching on
            // its code, as ApplySearchDropdown takes it. Otherwise the typed text is matched as a
            // substring.
            bool searchActive = searchFieldDropdownApp.Dropdown.value != "Show All" && !string.IsNullOrEmpty(searchFieldDropdownApp.Dropdown.value);
            string pickedCode = searchActive ? searchFieldDropdownApp.Dropdown.value.Split(" - ")[0].Replace(" ", "").ToLower() : null;
            bool typeFilterActive = filterOptions != AssetType.None;
            bool subTypeFilterActive = subTypeFilterOptions != AssetSubType.None;
            // Recompute and store userData for all list rows; recalc filter here, keep search stored
            foreach (var projectView in projectCardViews)
            {
                var listRow = projectListView.Q<VisualElement>("list-row-" + projectView.Id);
                if (listRow == null) continue;

                // The rebuilt rows recompute the filter as ApplyFilter does, subtypes included.
                bool hasSelectedAssetType = (projectView.AssetTypeBitmask & filterOptions) == filterOptions;
                bool matchesFilter = !typeFilterActive || !subTypeFilterActive && hasSelectedAssetType || hasSelectedAssetType && DoesProjectContainsAnyAssetType(projectView);
                listRow.userData = matchesFilter;

                bool matchesSearch = true;
                // "Show All" is the first dropdown choice added in DisplaySearchTerms. It stands
                // for no search.
                if (!string.IsNullOrEmpty(filterText) && filterText != "Show All")
                {
                    string searchValue = filterText.ToLower();
                    var project = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(projectView.Id);
                    matchesSearch = projectView.Name.ToLower().Contains(searchValue) ||
                        (project?.Notes != null && project.Notes.ToLower().Contains(searchValue)) ||
                        (project?.Ipccc_temp != null && project.Ipccc_temp.Length > 0 && !string.IsNullOrEmpty(project.Ipccc_temp[0])
                            ? (searchActive
                                ? searchFieldController.CheckIPCCCMatch(project.Ipccc_temp[0].ToLower(), pickedCode)
                                : project.Ipccc_temp[0].ToLower().Contains(searchValue))
                            : false);
                }

                bool isVisible = matchesFilter && matchesSearch;
                listRow.style.display = isVisible ? DisplayStyle.Flex : DisplayStyle.None;
            }

            // Schedule dimension update after layout
            projectCardGridContainer.schedule.Execute(() => UpdateListViewDimensions()).StartingIn(10);
        }
        
        /// <summary>
        /// Sorts the actual ProjectCardView list according to the current listViewSortColumn and its order.
        /// </summary>
        private void SortProjectCardsForListView()
        {
            if (listViewSortColumn == ListViewSortColumn.Name)
            {
                // Sort project cards by name before building the list (handle null/empty names; always keep those at bottom)
                projectCardViews.Sort((a, b) =>
                {
                    string nameA = a.Name;
                    string nameB = b.Name;
                    bool nameAIsNullOrWS = string.IsNullOrWhiteSpace(nameA);
                    bool nameBIsNullOrWS = string.IsNullOrWhiteSpace(nameB);
                    if (isListViewNameSortAsc)
                    {
                        // In ascending order blank names go last. In descending order they go
                        // first.
                        if (nameAIsNullOrWS && !nameBIsNullOrWS) return 1;
                        if (!nameAIsNullOrWS && nameBIsNullOrWS) return -1;
                    }
                    else
                    {
                        if (nameAIsNullOrWS && !nameBIsNullOrWS) return -1;
                        if (!nameAIsNullOrWS && nameBIsNullOrWS) return 1;
                    }
                    int nameSort = string.Compare(nameA, nameB, StringComparison.OrdinalIgnoreCase);
                    return isListViewNameSortAsc ? nameSort : -nameSort;
                });
            }
            else if (listViewSortColumn == ListViewSortColumn.Created)
            {
                // Sort project cards by creation time (handle null/empty timestamps; always keep those at bottom)
                projectCardViews.Sort((a, b) =>
                {
                    var aProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(a.Id);
                    var bProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(b.Id);
                    string aStr = aProject?.CreationTimeStamp ?? "";
                    string bStr = bProject?.CreationTimeStamp ?? "";

                    bool aIsNullOrWS = string.IsNullOrWhiteSpace(aStr);
                    bool bIsNullOrWS = string.IsNullOrWhiteSpace(bStr);

                    if (isListViewCreatedSortAsc)
                    {
                        // Blank timestamps go last in ascending order and first in descending
                        // order.
                        if (aIsNullOrWS && !bIsNullOrWS) return 1;
                        if (!aIsNullOrWS && bIsNullOrWS) return -1;
                    }
                    else
                    {
                        if (aIsNullOrWS && !bIsNullOrWS) return -1;
                        if (!aIsNullOrWS && bIsNullOrWS) return 1;
                    }

                    bool aParsed = DateTime.TryParse(aStr, out DateTime aDate);
                    bool bParsed = DateTime.TryParse(bStr, out DateTime bDate);

                    // Dates compare as dates only when both parse. Otherwise the raw strings
                    // compare without regard to case.
                    int cmp = (aParsed && bParsed) ? aDate.CompareTo(bDate) : string.Compare(aStr, bStr, StringComparison.OrdinalIgnoreCase);

                    return isListViewCreatedSortAsc ? cmp : -cmp;
                });
            }
            else if (listViewSortColumn == ListViewSortColumn.IPCCC)
            {
                // Sort project cards by IPCCC term (handle null/empty; always keep those at bottom)
                projectCardViews.Sort((a, b) =>
                {
                    var aProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(a.Id);
                    var bProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(b.Id);
                    string aStr = aProject?.Ipccc_temp != null && aProject.Ipccc_temp.Length > 0 ? (aProject.Ipccc_temp[0] ?? "") : "";
                    string bStr = bProject?.Ipccc_temp != null && bProject.Ipccc_temp.Length > 0 ? (bProject.Ipccc_temp[0] ?? "") : "";

                    bool aIsNullOrWS = string.IsNullOrWhiteSpace(aStr);
                    bool bIsNullOrWS = string.IsNullOrWhiteSpace(bStr);
                    if (isListViewIpcccSortAsc)
                    {
                        if (aIsNullOrWS && !bIsNullOrWS) return 1;
                        if (!aIsNullOrWS && bIsNullOrWS) return -1;
                    }
                    else
                    {
                        if (aIsNullOrWS && !bIsNullOrWS) return -1;
                        if (!aIsNullOrWS && bIsNullOrWS) return 1;
                    }
                    
                    int cmp = string.Compare(aStr, bStr, StringComparison.OrdinalIgnoreCase);

                    return isListViewIpcccSortAsc ? cmp : -cmp;
                });
            }
            else if (listViewSortColumn == ListViewSortColumn.CaptureID)
            {
                // Sort by Capture ID extracted from the project notes
                projectCardViews.Sort((a, b) =>
                {
                    var aProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(a.Id);
                    var bProject = AppSession.CurrentUser?.ActiveWorkspace?.GetProjectById(b.Id);
                    string aStr = GetCaptureID(aProject);
                    string bStr = GetCaptureID(bProject);

                    bool aIsNull = string.IsNullOrWhiteSpace(aStr);
                    bool bIsNull = string.IsNullOrWhiteSpace(bStr);

                    if (isListViewCaptureIdSortAsc)
                    {
                        // Rows with no capture ID go last in ascending order and first in
                        // descending order.
                        if (aIsNull && !bIsNull) return 1;
                        if (!aIsNull && bIsNull) return -1;
                    }
                    else
                    {
                        if (aIsNull && !bIsNull) return -1;
                        if (!aIsNull && bIsNull) return 1;
                    }

                    int cmp = string.Compare(aStr, bStr, System.StringComparison.OrdinalIgnoreCase);
                    return isListViewCaptureIdSortAsc ? cmp : -cmp;
                });
            }
            // Default fallback: do nothing.
        }
        
        /// <summary>
        /// Returns the Capture ID value extracted from the project.Notes field.
        /// </summary>
        private string GetCaptureID(ProjectModel project)
        {
            // Prefer CaptureID from Notes, which is expected to have the format "CaptureID: ..."
            if (project?.Notes != null)
            {
                // The value is the first non-space run after "CaptureID:". "CaptureID: X12 more"
                // gives "X12".
                var match = Regex.Match(project.Notes, @"CaptureID:\s*(\S+)");
                if (match.Success)
                    return match.Groups[1].Value;

                // Also try to match a typical capture ID format anywhere in notes
                var simplerMatch = Regex.Match(project.Notes, ProjectCardView.ID_TAG_REGEX_PATTERN, RegexOptions.IgnoreCase);
                if (simplerMatch.Success)
                    return simplerMatch.Value;
            }

            // The result is never null. Callers test Length and IsNullOrWhiteSpace.
            return "";
        }

        /// <summary>
        /// Show the project card grid view by hiding the list and showing the grid container.
        /// </summary>
        private void ShowProjectCardGridView()
        {
            // Restore vertical scrolling before showing grid view
            projectCardGridContainer.verticalScrollerVisibility = ScrollerVisibility.Auto;
            // Reset width to auto; let it fill container naturally for grid cards
            projectListView.style.width = StyleKeyword.Auto;
            projectListView.style.display = DisplayStyle.None;
            projectCardGrid.style.display = DisplayStyle.Flex;
            
            // Re-apply card sizing based on container width
            projectCardGridContainer.schedule.Execute(() => DynamicResizeProjectCardBaseOnContainer()).StartingIn(10);
        }

        /// <summary>
        /// Download list view data as CSV file.
        /// </summary>
        private void DownloadListViewCsv()
        {
            if (!isListViewMode || projectListView == null) return;

            // CSV headers
            string[] headers = { "Project Name", "Created", "IPCCC", "Assets", "Capture ID" };
            List<string[]> rows = new List<string[]>();

            // Get scroll container from side container element
            var sideContainer = projectListView.Q<VisualElement>("list-view-outer-container");
            if (sideContainer == null) return;
            
            var scrollContainer = sideContainer.Q<ScrollView>("list-view-scroll-container");
            if (scrollContainer == null) return;

            // Iterate over list rows
            foreach (var listRow in scrollContainer.contentContainer.Children())
            {
                // Rows hidden by the filter or search are skipped, so the file holds only what is
                // on screen.
                if (listRow.resolvedStyle.display == DisplayStyle.None) continue; // Skip hidden rows

                // Find labels in row
                string projectName = "";
                string createdDate = "";
                string ipccc = "";
                string assetsIcons = "";
                string captureId = "";

                // Get child labels and the assets list
                var childLabels = new List<Label>();
                // The icon cell is a plain VisualElement, not a Label. Each row has four labels:
                // name, created, IPCCC and capture ID.
                foreach (var child in listRow.Children())
                {
                    if (child is Label label) childLabels.Add(label);
                }
                if (childLabels.Count >= 1) projectName = childLabels[0].text;
                if (childLabels.Count >= 2) createdDate = childLabels[1].text;
                if (childLabels.Count >= 3) ipccc = childLabels[2].text;
                // now Capture ID is static 4 vs 5
                if (childLabels.Count >= 5) captureId = childLabels[4].text;
                else if (childLabels.Count >= 4 && childLabels[3].name == "list-row-captureid") captureId = childLabels[3].text;

                // Find the child that holds the asset icons
                VisualElement assetsContainerElem = null;
                foreach (var child in listRow.Children())
                {
                    if (child != null)
                    {
                        if (child.childCount > 0)
                        {
                            foreach (var grandChild in child.Children())
                            {
                                // The icon cell is found by its icons' class names. A row with no
                                // icons leaves the Assets column empty.
                                if (grandChild.ClassListContains("surface-asset-icon") ||
                                    grandChild.ClassListContains("volumetric-asset-icon") ||
                                    grandChild.ClassListContains("multimedia-asset-icon") ||
                                    grandChild.ClassListContains("label-asset-icon"))
                                {
                                    assetsContainerElem = child;
                                    break;
                                }
                            }
                            if (assetsContainerElem != null)
                            {
                                break;
                            }
                        }
                    }
                }
                if (assetsContainerElem != null)
                {
                    var assetParts = new List<string>();
                    foreach (var icon in assetsContainerElem.Children())
                    {
                        if (icon.ClassListContains("surface-asset-icon")) assetParts.Add("Surface");
                        if (icon.ClassListContains("volumetric-asset-icon")) assetParts.Add("Volumetric");
                        if (icon.ClassListContains("multimedia-asset-icon")) assetParts.Add("Multimedia");
                        if (icon.ClassListContains("label-asset-icon")) assetParts.Add("Label");
                    }
                    assetsIcons = string.Join(";", assetParts);
                }

                // Now add Capture ID as a separate column
                // If not already set from children, attempt to find it with a safe query
                if (string.IsNullOrEmpty(captureId))
                {
                    var captureLabel = listRow.Q<Label>("list-row-captureid");
                    if (captureLabel != null) captureId = captureLabel.text;
                }

                rows.Add(new string[]
                {
                    CsvEscape(projectName),
                    CsvEscape(createdDate),
                    CsvEscape(ipccc),
                    CsvEscape(assetsIcons),
                    CsvEscape(captureId)
                });
            }

            // Build CSV string
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", headers));
            foreach (var row in rows) sb.AppendLine(string.Join(",", row));

            // Save to file (Downloads folder)
            string csv = sb.ToString();
            // The file name is fixed, so each export overwrites the previous one.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "gallery-list.csv");
            File.WriteAllText(path, csv);

            Debug.Log("CSV downloaded to: " + path);
        }
        private string CsvEscape(string s)
        {
            if (s == null) return "";
            // Values with a comma, quote or newline are wrapped in quotes, and inner quotes are
            // doubled. a"b,c becomes "a""b,c".
            if (s.Contains(",") || s.Contains("\"") || s.Contains("\n")) return "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
    }
}
