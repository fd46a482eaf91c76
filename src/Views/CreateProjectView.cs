/*
 * Runs a two-step form for creating a project: a basic-info drawer (workspace, name, notes, IPCCC
 * code), then an add-asset drawer with one section per entry in selectedAssets, plus a browse
 * drawer that lists assets already in the active workspace. Each input change writes into this
 * view's own fields and calls UpdateUIWithModel, which rebuilds every asset section from
 * selectedAssets and works out again whether Next and Done are enabled, so the list, not the
 * widgets, holds the state. Files are picked through SimpleFileBrowser inside a coroutine, and a
 * volumetric folder is scanned for DICOM series by a DICOMStudyProcessor kept in a field for later
 * series switches. On Done each entry becomes an AssetModel, either reused or built from its
 * files, and is attached to a new ProjectModel that is handed out through EvtCreateProject. The
 * basic-info step can only become valid after Display has received a UserModel, because that is
 * the only place activeWorkspace is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Dravinor.Controllers;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    /// <summary>
    /// The constructors only pass their arguments on to View. Every other method uses the elements
    /// that Init looks up, so Init must run before any of them, and RegisterCallbacks must run
    /// after it.
    /// </summary>
    public class CreateProjectView : View
    {
        // constants for top-level elements
        const string ASSET_ITEM_UXML = "Uxml/CreateProjectAssetItem";
        /// <summary>
        /// Icon resources for the rows of the browse list, chosen per asset type and subtype in
        /// CreateAssetInListLayout.
        /// </summary>
        const string PHOTOGRAMMETRY_ICON_PATH = "UI/Icons/Actions/surface";
        const string SCULPTED_ICON_PATH = "UI/Icons/Shapes/sculpted";
        const string SEGMENTED_ICON_PATH = "UI/Icons/Shapes/segmented";
        const string VIDEO_ICON_PATH = "UI/Icons/Actions/multimedia";
        const string IMAGE_ICON_PATH = "UI/Icons/Shapes/asset_image";
        const string VOLUMETRIC_ICON_PATH = "UI/Icons/Actions/volumetric";
        /// <summary>
        /// Element names of the three drawers and the buttons and inputs of the basic-info step,
        /// looked up once in Init.
        /// </summary>
        const string CREATE_PROJECT_DRAWER = "create-project-basic-info-drawer";
        const string CREATE_PROJECT_ADD_ASSET_DRAWER = "create-project-add-asset-drawer";
        const string CREATE_PROJECT_BROWSE_TO_ASSET_DRAWER = "create-project-browse-to-asset-drawer";
        const string CREATE_PROJECT_DISCARD_BUTTON = "create-project-discard";
        const string CREATE_PROJECT_DONE_BUTTON = "create-project-done";
        const string CREATE_PROJECT_WORKSPACE = "project-name-workspace";
        const string CREATE_PROJECT_NAME = "project-name-input-field";
        const string CREATE_PROJECT_NOTE = "project-notes-input-field";
        const string CREATE_PROJECT_IPCCC_CODE = "create-project-ipccc-code";
        const string CREATE_PROJECT_ADD_ASSET_SCROLl_VIEW = "create-project-add-asset-scroll-view";
        const string ADD_ITEMS_SCROLL_VIEW = "asset-items-scroll-view";
        
        // constants for ui element data
        const string ASSET_ITEM_ICON = "asset-item-icon";
        /// <summary>
        /// Names of elements inside one cloned row of the browse list, looked up per row in
        /// CreateAssetInListLayout.
        /// </summary>
        const string ASSET_ITEM_LIST_VIEW = "asset-item-list-view";
        const string ASSET_ITEM_LABEL = "asset-item-label";

        // constants for asset form identifier
        const string CREATE_PROJECT_ADD_ANOTHER_ASSET = "create-project-add-another-asset";
        /// <summary>
        /// Names of elements inside one cloned asset section. They are looked up on each fresh
        /// clone in AddAssetRegisterCallBackAndBindingData, not on the root.
        /// </summary>
        const string CREATE_PROJECT_ASSET_TYPE = "create-project-asset-type";
        const string CREATE_PROJECT_ASSET_SUB_TYPE = "create-project-asset-sub-type";
        const string CREATE_PROJECT_ASSET_INDEX = "create-project-asset-index";
        const string CREATE_PROJECT_BROWSE_ASSET = "create-project-browse-asset";
        const string CREATE_PROJECT_UPLOAD_ASSET = "create-project-upload-asset";
        const string CREATE_PROJECT_DEFAULT_FILE_NAME = "create-project-default-file-name";
        const string CREATE_PROJECT_NEXT_BUTTON = "create-project-next";
        const string CREATE_PROJECT_BACK_BUTTON = "create-project-back";
        const string CREATE_PROJECT_DELETE_BUTTON = "create-project-asset-delete";
        const string CREATE_PROJECT_VOLUMETRIC_METADATA = "create-project-volumetric-metadata";
        const string SERIES_METADATA = "series-metadata";
        const string SERIES_DROPDOWN = "series-dropdown";

        // search asset element varialbles
        const string VIEW_ASSET_SEARCH = "search-asset";
        const string VIEW_ASSET_BACK_BUTTON = "browse-asset-back-button";

        // ui element variables
        private CustomButton createProjectDiscard;
        private CustomButton createProjectNext;
        private CustomButton createProjectBack;
        private CustomButton createProjectDone;
        private DrawerApp createProjectDrawer;
        private ScrollView createProjectAddAssetScrollView;
        private ScrollView addAssetListScrollView;
        private DrawerApp createProjectAddAssetDrawer;
        private DrawerApp createProjectBrowseToAssetDrawer;
        private DropdownField createProjectWorkspace;
        private InputField createProjectName;
        private InputField createProjectNote;
        private DropdownField createProjectIpccc;
        private CustomButton createProjectAddAsset;
        private InputField searchExistingAsset;
        private CustomButton viewAssetBackButton;

        // data form variables
        private SearchDropdownController searchFieldController;
        private VisualTreeAsset assetSectionItemTemplate = Resources.Load<VisualTreeAsset>(ASSET_ITEM_UXML);
        /// <summary>
        /// Position in selectedAssets of the entry that the browse drawer will fill.
        /// OpenViewAssetListDrawer sets it, a row click reads it, and closing the drawer puts it
        /// back to -1.
        /// </summary>
        private int activeAssetIndex = -1;
        private string searchAssetText = "";
        private string activeWorkspace;
        /// <summary>
        /// Project name as last typed. It is a view field, and its changes go through
        /// UpdateUIWithModel like the other form fields.
        /// </summary>
        private string name = "";
        private string ipccc = "";
        private string notes = "";
        /// <summary>
        /// One FormAsset per asset section, in display order. Callbacks refer to entries by
        /// position, so after any insert or removal the sections are rebuilt with fresh positions.
        /// </summary>
        private List<FormAsset> selectedAssets = new List<FormAsset>();
        /// <summary>
        /// Stays null until a volumetric folder holding at least one series has been picked. The
        /// series dropdown handler reads it to switch series.
        /// </summary>
        private DICOMStudyProcessor dICOMStudyProcessor;
        /// <summary>
        /// Starts with an empty delegate so that the event can be raised without a null check when
        /// nothing has subscribed.
        /// </summary>
        public event Action<ProjectModel> EvtCreateProject = delegate(ProjectModel a) { };

        public CreateProjectView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CreateProjectView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CreateProjectView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Looks up every element by name. PopulateIpcccCode runs in the middle because it needs
        /// createProjectIpccc, which is queried just above it.
        /// </summary>
        protected override void Init()
        {
            createProjectDrawer = RootVisualElement.Q<DrawerApp>(CREATE_PROJECT_DRAWER);
            createProjectAddAssetDrawer = RootVisualElement.Q<DrawerApp>(CREATE_PROJECT_ADD_ASSET_DRAWER);
            createProjectDiscard = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_DISCARD_BUTTON);
            createProjectNext = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_NEXT_BUTTON);
            createProjectWorkspace = RootVisualElement.Q<DropdownField>(CREATE_PROJECT_WORKSPACE);
            createProjectName = RootVisualElement.Q<InputField>(CREATE_PROJECT_NAME);
            createProjectNote = RootVisualElement.Q<InputField>(CREATE_PROJECT_NOTE);
            createProjectIpccc = RootVisualElement.Q<DropdownField>(CREATE_PROJECT_IPCCC_CODE);
            PopulateIpcccCode();
            createProjectBack = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_BACK_BUTTON);
            createProjectDone = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_DONE_BUTTON);
            createProjectBrowseToAssetDrawer = RootVisualElement.Q<DrawerApp>(CREATE_PROJECT_BROWSE_TO_ASSET_DRAWER);
            createProjectAddAssetScrollView = RootVisualElement.Q<ScrollView>(CREATE_PROJECT_ADD_ASSET_SCROLl_VIEW);
            createProjectAddAsset = RootVisualElement.Q<CustomButton>(CREATE_PROJECT_ADD_ANOTHER_ASSET);
            addAssetListScrollView = RootVisualElement.Q<ScrollView>(ADD_ITEMS_SCROLL_VIEW);

            searchExistingAsset = RootVisualElement.Q<InputField>(VIEW_ASSET_SEARCH);
            viewAssetBackButton = RootVisualElement.Q<CustomButton>(VIEW_ASSET_BACK_BUTTON);
        }

        /// <summary>
        /// Appends a blank entry. The new section appears only because UpdateUIWithModel rebuilds
        /// all sections from the list.
        /// </summary>
        private void AddNewAssetSection()
        {
            FormAsset newForm = new FormAsset();
            selectedAssets.Add(newForm);
            UpdateUIWithModel();
        }

        protected override void RegisterCallbacks()
        {
            // events for base panel
            createProjectNext.Button.RegisterCallback<ClickEvent>(evt =>
            {
                createProjectAddAssetDrawer.Open("0", DrawerApp.StateOpenVariants.KeepOthers);
                // The first visit to the add-asset step starts with one empty section. Going back
                // and forward again keeps the entries already there, because only the basic-info
                // drawer's open-state change clears them.
                if (selectedAssets.Count == 0)
                {
                    AddNewAssetSection();
                }
            });
            // Like the name and notes handlers, this stores the value and redraws, which also
            // works out again whether Next is enabled.
            createProjectIpccc.RegisterValueChangedCallback(evt =>
            {
                ipccc = evt.newValue;
                UpdateUIWithModel();
            });
            // Any change in the basic-info drawer's open state clears the form. activeWorkspace is
            // not cleared, so the workspace shown stays.
            createProjectDrawer.EvtOpenChanged += (_, __) =>
            {
                ResetForm();
            };
            createProjectDiscard.Button.RegisterCallback<ClickEvent>(_ =>
            {
                createProjectDrawer.Dismiss();
            });
            createProjectName.TextField.RegisterValueChangedCallback(evt =>
            {
                name = evt.newValue;
                UpdateUIWithModel();
            });
            createProjectNote.TextField.RegisterValueChangedCallback(evt =>
            {
                notes = evt.newValue;
                UpdateUIWithModel();
            });
            
            // events for add asset panel
            createProjectBack.Button.RegisterCallback<ClickEvent>(_ =>
            {
                createProjectAddAssetDrawer.Dismiss();
            });
            createProjectDone.Button.RegisterCallback<ClickEvent>(_ =>
            {
                CreateNewProject();
            });
            createProjectAddAsset.Button.RegisterCallback<ClickEvent>(_ =>
            {
                AddNewAssetSection();
            });

            // events for search panel
            searchExistingAsset.TextField.RegisterValueChangedCallback(evt =>
            {
                // Each change in the search text rebuilds the browse list with the new filter.
                searchAssetText = evt.newValue;
                PopulateAssetList();
            });
            viewAssetBackButton.Button.RegisterCallback<ClickEvent>(_ =>
            {
                CloseViewAssetListDrawer();
            });
        }

        /// <summary>
        /// Clears name, notes, code and all asset entries, replacing the list with a new instance,
        /// then redraws so that the inputs and sections match the empty state.
        /// </summary>
        private void ResetForm()
        {
            name = "";
            notes = "";
            ipccc = "";
            selectedAssets = new List<FormAsset>();
            activeAssetIndex = 0;
            UpdateUIWithModel();
        }

        #region Callback functions

        /// <summary>
        /// BASIC_INFO needs a workspace, name and notes; the IPCCC code is not required. ADD_ASSET
        /// needs each entry to have a type and either picked files or an existing asset with an Id.
        /// All() is true for an empty list, so zero entries pass the asset check. Example: a
        /// "Surface" entry with two picked files passes, but one with a type and nothing picked
        /// fails and keeps Done disabled.
        /// </summary>
        private bool CheckCreateProjectValid(STEP step)
        {
            if (step == STEP.BASIC_INFO)
            {
                return !string.IsNullOrEmpty(activeWorkspace) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(notes);
            }
            
            return selectedAssets.All(asset => !string.IsNullOrEmpty(asset.assetType) && (asset.selectedFiles != null && asset.selectedFiles.Length != 0 || asset.asset != null && !string.IsNullOrEmpty(asset.asset.Id)));
        }

        /// <summary>
        /// Dismisses the add-asset drawer before the basic-info drawer.
        /// </summary>
        public void ClosePanel()
        {
            createProjectAddAssetDrawer.Dismiss(null, true, true);
            createProjectDrawer.Dismiss(null, true, true);
        }

        /// <summary>
        /// Clears the search text and the target index, so the next browse starts unfiltered and no
        /// row click can write to an old entry.
        /// </summary>
        private void CloseViewAssetListDrawer()
        {
            searchAssetText = "";
            activeAssetIndex = -1;
            createProjectBrowseToAssetDrawer.Dismiss();
        }

        /// <summary>
        /// Records which entry the browse drawer is filling before it opens. Row clicks write to
        /// that entry.
        /// </summary>
        private void OpenViewAssetListDrawer(int activeIndex)
        {
            activeAssetIndex = activeIndex;
            createProjectBrowseToAssetDrawer.Open("0", DrawerApp.StateOpenVariants.KeepOthers);
        }

        /// <summary>
        /// Maps an asset type to the string used as the type dropdown value and compared throughout
        /// this class. Types other than the three listed give "".
        /// </summary>
        private string GetAssetType(AssetType assetType)
        {
            if (assetType == AssetType.Multimedia) return "Multimedia";
            else if (assetType == AssetType.Surface) return "Surface";
            else if (assetType == AssetType.Volumetric) return "Volumetric";
            else return "";
        }
        /// <summary>
        /// Binds one freshly cloned section to the entry at activeIndex. Each closure captures
        /// activeIndex, which stays correct only until the list changes. Every change that alters
        /// the list is followed by a full redraw that clones new sections with new indexes.
        /// </summary>
        private void AddAssetRegisterCallBackAndBindingData(VisualElement parent, int activeIndex, FormAsset asset)
        {
            // Puts the cloned section into normal layout flow and lets its height follow its
            // content.
            parent.style.position = Position.Relative;
            parent.style.height = StyleKeyword.Auto;
            var assetIndexEl = parent.Q<CustomLabel>(CREATE_PROJECT_ASSET_INDEX);
            var assetTypeEl = parent.Q<DropdownField>(CREATE_PROJECT_ASSET_TYPE);
            var assetSubTypeEl = parent.Q<DropdownField>(CREATE_PROJECT_ASSET_SUB_TYPE);
            var browseAssetBtn = parent.Q<CustomButton>(CREATE_PROJECT_BROWSE_ASSET);
            var uploadAssetBtn = parent.Q<CustomButton>(CREATE_PROJECT_UPLOAD_ASSET);
            var defaultFileNameEl = parent.Q<InputField>(CREATE_PROJECT_DEFAULT_FILE_NAME);
            var deleteThisAsset = parent.Q<CustomButton>(CREATE_PROJECT_DELETE_BUTTON);
            var seriesDropdown = parent.Q<DropdownField>(SERIES_DROPDOWN);
            var seriesMetadata = parent.Q<Label>(SERIES_METADATA);
            var volumetricMetadata = parent.Q<VisualElement>(CREATE_PROJECT_VOLUMETRIC_METADATA);
            
            // Fills the subtype choices for the entry's type before any subtype value is set
            // below.
            UpdateSubTypeDropdownAvailableChoices(asset, assetSubTypeEl);
            if(asset.assetType != "Volumetric") volumetricMetadata.SetVisible(false);
            else {
                volumetricMetadata.SetVisible(true);
                // When a section is redrawn, the series text and choices stored on the entry are
                // restored. Choices are set only if the new dropdown has none.
                if(asset.seriesMetadata != null){
                    seriesMetadata.text = asset.seriesMetadata;
                    if(seriesDropdown.choices.Count == 0){
                        seriesDropdown.choices = asset.seriesChoices;
                    }
                }
            } 
            
            // Shown 1-based: entry 0 is labelled "#1".
            assetIndexEl.value = $"#{activeIndex + 1}";
            assetTypeEl.value = asset.assetType;
            // An entry filled from files on disk keeps both dropdowns editable.
            if (asset.selectedFiles != null && asset.selectedFiles.Length != 0)
            {
                assetTypeEl.value = asset.assetType;
                assetTypeEl.SetEnabled(true);
                assetSubTypeEl.SetEnabled(true);
            }

            // An existing asset picked from the browse list sets the type and subtype to the
            // asset's own and locks both dropdowns. Example: a Surface asset with SubType
            // Segmented gives "Surface" and "Segmented".
            if (asset.asset != null && asset.asset.Id != "")
            {
                assetTypeEl.value = GetAssetType(asset.asset.Type);

                switch (asset.asset.Type)
                {
                    case AssetType.Multimedia:
                        asset.assetSubType = ((MultimediaAssetModel)asset.asset).SubType.ToString();
                        break;
                    case AssetType.Surface:
                        asset.assetSubType = ((SurfaceAssetModel)asset.asset).SubType.ToString();
                        break;
                    case AssetType.Volumetric:
                        asset.assetSubType = ((VolumetricAssetModel)asset.asset).SubType.ToString();
                        break;
                }
                
                assetTypeEl.SetEnabled(false);
                assetSubTypeEl.SetEnabled(false);
            }

            // Shows the entry's stored subtype, or sets and shows the default for its type if none
            // is stored.
            UpdateSubTypeValueFromAsset(asset, assetSubTypeEl);

            // The name field shows the entry's name. It is editable only when isEditAssetName is
            // true: that is set after picking files and cleared after choosing an existing asset.
            defaultFileNameEl.SetDefaultStringWithoutNotify(selectedAssets[activeIndex].assetName);
            defaultFileNameEl.SetEnabled(selectedAssets[activeIndex].isEditAssetName);
            
            // Callbacks
            assetTypeEl.RegisterValueChangedCallback(evt =>
            {
                // A type change shows or hides the volumetric block, stores the new type, and
                // resets the subtype to its default. It also clears the files, name and linked
                // asset, since what was picked for one type does not fit another, and then
                // redraws.
                if(evt.newValue == "Volumetric"){
                    Logger.LogDebug("Show Volumetric Metadata");
                    volumetricMetadata.SetVisible(true);
                    seriesDropdown.RegisterValueChangedCallback(_=>{
                        Logger.LogDebug("change series");
                    });
                }
                else {
                    Logger.LogDebug("Hide Volumetric Metadata");
                    volumetricMetadata.SetVisible(false);
                }
                selectedAssets[activeIndex].assetType = evt.newValue;
                SetSubTypeDefaultValue(asset, assetSubTypeEl);
                ResetUploadedFile(defaultFileNameEl, activeIndex);
                UpdateUIWithModel();
            });
            assetSubTypeEl.RegisterValueChangedCallback(evt =>
            {
                // A subtype change also clears the picked files, because the file filter used in
                // ShowAssetDialog depends on the subtype.
                selectedAssets[activeIndex].assetSubType = evt.newValue;
                ResetUploadedFile(defaultFileNameEl, activeIndex);
                UpdateUIWithModel();
            });
            defaultFileNameEl.TextField.RegisterValueChangedCallback(evt =>
            {
                // The name is stored without a redraw, so typing does not rebuild the sections.
                selectedAssets[activeIndex].assetName = evt.newValue;
            });
            uploadAssetBtn.Button.RegisterCallback<ClickEvent>(_ =>
            {
                UploadNewAsset(activeIndex);
            });
            browseAssetBtn.Button.RegisterCallback<ClickEvent>(_ =>
            {
                OpenViewAssetListDrawer(activeIndex);
            });
            deleteThisAsset.Button.RegisterCallback<ClickEvent>(_ =>
            {
                // Removing an entry shifts the later ones down by one. The redraw renumbers the
                // sections and rebinds their closures to the new positions.
                selectedAssets.RemoveAt(activeIndex);
                UpdateUIWithModel();
            });
            seriesDropdown.RegisterValueChangedCallback(evt=>{
                // Choosing a series makes it the processor's current key and reloads the entry's
                // metadata, size, voxel sizes and file list, naming the entry after the series.
                // PrepareDicomStudyFolder does the same steps for the first series.
                dICOMStudyProcessor.currentSeriesKey = seriesDropdown.value;
                selectedAssets[activeIndex].seriesMetadata = dICOMStudyProcessor.GetMetadataForCurrentKey();
                // The series info is read as an indexed array: 0 is the rows (height), 1 the
                // columns (width), 2 the slice count, and 3 to 5 the voxel sizes along X, Y and Z.
                selectedAssets[activeIndex].imageWidth = dICOMStudyProcessor.GetSeriesInfo()[1];
                selectedAssets[activeIndex].imageHeight = dICOMStudyProcessor.GetSeriesInfo()[0];
                selectedAssets[activeIndex].numSlices = dICOMStudyProcessor.GetSeriesInfo()[2];
                selectedAssets[activeIndex].voxelSizeX = dICOMStudyProcessor.GetSeriesInfo()[3];
                selectedAssets[activeIndex].voxelSizeY = dICOMStudyProcessor.GetSeriesInfo()[4];
                selectedAssets[activeIndex].voxelSizeZ = dICOMStudyProcessor.GetSeriesInfo()[5];
                // The entry's files become those of the chosen series, replacing the files of the
                // previous series.
                List<string> selectedFiles = dICOMStudyProcessor.GetSelectedFiles();
                selectedAssets[activeIndex].selectedFiles = selectedFiles.ToArray();
                selectedAssets[activeIndex].assetName = seriesDropdown.value;
                UpdateUIWithModel();
            });
        }

        /// <summary>
        /// Rebuilds the subtype choices from the enum for the entry's type. An entry with no type,
        /// or a type not listed here, gets an empty list.
        /// </summary>
        private static void UpdateSubTypeDropdownAvailableChoices(FormAsset asset, DropdownField assetSubTypeEl)
        {
            assetSubTypeEl.choices.Clear();
            switch (asset.assetType)
            {
                case "Surface":
                    foreach (SurfaceAssetModel.AssetSubType subType in Enum.GetValues(typeof(SurfaceAssetModel.AssetSubType)))
                    {
                        assetSubTypeEl.choices.Add(subType.ToString());
                    }
                    break;
                
                case "Multimedia":
                    foreach (MultimediaAssetModel.AssetSubType subType in Enum.GetValues(typeof(MultimediaAssetModel.AssetSubType)))
                    {
                        switch (subType)
                        {
                            // audio and text are not offered for submission
                            case MultimediaAssetModel.AssetSubType.Audio:
                            case MultimediaAssetModel.AssetSubType.Text:
                            // skip Unknown type since it make user confused
                            case MultimediaAssetModel.AssetSubType.Unknown:
                            // recordings are not offered for submission
                            case MultimediaAssetModel.AssetSubType.AssetRecording:
                            case MultimediaAssetModel.AssetSubType.ProjectRecording:
                                break;
                            // Any multimedia subtype not skipped above, such as Video or Image, is
                            // offered.
                            default:
                                assetSubTypeEl.choices.Add(subType.ToString());
                                break;
                        }
                    }
                    break;
                
                case "Volumetric":
                    foreach (VolumetricAssetModel.AssetSubType subType in Enum.GetValues(typeof(VolumetricAssetModel.AssetSubType)))
                    {
                        assetSubTypeEl.choices.Add(subType.ToString());
                    }
                    break;
            }
        }

        /// <summary>
        /// Defaults are Photogrammetry, Video and CT. They are set without notification so that the
        /// subtype handler, which clears picked files, does not run.
        /// </summary>
        private void SetSubTypeDefaultValue(FormAsset asset, DropdownField assetSubTypeEl)
        {
            switch (asset.assetType)
            {
                case "Surface":
                    var photogrammetry = SurfaceAssetModel.AssetSubType.Photogrammetry;
                    asset.assetSubType = photogrammetry.ToString();
                    assetSubTypeEl.SetValueWithoutNotify(photogrammetry.ToString());
                    break;
                
                case "Multimedia":
                    var subType = MultimediaAssetModel.AssetSubType.Video;
                    asset.assetSubType = subType.ToString();
                    assetSubTypeEl.SetValueWithoutNotify(subType.ToString());
                    break;
                
                case "Volumetric":
                    var volSubType = VolumetricAssetModel.AssetSubType.CT;
                    asset.assetSubType = volSubType.ToString();
                    assetSubTypeEl.SetValueWithoutNotify(volSubType.ToString());
                    break;
            }
        }

        /// <summary>
        /// An entry without a subtype falls back to the default for its type; otherwise the stored
        /// one is shown without triggering the subtype handler.
        /// </summary>
        private void UpdateSubTypeValueFromAsset(FormAsset asset, DropdownField assetSubtypeEl)
        {
            string subTypeString = asset.assetSubType;
            if (string.IsNullOrEmpty(subTypeString))
            {
                SetSubTypeDefaultValue(asset, assetSubtypeEl);
            } else
            {
                assetSubtypeEl.SetValueWithoutNotify(subTypeString);
            }
        }

        /// <summary>
        /// Clears the entry's files, name and linked asset. The name field is blanked without
        /// notification so that its handler does not store the empty text a second time.
        /// </summary>
        private void ResetUploadedFile(InputField fileNameField, int assetIndex)
        {
            selectedAssets[assetIndex].ResetSelectedFiles();
            selectedAssets[assetIndex].SetName(string.Empty);
            selectedAssets[assetIndex].SetAsset(null);
            fileNameField.TextField.SetValueWithoutNotify(string.Empty);
        }

        private void UploadNewAsset(int activeIndex)
        {
            // Runs as a coroutine because the file dialog is awaited with yield.
            ShowAssetDialog(activeIndex).StartAsCoroutine();
        }

        /// <summary>
        /// Reads the entry's type and subtype when called. The subtype must be a name in the
        /// matching enum, since Enum.Parse throws otherwise. Multimedia allows one file filtered by
        /// its subtype's extensions. Surface allows several files, plus texture extensions, only
        /// for Photogrammetry. Volumetric picks one folder.
        /// </summary>
        private System.Collections.IEnumerator ShowAssetDialog(int activeIndex)
        {
            var assetType = selectedAssets[activeIndex].assetType;
            var subType = selectedAssets[activeIndex].assetSubType;

            if (assetType == "Multimedia")
            {
                var parsedEnum = (MultimediaAssetModel.AssetSubType)Enum.Parse(typeof(MultimediaAssetModel.AssetSubType), subType);
                var extensions = MultimediaAssetModel.GetFileExtensions(parsedEnum);
                FileBrowser.SetFilters(false, new FileBrowser.Filter("Files", extensions));
                yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, $"Select multimedia ({string.Join(", ", extensions)}) file", "Select");
            }
            else if (assetType == "Surface")
            {
                var parsedEnum = (SurfaceAssetModel.AssetSubType)Enum.Parse(typeof(SurfaceAssetModel.AssetSubType), subType);
                var extensions = SurfaceAssetModel.GetFileExtensions((SurfaceAssetModel.AssetSubType)Enum.Parse(typeof(SurfaceAssetModel.AssetSubType), subType)).ToList();
                var allowMultiSelect = false;
                // Photogrammetry needs a model file plus its textures, so texture extensions are
                // added and several files can be picked at once.
                if (SurfaceAssetModel.AssetSubType.Photogrammetry == parsedEnum)
                {
                    extensions.AddRange(SurfaceAssetModel.TextureExtensions);
                    allowMultiSelect = true;
                }
                
                FileBrowser.SetFilters(false, new FileBrowser.Filter("Files", extensions.ToArray()));
                yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, allowMultiSelect, null, null, $"Select surface ({string.Join(", ", extensions)}) files", "Select");
            }
            else if (assetType == "Volumetric")
            {
                yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Folders, false, null, null, "Select DICOM Study Folder", "Select");
            }
            else
            {
                yield return new NotSupportedException(assetType + " file loading is not supported");
            }

            // A cancelled dialog leaves the entry as it was.
            if (FileBrowser.Success)
            {
                if(assetType == "Volumetric"){
                    // The processor is kept in a field so the series dropdown callback can switch
                    // series later. Only one processor is held at a time, so it belongs to the
                    // most recently opened folder that held a series.
                    dICOMStudyProcessor = PrepareDicomStudyFolder(activeIndex, selectedAssets) ?? dICOMStudyProcessor;
                } else {
                    // Picking files unlinks any asset chosen earlier from the browse list.
                    selectedAssets[activeIndex].asset = null;
                    selectedAssets[activeIndex].selectedFiles = FileBrowser.Result;
                    // The name defaults to the first picked file without its extension, for
                    // example "scans/heart.obj" becomes "heart". The user can then edit it.
                    selectedAssets[activeIndex].assetName = Path.GetFileNameWithoutExtension(FileBrowser.Result[0]);
                    selectedAssets[activeIndex].isEditAssetName = true;
                }
                UpdateUIWithModel();
            }
        }

        /// <summary>
        /// Reads the folder from FileBrowser.Result[0], so it must run right after a successful
        /// folder dialog. It returns null for a null list or a folder without series, leaving the
        /// entry unchanged. Otherwise it fills the entry from the first series and returns the
        /// processor.
        /// </summary>
        public static DICOMStudyProcessor PrepareDicomStudyFolder(int activeIndex, List<FormAsset> selectedAssets)
        {
            if (selectedAssets == null) {
                return null;
            }
            
            DICOMStudyProcessor dICOMStudyProcessor = new DICOMStudyProcessor();
            List<string> seriesList = dICOMStudyProcessor.findDICOMSeriesNames(FileBrowser.Result[0]);
            // A folder with no DICOM series leaves the entry as it was.
            if (seriesList.Count == 0)
            {
                return null;
            }

            selectedAssets[activeIndex].seriesChoices = seriesList;
            selectedAssets[activeIndex].asset = null;
            // The first series found becomes current, and the entry is named after it.
            dICOMStudyProcessor.currentSeriesKey = seriesList[0];
            selectedAssets[activeIndex].seriesMetadata = dICOMStudyProcessor.GetMetadataForCurrentKey();
            selectedAssets[activeIndex].imageWidth = dICOMStudyProcessor.GetSeriesInfo()[1];
            selectedAssets[activeIndex].imageHeight = dICOMStudyProcessor.GetSeriesInfo()[0];
            selectedAssets[activeIndex].numSlices = dICOMStudyProcessor.GetSeriesInfo()[2];
            selectedAssets[activeIndex].voxelSizeX = dICOMStudyProcessor.GetSeriesInfo()[3];
            selectedAssets[activeIndex].voxelSizeY = dICOMStudyProcessor.GetSeriesInfo()[4];
            selectedAssets[activeIndex].voxelSizeZ = dICOMStudyProcessor.GetSeriesInfo()[5];
            List<string> selectedFiles = dICOMStudyProcessor.GetSelectedFiles();
            selectedAssets[activeIndex].selectedFiles = selectedFiles.ToArray();
            selectedAssets[activeIndex].assetName = seriesList[0];
            return dICOMStudyProcessor;
        }

        /// <summary>
        /// Builds one row of the browse list. A click copies the asset into the entry at
        /// activeAssetIndex, locks its name and closes the drawer. The writes come before
        /// CloseViewAssetListDrawer because closing resets activeAssetIndex to -1.
        /// </summary>
        private void CreateAssetInListLayout(AssetModel asset, VisualElement parent)
        {
            var assetListViewEl = parent.Q<VisualElement>(ASSET_ITEM_LIST_VIEW);
            var assetIconEl = parent.Q<Icon>(ASSET_ITEM_ICON);
            var assetLabelEl = parent.Q<CustomLabel>(ASSET_ITEM_LABEL);
            assetListViewEl.RegisterCallback<ClickEvent>(_ =>
            {
                selectedAssets[activeAssetIndex].asset = asset;
                selectedAssets[activeAssetIndex].assetName = Path.GetFileNameWithoutExtension(asset.Name);
                selectedAssets[activeAssetIndex].isEditAssetName = false;
                CloseViewAssetListDrawer();
                UpdateUIWithModel();
            });
            var assetName = asset.Name;
            var assetType = asset.Type;
            assetLabelEl.value = assetName ?? "-";

            // Icon choice: multimedia other than Video or Image uses the video icon, and surface
            // subtypes other than Sculpted or Segmented use the photogrammetry icon.
            switch (assetType)
            {
                case AssetType.Multimedia:
                    var subType = ((MultimediaAssetModel)asset).SubType;
                    if (MultimediaAssetModel.AssetSubType.Video == subType) assetIconEl.Path = VIDEO_ICON_PATH;
                    else if (MultimediaAssetModel.AssetSubType.Image == subType) assetIconEl.Path = IMAGE_ICON_PATH;
                    else assetIconEl.Path = VIDEO_ICON_PATH;
                    break;
                case AssetType.Surface:
                    switch (((SurfaceAssetModel)asset).SubType)
                    {
                        case SurfaceAssetModel.AssetSubType.Sculpted:
                            assetIconEl.Path = SCULPTED_ICON_PATH;
                            break;
                        case SurfaceAssetModel.AssetSubType.Segmented:
                            assetIconEl.Path = SEGMENTED_ICON_PATH;
                            break;
                        case SurfaceAssetModel.AssetSubType.Photogrammetry:
                        default:
                            assetIconEl.Path = PHOTOGRAMMETRY_ICON_PATH;
                            break;
                    }
                    break;
                case AssetType.Volumetric:
                    assetIconEl.Path = VOLUMETRIC_ICON_PATH;
                    break;
            }

            // The row is appended to the browse list here, not by the caller.
            addAssetListScrollView.Add(parent);
        }

        /// <summary>
        /// A null workspace is ignored. A redraw happens only when the workspace name differs from
        /// the stored one. The dropdown gets every workspace name of the current user, but
        /// UpdateCreateProjectForm disables it, so it only displays the choice.
        /// </summary>
        private void PopulateWorkspaceList(WorkspaceModel workspace)
        {
            if (workspace == null) return;
            if (workspace.Name != activeWorkspace)
            {
                activeWorkspace = workspace.Name;
                UpdateUIWithModel();
            }
            var workspaces = AppSession.CurrentUser.ListWorkspaceNames();
            createProjectWorkspace.choices.Clear();
            foreach (var item in workspaces)
            {
                createProjectWorkspace.choices.Add(item);
            }
        }

        /// <summary>
        /// Returns without clearing when there is no active workspace or the session's workspace or
        /// project list is missing. Otherwise it lists each asset of each project in the named
        /// workspace whose name contains the search text, ignoring case via ToLower. Example: "HEA"
        /// matches "heart_scan", and an empty search matches every asset.
        /// </summary>
        private void PopulateAssetList()
        {
            if (string.IsNullOrEmpty(activeWorkspace) || AppSession.CurrentWorkspace == null || AppSession.CurrentWorkspace.ProjectList == null)
            {
                return;
            }
            
            addAssetListScrollView.Clear();
            foreach (var item in AppSession.CurrentUser.FindWorkspaceByName(activeWorkspace).ProjectList)
            {
                foreach (var asset in item.AssetList)
                {
                    if (asset.Name.ToLower().Contains(searchAssetText.ToLower()))
                    {
                        // The row template is loaded and cloned for each matching asset.
                        var element = Resources.Load<VisualTreeAsset>("Uxml/AssetItemListView");
                        var parent = element.CloneTree();
                        CreateAssetInListLayout(asset, parent);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the code table, builds the hierarchy list as dropdown choices and gives the same
        /// controller to the enclosing DropdownApp for searching.
        /// </summary>
        private void PopulateIpcccCode()
        {
            searchFieldController = new SearchDropdownController();
            searchFieldController.LoadCSVAndParse();
            searchFieldController.AddAllThesaurusKey();

            var list = searchFieldController.BuildHierarchyTree();
            createProjectIpccc.choices.Clear();
            foreach (var item in list)
            {
                createProjectIpccc.choices.Add(item);
            }
            
            (createProjectIpccc.parent as DropdownApp).CustomSearchController = searchFieldController;
        }

        /// <summary>
        /// Pushes the stored values into the inputs, then rebuilds the asset sections and sets the
        /// enabled state of Next and Done.
        /// </summary>
        private void UpdateCreateProjectForm()
        {
            createProjectWorkspace.SetEnabled(false);
            createProjectWorkspace.value = activeWorkspace;
            createProjectName.value = name;
            createProjectNote.value = notes;
            createProjectIpccc.value = ipccc;

            // Removes every child except the last one, which stays at the end. New sections are
            // inserted at positions 0 to n-1, ahead of it. Example: three entries give #1, #2, #3,
            // then the kept child.
            var childCount = createProjectAddAssetScrollView.childCount;
            var childs = createProjectAddAssetScrollView.Children().ToList();
            for (var i = 0; i < childCount - 1; i++)
            {
                createProjectAddAssetScrollView.Remove(childs[i]);
            }
            
            // Sections are cloned in list order, and each gets its own position as its index.
            if (selectedAssets != null && selectedAssets.Count > 0)
            {
                var index = 0;
                selectedAssets.ForEach(asset =>
                {
                    var assetSectionTemp = assetSectionItemTemplate.CloneTree();
                    AddAssetRegisterCallBackAndBindingData(assetSectionTemp, index, asset);
                    createProjectAddAssetScrollView.Insert(index++, assetSectionTemp);
                });
            }

            // Next needs only the basic info; Done needs both steps to be valid.
            var validBasicInfo = CheckCreateProjectValid(STEP.BASIC_INFO);
            var validAddAss = CheckCreateProjectValid(STEP.ADD_ASSET);
            createProjectNext.SetEnabled(validBasicInfo);
            createProjectDone.SetEnabled(validBasicInfo && validAddAss);
        }

        /// <summary>
        /// Every change to the stored form state ends here, so the sections and the browse list
        /// always reflect the current fields.
        /// </summary>
        private void UpdateUIWithModel()
        {
            UpdateCreateProjectForm();
            PopulateAssetList();
        }

        /// <summary>
        /// Extracts the first code of the form two digits, dot, two digits, dot, two digits from
        /// the chosen entry. Example: "07.01.01 Some label" gives "07.01.01".
        /// </summary>
        private string parseIpccc()
        {
            Regex regex = new Regex(@"\d{2}\.\d{2}\.\d{2}");
            Match match = regex.Match(ipccc);
            return match.Value ?? ipccc;
        }

        /// <summary>
        /// Finds the workspace by its stored name, builds the project with the form's name, notes
        /// and parsed code, converts each entry into an asset tied to that project, and raises
        /// EvtCreateProject with the result.
        /// </summary>
        private void CreateNewProject()
        {
            var workspace = AppSession.CurrentUser.FindWorkspaceByName(activeWorkspace);
            var newProject = new ProjectModel(
                workspace,
                null,
                name,
                AppSession.CurrentUser,
                AppSession.CurrentUser,
                null,
                notes,
                new string[]{parseIpccc()},
                false,
                false,
                null,
                null,
                null,
                null,
                workspace);
            // One result per entry in form order. A result is null when no asset could be built
            // from the entry's files.
            var assets = FormatSelectedAssetToAssetModel(newProject);
            // Every asset made is added to the project along with its type; an entry whose files
            // gave no asset (null) is left out.
            assets.ForEach(asset =>
            {
                if (asset == null)
                {
                    Logger.LogError("An asset of the new project could not be made from its files.");
                    return;
                }
                newProject.AssetList.Add(asset);
                newProject.AssetTypes.Add(asset.Type);
            });
            EvtCreateProject(newProject);
        }

        /// <summary>
        /// Returns null when the subtype is not a multimedia enum name or when no picked file has
        /// one of that subtype's extensions.
        /// </summary>
        public static AssetModel CreateNewMultiMediaAsset(FormAsset selectedAsset, ProjectModel newProject)
        {
            var multimediaFile = string.Empty;
            // The first selected file whose extension matches the subtype is used. Extensions are
            // compared with the leading dot and without regard to case, so ".MP4" matches ".mp4".
            if (Enum.TryParse(selectedAsset.assetSubType, out MultimediaAssetModel.AssetSubType subtypeAsEnum))
            {
                var files = selectedAsset.selectedFiles;
                var extensions = MultimediaAssetModel.GetFileExtensions(subtypeAsEnum);
                
                foreach (var file in files)
                {
                    if (extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    {
                        multimediaFile = file;
                        break;
                    }
                }

                if (string.IsNullOrEmpty(multimediaFile))
                {
                    return null;
                }
            }
            else
            {
                Logger.LogError($"Unknown subtype: \"{selectedAsset.assetSubType}\"");
                return null;
            }

            // The subtype chosen in the form is kept; from the file alone (.png, .mp4...) it would
            // stay Unknown.
            return new MultimediaAssetModel(newProject, name: selectedAsset.assetName, localMultimediaFile: multimediaFile, subTypeOverride: subtypeAsEnum);
        }

        /// <summary>
        /// Walks all picked files. When several match, the last model file and the last texture
        /// file are kept. A missing model file gives null; a missing texture is passed on as null.
        /// </summary>
        public static AssetModel CreateNewSurfaceAsset(FormAsset selectedAsset, ProjectModel newProject)
        {
            string objFile = null;
            string textureFile = null;

            if (Enum.TryParse(selectedAsset.assetSubType, out SurfaceAssetModel.AssetSubType subtypeAsEnum))
            {
                var files = selectedAsset.selectedFiles;
                var extensions = SurfaceAssetModel.GetFileExtensions(subtypeAsEnum);
                var textureExtensions = SurfaceAssetModel.TextureExtensions;

                foreach (var file in files)
                {
                    if (extensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    {
                        objFile = file;
                    }

                    if (textureExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    {
                        textureFile = file;
                    }
                }

                if (string.IsNullOrEmpty(objFile))
                {
                    return null;
                }
            }
            else
            {
                Logger.LogError($"Unknown subtype: \"{selectedAsset.assetSubType}\"");
                return null;
            }
            
            return new SurfaceAssetModel(newProject, selectedAsset.assetName, subtypeAsEnum, objFile, textureFile, null, LoadStatus.LoadedFromCache);
        }

        /// <summary>
        /// Keeps the last picked file whose extension belongs to the subtype. The model starts with
        /// the voxel sizes and dimensions stored on the entry from the DICOM series info, cast to
        /// int, and is then compiled either from that single file or from all picked files.
        /// </summary>
        public static AssetModel CreateNewVolumetricAsset(FormAsset asset, ProjectModel newProject)
        {
            string volFile = null;
            if (Enum.TryParse(asset.assetSubType, out VolumetricAssetModel.AssetSubType subtypeAsEnum))
            {
                foreach (var file in asset.selectedFiles)
                {
                    if (VolumetricAssetModel.GetFileExtensions(subtypeAsEnum).Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase))
                    {
                        volFile = file;
                    }
                }
            }
            else {
                Logger.LogError($"Unknown subtype: \"{asset.assetSubType}\"");
                return null;
            }

            var model = new VolumetricAssetModel(newProject, null, asset.assetName, volFile, asset.voxelSizeX, asset.voxelSizeY, asset.voxelSizeZ, (int)asset.imageWidth, (int)asset.imageHeight, (int)asset.numSlices);
            // A NIfTI or NRRD file is loaded directly; otherwise the selected files (.dcm, or
            // without extension) are treated as a DICOM series.
            if (!string.IsNullOrEmpty(volFile) && !string.Equals(Path.GetExtension(volFile), ".dcm", StringComparison.OrdinalIgnoreCase))
            {
                // Is nii or nhdr file
                UnityVolumeRendering.ImageFileFormat format = Dravinor.Data.FileTypeExtensions.GetFileType(volFile) switch
                {
                    FileType.Nii => UnityVolumeRendering.ImageFileFormat.NIFTI,
                    FileType.Nrrd=> UnityVolumeRendering.ImageFileFormat.NRRD,
                    _ => UnityVolumeRendering.ImageFileFormat.Unknown
                };

                var texture = model.CompileTexture3DAndGetVolDataset(volFile, format);
                if(texture != null){
                    // The texture's Y axis holds the slices and Z the height, so dimensions and
                    // voxel sizes are read with Y and Z swapped. Voxel size is scale / dimension ×
                    // 1000, for example a scale.x of 0.25 over 500 voxels gives 0.5.
                    model.imageWidth = texture.dimX;
                    model.imageHeight = texture.dimZ;
                    model.numSlices = texture.dimY;
                    model.voxelSizeX = (texture.scale.x / texture.dimX) * 1000f;
                    model.voxelSizeY = (texture.scale.z / texture.dimZ) * 1000f;
                    model.voxelSizeZ = (texture.scale.y / texture.dimY) * 1000f;
                }
                return model;
            }
            // The series files are copied into one folder under Unity's temporary cache,
            // overwriting same-named files. The folder and its contents are deleted after
            // CompileTexture3D returns.
            var tempDICOMDirectory = Path.Combine(Application.temporaryCachePath, "TempDICOMFiles");
            Directory.CreateDirectory(tempDICOMDirectory);
            var tempDICOMFiles = new List<string>();
            foreach (var file in asset.selectedFiles)
            {
                var tempDestination = Path.Combine(tempDICOMDirectory, Path.GetFileName(file));
                File.Copy(file, tempDestination, true);
                tempDICOMFiles.Add(tempDestination);
            }
            model.CompileTexture3D(tempDICOMFiles);
            System.IO.Directory.Delete(tempDICOMDirectory, true);
            return model;
        }

        /// <summary>
        /// Produces one item per entry in the same order. An entry with an existing asset reuses
        /// that asset. Any type other than Multimedia or Surface goes to the volumetric builder.
        /// </summary>
        private List<AssetModel> FormatSelectedAssetToAssetModel(ProjectModel project)
        {
            new ParallelTask();
            List<AssetModel> assetLists = new List<AssetModel>();
            selectedAssets.ForEach(asset =>
            {
                Logger.LogDebug("Asset Name: "  + asset.assetName);
                Logger.LogDebug("Asset Type: "  + asset.assetType);
                // An asset picked from the browse list is added as it is, without building from
                // files.
                if (asset.asset != null && asset.asset.Id != "") // Use existing asset
                {
                    assetLists.Add(asset.asset);
                    return;
                }
                if (asset.assetType == "Multimedia")
                {
                    var multimediaAsset = CreateNewMultiMediaAsset(asset, project);
                    assetLists.Add(multimediaAsset);
                } else if (asset.assetType == "Surface")
                {
                    var surfaceAsset = CreateNewSurfaceAsset(asset, project);
                    assetLists.Add(surfaceAsset);
                }
                else
                {
                    var volumetricAsset = CreateNewVolumetricAsset(asset, project);
                    assetLists.Add(volumetricAsset);
                }
            });
            return assetLists;
        }

        #endregion

        #region States

        /// <summary>
        /// Only a UserModel is handled; any other object is ignored. It sets the workspace from the
        /// user's active workspace and refreshes the browse list.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is UserModel model)
            {
                PopulateWorkspaceList(model.ActiveWorkspace);
                PopulateAssetList();
            }
        }

        #endregion

        // ENUM VARIABLE
        enum STEP
        {
            /// <summary>
            /// Chooses which half of the form CheckCreateProjectValid checks.
            /// </summary>
            BASIC_INFO,
            ADD_ASSET
        }
    }
}
