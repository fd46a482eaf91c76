/*
 * Drives a drawer panel that adds one asset to a project: either a new asset uploaded from local
 * files, or an existing asset picked from the assets already in the current workspace's projects.
 * All form state lives in selectedAssets, which ResetForm refills with one Surface/Photogrammetry
 * FormAsset each time the panel is opened. The dropdowns, file pickers, DICOM series dropdown and
 * library list write into that entry, and nearly every handler then calls UpdateUIWithModel, which
 * redraws the form from it, re-checks the submit rule and rebuilds the library list. File picking
 * runs as a coroutine over SimpleFileBrowser. Submitting raises EvtAddExistingAsset or
 * EvtAddNewAsset, and upload progress comes back through Display as a ProgressTracker.
 */
using System.Collections;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.Controllers;
using Dravinor.Data;
using Dravinor.IO;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using System.Collections.Generic;
using System.Linq;

namespace Dravinor.Views
{

    /// <summary>
    /// Init must run before RegisterCallbacks, because every handler that RegisterCallbacks
    /// attaches goes on an element that Init looks up by name.
    /// </summary>
    public class AddAssetPanelView : View
    {
        /// <summary>
        /// Most of these constants are element names passed to Q in Init or
        /// CreateAssetInListLayout. Renaming an element in the layout therefore needs the matching
        /// constant changed, or the lookup finds nothing. The *_ICON_PATH values are assigned to
        /// list item icons in CreateAssetInListLayout.
        /// </summary>
        private const string BORDER_SELECTED_CLASSNAME = "border--red-selected";
        private const string PHOTOGRAMMETRY_ICON_PATH = "UI/Icons/Actions/surface";
        private const string SCULPTED_ICON_PATH = "UI/Icons/Shapes/sculpted";
        private const string SEGMENTED_ICON_PATH = "UI/Icons/Shapes/segmented";
        private const string VIDEO_ICON_PATH = "UI/Icons/Actions/multimedia";
        private const string IMAGE_ICON_PATH = "UI/Icons/Shapes/asset_image";
        private const string VOLUMETRIC_ICON_PATH = "UI/Icons/Actions/volumetric";
        private const string SUBMIT_ADD_ASSET_TO_PROJECT = "submit-add-asset-to-project";
        private const string UPLOADING_PROGRESS = "uploading-progress";
        private const string ADD_ASSET_TO_PROJECT = "add-asset-to-project";
        private const string PROJECT_ASSET_TYPE = "project-asset-type";
        private const string PROJECT_ASSET_SUBTYPE = "project-asset-subtype";
        private const string PROJECT_DEFAULT_FILE_NAME = "project-default-file-name";
        private const string NEW_ASSET_OPTION = "asset-type-1";
        private const string EXISTING_ASSET_OPTION = "asset-type-2";
        private const string NEW_ASSET_CONTENT_SECTION = "new-asset-section";
        private const string EXISTING_ASSET_CONTENT_SECTION = "existing-asset-section";
        private const string MULTIMEDIA_LABEL = "multimedia-label";
        private const string SURFACE_MODEL_FILE_LABEL = "surface-model-file-label";
        private const string UPLOAD_OBJ_FILE = "upload-model-file";
        private const string UPLOAD_IMAGE_FILE = "upload-image-file";
        private const string UPLOAD_VIDEO_FILE = "upload-video-file";
        private const string UPLOAD_VOLUMETRIC_FILE = "upload-volumetric-file";
        private const string UPLOAD_VOLUMETRIC_FOLDER = "upload-volumetric-folder";
        private const string MODEL_FILE_NAME = "model-file-name";
        private const string IMAGE_FILE_NAME = "texture-file-name";
        private const string VIDEO_FILE_NAME = "video-file-name";
        private const string VOLUMETRIC_FILE_NAME = "volumetric-file-name";
        private const string SERIES_METADATA = "series-metadata";
        private const string SERIES_DROPDOWN = "series-dropdown";
        private const string CREATE_PROJECT_VOLUMETRIC_METADATA = "create-project-volumetric-metadata";
        private const string ADD_ITEMS_SCROLL_VIEW = "existing-asset-items-scroll-view";
        private const string ASSET_ITEM_ICON = "asset-item-icon";
        private const string ASSET_ITEM_LIST_VIEW = "asset-item-list-view";
        private const string ASSET_ITEM_LABEL = "asset-item-label";
        private const string ASSET_ITEM_CHECK = "asset-item-check";
        private const string VIEW_ASSET_SEARCH = "add-asset-to-project-search-asset";
        private const string TOTAL_ASSET_LIBRARY = "total-asset-library";
        private const string PROJECT_ADD_ASSET_DRAWER = "project-add-asset-drawer";
        private const string PROJECT_INFO_DRAWER = "project-info-drawer";
        private const string PROJECT_ADD_ASSET_BACK_ICON = "add-asset-to-project-back-icon";
        private const string PROJECT_ADD_ASSET_CLOSE_ICON = "add-asset-to-project-close-icon";
        private const string UPLOAD_SURFACE_ASSET_FILES = "surface-asset-files";
        private const string UPLOAD_MULTIMEDIA_ASSET_FILES = "multimedia-asset-files";
        private const string UPLOAD_VOLUMETRIC_ASSET_FILES = "volumetric-asset-files";
        private const string MODEL_UPLOAD_SECTION = "model-upload-section";
        private const string TEXTURE_UPLOAD_SECTION = "texture-upload-section";
        private const string VOL_UPLOAD_OPTIONS_CONTAINER = "vol-file-upload-options-container";
        private const string VOL_COPY_SCALE_TOGGLE = "copy-scale-toggle";
        private const string VOL_EXISTING_ASSET_SECION = "vol-existing-asset-section";
        private const string VOL_ADD_ITEMS_SCROLL_VIEW = "vol-existing-asset-items-scroll-view";
        /// <summary>
        /// The panel's mode. It decides which content section SelectAssetOption shows, which rule
        /// SubmitButtonValidation applies, and which event SubmitAddAssetToProject raises.
        /// </summary>
        private enum ASSET_TYPE
        {
            NEW_ASSET,
            EXISTING_ASSET
        }

        /// <summary>
        /// The kind of file picked; its value is the slot of FormAsset.selectedFiles that holds
        /// the file's path.
        /// </summary>
        private enum FILE_TYPE
        {
            /// <summary>
            /// Values follow declaration order: MODEL 0, TEXTURE 1, MULTIMEDIA 2, VOLUMETRIC 3. A
            /// four-slot array therefore just fits VOLUMETRIC, and index 4 of the five-slot array
            /// matches none of them.
            /// </summary>
            MODEL,
            TEXTURE,
            MULTIMEDIA,
            VOLUMETRIC
        }

        /// <summary>
        /// Only the UIDocument constructor sets this. The other two constructors leave it null, and
        /// nothing in this class reads it.
        /// </summary>
        public AddAssetPanelController Controller;

        /// <summary>
        /// Each event starts with an empty handler, so Invoke works even when no listener has
        /// subscribed. The existing-asset event carries only the library asset's Id, while the
        /// new-asset event carries the whole form entry.
        /// </summary>
        public event System.Action<string> EvtAddExistingAsset = (string a) => { };
        public event System.Action<FormAsset> EvtAddNewAsset = (FormAsset a) => { };
        /// <summary>
        /// Raised when the add button opens the drawer, just before ResetForm clears the form.
        /// </summary>
        public event System.Action EvtAddAssetDrawerOpen = () => { };
        // add asset
        private CustomButton backIcon;
        private CustomButton closeIcon;

        private DropdownField seriesDropdown;
        private Label seriesMetadata;
        private VisualElement volumetricMetadata;



        // footer actions
        private CustomButton addAssetToProject;
        private CustomButton submitAddAssetToProject;
        private LinearProgress uploadingProgress;

        // add existing asset
        private ScrollView addAssetListScrollView;
        private InputField searchExistingAsset;
        /// <summary>
        /// Shared by both list builders. An empty string matches every asset name, which is how
        /// ResetForm makes the next rebuild show the whole library.
        /// </summary>
        private string searchAssetText = "";
        private CustomLabel totalAsset;

        //common
        private DropdownField assetTypeEl;
        private DropdownField assetSubTypeEl;
        private InputField defaultFileNameEl;
        private CustomButton newAssetOption;
        private CustomButton existAssetOption;
        private CustomButton uploadModelFile;
        private VisualElement newAssetContentSection;
        private VisualElement existAssetContentOption;
        private CustomLabel modelFileName;
        private CustomLabel textureFileName;
        private CustomLabel volumetricFileName;
        private CustomLabel videoFileName;
        private CustomLabel multimediaLabel;
        private CustomLabel surfaceModelFileLabel;
        private VisualElement surfaceFbxAndOtherSection;

        private VisualElement modelUploadSection;
        private VisualElement textureUploadSection;

        private CustomButton uploadImageFile;
        private CustomButton uploadVideoFile;
        private CustomButton uploadVolumetricFile;
        private CustomButton uploadVolumetricFolder;
        private VisualElement volUploadOptionsContainer;
        private CustomToggle volCopyScaleToggle;
        private VisualElement volExistingAssetSection;


        private VisualElement uploadSurfaceAssetFiles;
        private VisualElement uploadMultimediaAssetFiles;


        private VisualElement uploadVolumetricAssetFiles;



        private ScrollView volAssetListScrollView;


        private DrawerApp projectAddAssetDrawer;
        private DrawerApp projectInfoDrawer;
        /// <summary>
        /// No code in this class assigns it, so it stays 0. GetAsset and the many direct
        /// selectedAssets[0] reads therefore refer to the same entry.
        /// </summary>
        private int activeAssetIndex;
        /// <summary>
        /// Holds the form entries. ResetForm leaves exactly one entry. Handlers that index it
        /// directly assume it is not empty, which holds once the drawer has been opened through the
        /// add button.
        /// </summary>
        private List<FormAsset> selectedAssets = new List<FormAsset>();

        /// <summary>
        /// Built from a picked DICOM folder in ShowAssetDialog. The series dropdown handler reads
        /// it to switch series and copy that series' data into the entry.
        /// </summary>
        private DICOMStudyProcessor dICOMStudyProcessor = null;
        private ASSET_TYPE selectedAssetType = ASSET_TYPE.NEW_ASSET;

        /// <summary>
        /// Only this overload keeps a controller. The other overloads differ only in how the base
        /// View gets its root element.
        /// </summary>
        public AddAssetPanelView(UIDocument uiDocument, AddAssetPanelController controller, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
            Controller = controller;
        }

        public AddAssetPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public AddAssetPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// SelectAssetOption is called before the DICOM and volumetric fields are looked up. This
        /// works only because selectedAssets is still empty at that point, so UpdateUI skips
        /// UpdateAssetUI, which would touch seriesDropdown. The library list it rebuilds uses
        /// addAssetListScrollView and totalAsset, which are already set by then.
        /// </summary>
        protected override void Init()
        {
            addAssetToProject = RootVisualElement.Q<CustomButton>(ADD_ASSET_TO_PROJECT);
            submitAddAssetToProject = RootVisualElement.Q<CustomButton>(SUBMIT_ADD_ASSET_TO_PROJECT);
            uploadingProgress = RootVisualElement.Q<LinearProgress>(UPLOADING_PROGRESS);
            // The progress bar stays hidden until a submit; SubmitAddAssetToProject and
            // ShowUploadProgress show it.
            uploadingProgress.Hide();
            //drawer
            projectAddAssetDrawer = RootVisualElement.Q<DrawerApp>(PROJECT_ADD_ASSET_DRAWER);
            projectInfoDrawer = RootVisualElement.Q<DrawerApp>(PROJECT_INFO_DRAWER);
            // add asset
            backIcon = RootVisualElement.Q<CustomButton>(PROJECT_ADD_ASSET_BACK_ICON);
            closeIcon = RootVisualElement.Q<CustomButton>(PROJECT_ADD_ASSET_CLOSE_ICON);
            defaultFileNameEl = RootVisualElement.Q<InputField>(PROJECT_DEFAULT_FILE_NAME);
            newAssetOption = RootVisualElement.Q<CustomButton>(NEW_ASSET_OPTION);
            existAssetOption = RootVisualElement.Q<CustomButton>(EXISTING_ASSET_OPTION);
            uploadModelFile = RootVisualElement.Q<CustomButton>(UPLOAD_OBJ_FILE);
            newAssetContentSection = RootVisualElement.Q<VisualElement>(NEW_ASSET_CONTENT_SECTION);
            existAssetContentOption = RootVisualElement.Q<VisualElement>(EXISTING_ASSET_CONTENT_SECTION);
            modelFileName = RootVisualElement.Q<CustomLabel>(MODEL_FILE_NAME);
            textureFileName = RootVisualElement.Q<CustomLabel>(IMAGE_FILE_NAME);
            videoFileName = RootVisualElement.Q<CustomLabel>(VIDEO_FILE_NAME);
            volumetricFileName = RootVisualElement.Q<CustomLabel>(VOLUMETRIC_FILE_NAME);

            uploadImageFile = RootVisualElement.Q<CustomButton>(UPLOAD_IMAGE_FILE);
            uploadVideoFile = RootVisualElement.Q<CustomButton>(UPLOAD_VIDEO_FILE);
            uploadVolumetricFile = RootVisualElement.Q<CustomButton>(UPLOAD_VOLUMETRIC_FILE);
            uploadVolumetricFolder = RootVisualElement.Q<CustomButton>(UPLOAD_VOLUMETRIC_FOLDER);



            uploadSurfaceAssetFiles = RootVisualElement.Q<VisualElement>(UPLOAD_SURFACE_ASSET_FILES);
            uploadMultimediaAssetFiles = RootVisualElement.Q<VisualElement>(UPLOAD_MULTIMEDIA_ASSET_FILES);
            uploadVolumetricAssetFiles = RootVisualElement.Q<VisualElement>(UPLOAD_VOLUMETRIC_ASSET_FILES);





            // existing
            addAssetListScrollView = RootVisualElement.Q<ScrollView>(ADD_ITEMS_SCROLL_VIEW);
            searchExistingAsset = RootVisualElement.Q<InputField>(VIEW_ASSET_SEARCH);
            totalAsset = RootVisualElement.Q<CustomLabel>(TOTAL_ASSET_LIBRARY);

            assetTypeEl = RootVisualElement.Q<DropdownField>(PROJECT_ASSET_TYPE);
            assetSubTypeEl = RootVisualElement.Q<DropdownField>(PROJECT_ASSET_SUBTYPE);
            multimediaLabel = RootVisualElement.Q<CustomLabel>(MULTIMEDIA_LABEL);
            surfaceModelFileLabel = RootVisualElement.Q<CustomLabel>(SURFACE_MODEL_FILE_LABEL);
            modelUploadSection = RootVisualElement.Q<VisualElement>(MODEL_UPLOAD_SECTION);
            textureUploadSection = RootVisualElement.Q<VisualElement>(TEXTURE_UPLOAD_SECTION);
            // Stays disabled until SubmitButtonValidation, in new-asset mode, finds a non-empty
            // asset type on the entry.
            assetSubTypeEl.SetEnabled(false);
            SelectAssetOption(ASSET_TYPE.NEW_ASSET);

            // dicom
            seriesDropdown = RootVisualElement.Q<DropdownField>(SERIES_DROPDOWN);
            seriesMetadata = RootVisualElement.Q<Label>(SERIES_METADATA);
            volumetricMetadata = RootVisualElement.Q<VisualElement>(CREATE_PROJECT_VOLUMETRIC_METADATA);
            volUploadOptionsContainer = RootVisualElement.Q<VisualElement>(VOL_UPLOAD_OPTIONS_CONTAINER);
            volCopyScaleToggle = RootVisualElement.Q<CustomToggle>(VOL_COPY_SCALE_TOGGLE);
            volExistingAssetSection = RootVisualElement.Q<VisualElement>(VOL_EXISTING_ASSET_SECION);
            volAssetListScrollView = RootVisualElement.Q<ScrollView>(VOL_ADD_ITEMS_SCROLL_VIEW);
        }

        /// <summary>
        /// Puts the submit button into its loading state and shows an indeterminate bar, because no
        /// ProgressTracker has arrived yet. ShowUploadProgress later switches the bar to
        /// determinate.
        /// </summary>
        private void SubmitAddAssetToProject(ClickEvent evt)
        {
            submitAddAssetToProject.Loading = true;
            uploadingProgress.UpdateProgress(0, 1000);
            uploadingProgress.Indeterminate = true;
            uploadingProgress.Show();
            // Submission always uses the first entry. In existing mode SubmitButtonValidation only
            // enables the button once that entry has an asset, so asset.Id can be read here.
            FormAsset selectedAsset = selectedAssets[0];

            if (selectedAssetType == ASSET_TYPE.EXISTING_ASSET)
            {
                EvtAddExistingAsset.Invoke(selectedAsset.asset.Id);
            }
            else if (selectedAssetType == ASSET_TYPE.NEW_ASSET)
            {
                EvtAddNewAsset?.Invoke(selectedAsset);
            }
        }
        /// <summary>
        /// Returns the active entry. When the list is empty it returns a new FormAsset that is not
        /// stored, so anything written to it, such as a name typed in the name field, is lost.
        /// </summary>
        private FormAsset GetAsset()
        {
            if (selectedAssets.Count > 0)
            {
                return selectedAssets[activeAssetIndex];
            }
            return new FormAsset();
        }

        /// <summary>
        /// Rewrites the file-type hint label of the entry's type from the extensions its model
        /// class lists for the subtype. For example, a Surface entry with subtype Segmented and two
        /// extensions a and b gets "Model (a, b)". Volumetric entries and unknown types leave every
        /// label untouched.
        /// </summary>
        private void UpdateLabelFile()
        {
            if (selectedAssets.Count > 0)
            {
                FormAsset selectedAsset = selectedAssets[0];
                string assetSubType = selectedAsset.assetSubType;
                string assetType = selectedAsset.assetType;
                CustomLabel label;
                string text;
                if (assetType == "Multimedia")
                {
                    label = multimediaLabel;
                    switch (assetSubType)
                    {
                        case "Video":
                            text = "Video (" + string.Join(", ", MultimediaAssetModel.GetFileExtensions(MultimediaAssetModel.AssetSubType.Video)) + ")";
                            break;
                        case "Audio":
                            text = "Audio (" + string.Join(", ", MultimediaAssetModel.GetFileExtensions(MultimediaAssetModel.AssetSubType.Audio)) + ")";
                            break;
                        case "Image":
                            text = "Image (" + string.Join(", ", MultimediaAssetModel.GetFileExtensions(MultimediaAssetModel.AssetSubType.Image)) + ")";
                            break;
                        case "Text":
                            text = "Text (" + string.Join(", ", MultimediaAssetModel.GetFileExtensions(MultimediaAssetModel.AssetSubType.Text)) + ")";
                            break;
                        default:
                            // An unknown subtype keeps whatever text the label already shows.
                            text = multimediaLabel.Text;
                            break;
                    }
                    label.Text = text;
                }
                else if (assetType == "Surface")
                {
                    label = surfaceModelFileLabel;
                    switch (assetSubType)
                    {
                        case "Sculpted":
                            text = "Model (" + string.Join(", ", SurfaceAssetModel.GetFileExtensions(SurfaceAssetModel.AssetSubType.Sculpted)) + ")";
                            break;
                        case "Segmented":
                            text = "Model (" + string.Join(", ", SurfaceAssetModel.GetFileExtensions(SurfaceAssetModel.AssetSubType.Segmented)) + ")";
                            break;
                        case "Photogrammetry":
                            text = "Model (" + string.Join(", ", SurfaceAssetModel.GetFileExtensions(SurfaceAssetModel.AssetSubType.Photogrammetry)) + ")";
                            break;
                        default:
                            text = surfaceModelFileLabel.Text;
                            break;
                    }
                    label.Text = text;
                }
            }
        }

        /// <summary>
        /// Rebuilds the subtype choices for the first entry's type from that type's enum and then
        /// selects the entry's subtype. An unknown type leaves the list empty.
        /// </summary>
        private void UpdateSubTypeDropdown()
        {
            assetSubTypeEl.choices.Clear();
            if (selectedAssets.Count > 0)
            {
                FormAsset selectedAsset = selectedAssets[0];
                string assetType = selectedAsset.assetType;
                if (assetType == "Surface")
                {
                    foreach (var item in System.Enum.GetValues(typeof(SurfaceAssetModel.AssetSubType)))
                    {
                        assetSubTypeEl.choices.Add(item.ToString());
                    }
                }
                else if (assetType == "Multimedia")
                {
                    foreach (MultimediaAssetModel.AssetSubType item in System.Enum.GetValues(typeof(MultimediaAssetModel.AssetSubType)))
                    {
                        // These multimedia subtypes are not offered for upload, so only the
                        // remaining enum members, such as Video and Image, reach the dropdown.
                        switch (item)
                        {
                            case MultimediaAssetModel.AssetSubType.Audio:
                            case MultimediaAssetModel.AssetSubType.Text:
                            case MultimediaAssetModel.AssetSubType.Unknown:
                            case MultimediaAssetModel.AssetSubType.AssetRecording:
                            case MultimediaAssetModel.AssetSubType.ProjectRecording:
                                continue;
                            default:
                                break;
                        }
                        assetSubTypeEl.choices.Add(item.ToString());
                    }
                }
                else if (assetType == "Volumetric")
                {
                    foreach (var item in System.Enum.GetValues(typeof(VolumetricAssetModel.AssetSubType)))
                    {
                        assetSubTypeEl.choices.Add(item.ToString());
                    }
                }

                // Setting value raises the subtype change callback only when it differs from the
                // current value. After a type change this sets the new default subtype, so that
                // callback runs once more and resets the picked files again.
                assetSubTypeEl.value = selectedAssets[0].assetSubType;
            }
        }
        /// <summary>
        /// Called after a type change so the subtype matches the new type's enum. Otherwise
        /// Enum.Parse in ShowAssetDialog would be handed a subtype name from another enum.
        /// </summary>
        private void SetSubTypeDefaultValue()
        {
            if (selectedAssets.Count > 0)
            {
                var selectedModelObj = selectedAssets[0];
                string assetType = selectedModelObj.assetType;
                if (assetType == "Surface")
                {
                    selectedModelObj.assetSubType = SurfaceAssetModel.AssetSubType.Photogrammetry.ToString();
                }
                else if (assetType == "Multimedia")
                {
                    selectedModelObj.assetSubType = MultimediaAssetModel.AssetSubType.Video.ToString();
                }
                else if (assetType == "Volumetric")
                {
                    selectedModelObj.assetSubType = VolumetricAssetModel.AssetSubType.CT.ToString();
                }
            }
        }
        /// <summary>
        /// Clears the picked files of the active entry whenever type or subtype changes, so a file
        /// picked under one filter cannot be submitted under another.
        /// </summary>
        private void ResetUploadedFile()
        {
            FormAsset currentAsset = GetAsset();
            currentAsset.ResetSelectedFiles();
        }

        protected override void RegisterCallbacks()
        {
            // Opens the drawer and then resets the form, so every opening starts from one fresh
            // Surface/Photogrammetry entry with an empty search.
            addAssetToProject.Button.RegisterCallback<ClickEvent>(evt =>
            {
                projectAddAssetDrawer.Open("0", DrawerApp.StateOpenVariants.KeepOthers, true, false);
                EvtAddAssetDrawerOpen();
                ResetForm();
            });
            submitAddAssetToProject.Button.RegisterCallback<ClickEvent>(SubmitAddAssetToProject);
            // Back dismisses only the add-asset drawer; close below also dismisses the project
            // info drawer.
            backIcon.Button.RegisterCallback<ClickEvent>(evt =>
            {
                projectAddAssetDrawer.Dismiss(null, true, false);
            });


            closeIcon.Button.RegisterCallback<ClickEvent>((evt) =>
            {
                projectAddAssetDrawer.Dismiss(null, true, true);
                projectInfoDrawer.Dismiss(null, true, true);
            });

            // add asset new and existing
            newAssetOption.Button.RegisterCallback<ClickEvent>((e) =>
            {
                SelectAssetOption(ASSET_TYPE.NEW_ASSET);
            });

            existAssetOption.Button.RegisterCallback<ClickEvent>((e) =>
            {
                SelectAssetOption(ASSET_TYPE.EXISTING_ASSET);
            });

            // Shows the new type's upload section at once. At this point GetAsset still holds the
            // old subtype, which is why UpdateUIWithModel at the end calls ShowUploadFileSection
            // again with the updated entry.
            assetTypeEl.RegisterValueChangedCallback(evt =>
            {
                ShowUploadFileSection(evt.newValue);
                if (evt.newValue == "Volumetric")
                {
                    Logger.LogDebug("Show Volumetric Metadata");
                    seriesDropdown.RegisterValueChangedCallback(a =>
                    {
                        Logger.LogDebug("change series");
                    });
                }
                else
                {
                    Logger.LogDebug("Hide Volumetric Metadata");
                }
                // The type is written before SetSubTypeDefaultValue reads it, and the defaults and
                // file reset happen before the redraw, so the form shows the new type with an
                // empty file slot.
                selectedAssets[0].assetType = evt.newValue;
                SetSubTypeDefaultValue();
                ResetUploadedFile();
                UpdateUIWithModel();
            });

            // Stores the subtype on the first entry, drops picked files and redraws. The redraw
            // also updates the file hint label and, for Surface, whether the texture section
            // shows.
            assetSubTypeEl.RegisterValueChangedCallback(evt =>
            {

                selectedAssets[0].assetSubType = evt.newValue;
                ResetUploadedFile();
                UpdateUIWithModel();
            });
            // Each keystroke renames the active entry and re-runs validation, since a new asset
            // needs a non-empty name.
            defaultFileNameEl.TextField.RegisterValueChangedCallback((evt) =>
            {
                GetAsset().SetName(evt.newValue);
                UpdateUIWithModel();
            });


            // Each lambda reads activeAssetIndex when the button is clicked, not when the handler
            // is registered. The folder variant is the only one that picks a folder.
            uploadModelFile.Button.clicked += () => UploadNewAsset(activeAssetIndex, FILE_TYPE.MODEL);
            uploadImageFile.Button.clicked += () => UploadNewAsset(activeAssetIndex, FILE_TYPE.TEXTURE);
            uploadVideoFile.Button.clicked += () => UploadNewAsset(activeAssetIndex, FILE_TYPE.MULTIMEDIA);
            uploadVolumetricFile.Button.clicked += () => UploadNewAsset(activeAssetIndex, FILE_TYPE.VOLUMETRIC);
            uploadVolumetricFolder.Button.clicked += () => UploadNewAsset(activeAssetIndex, FILE_TYPE.VOLUMETRIC, true);

            // Rebuilds only the main library list. The volumetric copy-scale list is not refreshed
            // here.
            searchExistingAsset.TextField.RegisterValueChangedCallback((evt) =>
            {
                searchAssetText = evt.newValue;
                PopulateExistingAssetList();
            });

            // dicom
            seriesDropdown.RegisterValueChangedCallback((evt) =>
            {
                // Picking a series repoints the processor and copies that series' data into the
                // active entry. GetSeriesInfo is read by position: 0 rows (height), 1 columns
                // (width), 2 slice count, 3–5 voxel size X/Y/Z.
                dICOMStudyProcessor.currentSeriesKey = seriesDropdown.value;
                selectedAssets[activeAssetIndex].seriesMetadata = dICOMStudyProcessor.GetMetadataForCurrentKey();
                selectedAssets[activeAssetIndex].imageWidth = dICOMStudyProcessor.GetSeriesInfo()[1];
                selectedAssets[activeAssetIndex].imageHeight = dICOMStudyProcessor.GetSeriesInfo()[0];
                selectedAssets[activeAssetIndex].numSlices = dICOMStudyProcessor.GetSeriesInfo()[2];
                selectedAssets[activeAssetIndex].voxelSizeX = dICOMStudyProcessor.GetSeriesInfo()[3];
                selectedAssets[activeAssetIndex].voxelSizeY = dICOMStudyProcessor.GetSeriesInfo()[4];
                selectedAssets[activeAssetIndex].voxelSizeZ = dICOMStudyProcessor.GetSeriesInfo()[5];
                // The processor's filtered file list replaces selectedFiles whole, so the entry
                // holds the series' files instead of slot-indexed paths. The series key becomes
                // the asset name, which the redraw puts into the name field.
                var filteredList = dICOMStudyProcessor.GetSelectedFiles();
                selectedAssets[activeAssetIndex].selectedFiles = filteredList.ToArray();
                selectedAssets[activeAssetIndex].assetName = seriesDropdown.value;
                UpdateUIWithModel();
            });

            // The list of volumetric assets, used by CreateAssetInListLayout without a full
            // redraw, is built only when the toggle is switched on.
            volCopyScaleToggle.RegisterValueChangedCallback(evt =>
            {
                if (evt.newValue)
                {
                    volExistingAssetSection.Show();
                    PopulateExistingVolumetricAssetList();
                }
                else
                {
                    volExistingAssetSection.Hide();
                }
            });
        }
        /// <summary>
        /// Clears the entries first, so the redraw inside SelectAssetOption runs on an empty list
        /// and skips the per-entry UI. The default entry is then added and the form redrawn once
        /// more.
        /// </summary>
        private void ResetForm()
        {
            selectedAssets.Clear();
            SelectAssetOption(ASSET_TYPE.NEW_ASSET);
            searchAssetText = "";
            volUploadOptionsContainer.Show();
            volumetricMetadata.Hide();
            // The series choices are emptied and the value is cleared without notify, so the
            // series handler, which needs a DICOM processor, does not run during reset.
            seriesDropdown.choices = new List<string>();
            seriesDropdown.SetValueWithoutNotify(null);
            uploadingProgress.Hide();
            uploadingProgress.UpdateProgress(0, 1000);
            submitAddAssetToProject.Loading = false;
            uploadingProgress.Indeterminate = false;
            uploadingProgress.UpdateProgress(0, 0);
            defaultFileNameEl.SetDefaultStringWithoutNotify("");
            // The default entry matches the type and subtype SetSubTypeDefaultValue would give
            // Surface, so the dropdowns open on a valid pair.
            FormAsset emptyAsset = new FormAsset();
            emptyAsset.assetType = "Surface";
            emptyAsset.assetSubType = SurfaceAssetModel.AssetSubType.Photogrammetry.ToString();
            selectedAssets.Add(emptyAsset);
            UpdateUIWithModel();
        }
        /// <summary>
        /// Fills the per-entry fields only when an entry exists, but always re-runs validation so
        /// the submit button reflects the current mode.
        /// </summary>
        private void UpdateUI()
        {
            FormAsset selectedModelObj = GetAsset();
            if (selectedAssets != null && selectedAssets.Count > 0)
            {
                UpdateAssetUI();
            }
            if (defaultFileNameEl != null && selectedAssets.Count > 0)
            {
                defaultFileNameEl.SetDefaultStringWithoutNotify(selectedModelObj.assetName);
            }
            SubmitButtonValidation();
        }

        /// <summary>
        /// Starts the picker as a coroutine so the dialog can be awaited without blocking the
        /// calling handler.
        /// </summary>
        private void UploadNewAsset(int activeIndex, FILE_TYPE fileType, bool doesUploadFolder = false)
        {
            ShowAssetDialog(activeIndex, fileType, doesUploadFolder).StartAsCoroutine();
        }

        /// <summary>
        /// Sets file filters from the entry's type and subtype, waits for the dialog, and on
        /// success stores the first picked path in the entry, or prepares a DICOM study for a
        /// volumetric folder.
        /// </summary>
        private IEnumerator ShowAssetDialog(int activeIndex, FILE_TYPE fileType, bool doesUploadFolder)
        {
            string assetType = selectedAssets[activeIndex].assetType;
            string assetSubType = selectedAssets[activeIndex].assetSubType;
            if (assetType == "Multimedia")
            {
                // Enum.Parse needs the subtype string to be a member name of the type's enum. This
                // class only writes such names, through ToString or the dropdown choices built
                // from the enum.
                string[] acceptedFiles = MultimediaAssetModel.GetFileExtensions((MultimediaAssetModel.AssetSubType)System.Enum.Parse(typeof(MultimediaAssetModel.AssetSubType), assetSubType));
                FileBrowser.SetFilters(false, new FileBrowser.Filter("Files", acceptedFiles));
                yield return FileBrowser.WaitForLoadDialog(doesUploadFolder ? FileBrowser.PickMode.Folders : FileBrowser.PickMode.Files, false, null, null, "Select multimedia " + (doesUploadFolder ? "folder" : "file"), "Select");
            }
            else if (assetType == "Surface")
            {
                string[] acceptedSurfaceFbxAndOtherFiles = SurfaceAssetModel.GetFileExtensions((SurfaceAssetModel.AssetSubType)System.Enum.Parse(typeof(SurfaceAssetModel.AssetSubType), assetSubType));
                // Surface picks other than MODEL or TEXTURE end with an empty extension list in
                // the filter.
                string[] activeFiles = System.Array.Empty<string>();
                if (fileType == FILE_TYPE.MODEL)
                {
                    activeFiles = acceptedSurfaceFbxAndOtherFiles;
                }
                else if (fileType == FILE_TYPE.TEXTURE)
                {
                    activeFiles = SurfaceAssetModel.TextureExtensions;
                }
                FileBrowser.SetFilters(false, new FileBrowser.Filter("Files", activeFiles));
                yield return FileBrowser.WaitForLoadDialog(doesUploadFolder ? FileBrowser.PickMode.Folders : FileBrowser.PickMode.Files, false, null, null, "Select surface " + (doesUploadFolder ? "folder" : "file"), "Select");
            }
            else if (assetType == "Volumetric")
            {
                // A folder pick sets no extension filter, since folders are chosen rather than
                // files.
                if (!doesUploadFolder)
                {
                    string[] acceptedVolumetricFiles = VolumetricAssetModel.GetFileExtensions((VolumetricAssetModel.AssetSubType)System.Enum.Parse(typeof(VolumetricAssetModel.AssetSubType), assetSubType));
                    FileBrowser.SetFilters(false, new FileBrowser.Filter("Files", acceptedVolumetricFiles));
                }
                yield return FileBrowser.WaitForLoadDialog(doesUploadFolder ? FileBrowser.PickMode.Folders : FileBrowser.PickMode.Files, false, null, null, "Select volumetric " + (doesUploadFolder ? "folder" : "file"), "Select");
            }
            else
            {
                yield return FileBrowser.WaitForLoadDialog(doesUploadFolder ? FileBrowser.PickMode.Folders : FileBrowser.PickMode.Files, true, null, null, "Select " + (doesUploadFolder ? "folder" : "file"), "Select");
            }
            // A cancelled dialog leaves the entry and the form unchanged.
            if (FileBrowser.Success)
            {
                if (assetType == "Volumetric")
                {
                    if (doesUploadFolder)
                    {
                        // A picked folder is handed to CreateProjectView, which builds the DICOM
                        // processor for this entry. The metadata/series area replaces the
                        // single-file upload options, unless the folder held no series.
                        dICOMStudyProcessor = CreateProjectView.PrepareDicomStudyFolder(activeIndex, selectedAssets);
                        if (dICOMStudyProcessor != null)
                        {
                            volumetricMetadata.Show();
                            volUploadOptionsContainer.Hide();
                        }
                    }
                    else
                    {
                        // A single volumetric file replaces any earlier array with four empty
                        // slots and fills slot 3, so the last slot, which SubmitButtonValidation
                        // reads, holds the file.
                        selectedAssets[activeIndex].selectedFiles = new string[] { "", "", "", "" };
                        selectedAssets[activeIndex].selectedFiles[(byte)fileType] = FileBrowser.Result[0];
                        volUploadOptionsContainer.Show();
                        volumetricMetadata.Hide();
                    }
                }
                else
                {
                    FormAsset asset = selectedAssets[activeIndex];
                    // The five-slot array is created only when there is none yet. An existing
                    // array, even one from a DICOM series, is kept, and only the slot for fileType
                    // is overwritten.
                    if (asset.selectedFiles == null)
                    {
                        asset.selectedFiles = new string[] { "", "", "", "", "" };
                    }
                    selectedAssets[activeIndex].selectedFiles[(byte)fileType] = FileBrowser.Result[0];
                }
                UpdateUIWithModel();
            }
        }

        /// <summary>
        /// Shows exactly one upload section for a known type. For Surface, the texture row appears
        /// only for Photogrammetry, and the subtype is read from the active entry rather than
        /// passed in.
        /// </summary>
        private void ShowUploadFileSection(string assetType)
        {
            string currentSubtype = GetAsset().assetSubType;
            if (assetType == "Surface")
            {
                uploadSurfaceAssetFiles?.Show();
                uploadMultimediaAssetFiles?.Hide();
                uploadVolumetricAssetFiles?.Hide();
                if (currentSubtype == "Photogrammetry")
                {
                    textureUploadSection.Show();
                }
                else
                {
                    textureUploadSection.Hide();
                }
            }
            else if (assetType == "Multimedia")
            {
                uploadMultimediaAssetFiles?.Show();
                uploadSurfaceAssetFiles?.Hide();
                uploadVolumetricAssetFiles?.Hide();
            }
            else if (assetType == "Volumetric")
            {
                uploadVolumetricAssetFiles.Show();
                uploadMultimediaAssetFiles?.Hide();
                uploadSurfaceAssetFiles?.Hide();
            }
            else
            {
                // fallback if something wrong happen
                uploadSurfaceAssetFiles?.Hide();
                uploadMultimediaAssetFiles?.Hide();
                uploadVolumetricAssetFiles?.Hide();
            }
        }
        /// <summary>
        /// Toggles the active style class and the two content sections, then redraws so validation
        /// applies the rule of the chosen mode.
        /// </summary>
        private void SelectAssetOption(ASSET_TYPE type)
        {
            selectedAssetType = type;
            if (selectedAssetType == ASSET_TYPE.NEW_ASSET)
            {
                newAssetOption.EnableInClassList("asset-type-active", true);
                existAssetOption.EnableInClassList("asset-type-active", false);
                newAssetContentSection.Show();
                existAssetContentOption.Hide();
            }
            else
            {
                existAssetOption.EnableInClassList("asset-type-active", true);
                newAssetOption.EnableInClassList("asset-type-active", false);
                existAssetContentOption.Show();
                newAssetContentSection.Hide();
            }
            UpdateUIWithModel();
        }
        /// <summary>
        /// Existing mode needs a chosen library asset. New mode needs a name plus a file in the
        /// slot for the type: MODEL for Surface, MULTIMEDIA for Multimedia; for Volumetric the
        /// last file (the VOLUMETRIC slot, or a file of the DICOM series). The subtype dropdown
        /// is enabled only once a type is set.
        /// </summary>
        private void SubmitButtonValidation()
        {
            FormAsset asst = GetAsset();
            string assetType = asst.assetType;
            // Existing mode only checks that a library asset was picked; the name and files are
            // not considered.
            if (selectedAssetType == ASSET_TYPE.EXISTING_ASSET && selectedAssets.Count > 0)
            {
                submitAddAssetToProject.SetEnabled(selectedAssets[0].asset != null);
            }
            if (selectedAssetType == ASSET_TYPE.NEW_ASSET && selectedAssets.Count > 0 && submitAddAssetToProject != null)
            {
                assetSubTypeEl.SetEnabled(!string.IsNullOrEmpty(assetType));
                if (assetType == "Surface")
                {
                    submitAddAssetToProject.SetEnabled(!string.IsNullOrEmpty(asst.assetName) && !string.IsNullOrEmpty(asst?.selectedFiles?[(int)FILE_TYPE.MODEL]));
                }
                else if (assetType == "Multimedia" && submitAddAssetToProject != null)
                {
                    submitAddAssetToProject.SetEnabled(!string.IsNullOrEmpty(asst.assetName) && !string.IsNullOrEmpty(asst?.selectedFiles?[(int)FILE_TYPE.MULTIMEDIA]));
                }
                else if (assetType == "Volumetric" && submitAddAssetToProject != null)
                {
                    // With a four-slot volumetric array this is slot 3. With a DICOM series of,
                    // say, 120 files it is the 120th path, so any non-empty last file enables
                    // submit.
                    submitAddAssetToProject.SetEnabled(!string.IsNullOrEmpty(asst.assetName) && !string.IsNullOrEmpty(asst?.selectedFiles?.LastOrDefault()));
                }
            }
        }
        /// <summary>
        /// Copies the active entry into the controls: series text and choices for DICOM, the type
        /// dropdown, the upload section, the subtype list, the hint label and the four file name
        /// labels.
        /// </summary>
        private void UpdateAssetUI()
        {
            var item = GetAsset();
            if (item.assetType == "Volumetric" && item.seriesMetadata != null)
            {
                seriesMetadata.text = item.seriesMetadata;
                // Choices are taken from the entry only while the dropdown is empty, so later
                // redraws keep the list the user is picking from.
                if (seriesDropdown.choices.Count == 0)
                {
                    seriesDropdown.choices = item.seriesChoices;
                }
            }
            // Setting the same value raises no change event, so this does not re-enter the type
            // handler during an ordinary redraw.
            assetTypeEl.value = item.assetType;
            ShowUploadFileSection(item.assetType);
            UpdateSubTypeDropdown();
            UpdateLabelFile();
            // A DICOM series of fewer files than the slots shows no file names.
            if (item.selectedFiles != null && item.selectedFiles.Length > (int)FILE_TYPE.VOLUMETRIC)
            {
                modelFileName.Text = item.selectedFiles[(int)FILE_TYPE.MODEL] ?? "";
                textureFileName.Text = item.selectedFiles[(int)FILE_TYPE.TEXTURE] ?? "";
                videoFileName.Text = item.selectedFiles[(int)FILE_TYPE.MULTIMEDIA] ?? "";
                volumetricFileName.Text = item.selectedFiles[(int)FILE_TYPE.VOLUMETRIC] ?? "";
            }
            else
            {
                modelFileName.Text = "";
                textureFileName.Text = "";
                videoFileName.Text = "";
                volumetricFileName.Text = "";
            }
        }

        /// <summary>
        /// Fills one cloned list item for a library asset and appends it to the given scroll view.
        /// The check mark shows when the first entry already holds this asset, matched by Id.
        /// </summary>
        private void CreateAssetInListLayout(AssetModel asset, VisualElement parent, ScrollView scrollView, bool doesUpdateUIWithModel = true)
        {
            var assetItemListEl = parent.Q<VisualElement>(ASSET_ITEM_LIST_VIEW);
            var assetItemIconEl = parent.Q<Icon>(ASSET_ITEM_ICON);
            var assetItemLabelEl = parent.Q<CustomLabel>(ASSET_ITEM_LABEL);
            var assetItemCheckEl = parent.Q<VisualElement>(ASSET_ITEM_CHECK);
            if (selectedAssets != null && selectedAssets.Count > 0 && selectedAssets?[0]?.asset?.Id == asset?.Id)
            {
                assetItemCheckEl.Show();
            }
            else
            {
                assetItemCheckEl.Hide();
            }
            // Clicking an item puts the asset on the active entry, renames the entry from the
            // asset's name, and for a volumetric asset copies its voxel sizes and image
            // dimensions.
            assetItemListEl?.RegisterCallback<ClickEvent>(evt =>
            {
                FormAsset currentAsset = GetAsset();
                currentAsset.SetAsset(asset);
                currentAsset.SetName(Path.GetFileNameWithoutExtension(asset.Name));
                var volumetricObj = asset as VolumetricAssetModel;
                if (volumetricObj != null)
                {
                    currentAsset.voxelSizeX = volumetricObj.voxelSizeX;
                    currentAsset.voxelSizeY = volumetricObj.voxelSizeY;
                    currentAsset.voxelSizeZ = volumetricObj.voxelSizeZ;
                    currentAsset.imageWidth = volumetricObj.imageWidth;
                    currentAsset.imageHeight = volumetricObj.imageHeight;
                    currentAsset.numSlices = volumetricObj.numSlices;
                }
                // The main list redraws fully, and the rebuild re-derives every check mark from
                // the entry. The volumetric list is not rebuilt by UpdateUIWithModel, so its check
                // marks are moved by hand: all are hidden, then this item's is shown.
                if (doesUpdateUIWithModel)
                {
                    UpdateUIWithModel();
                }
                else
                {
                    var checkmarks = scrollView.Query<VisualElement>(ASSET_ITEM_CHECK);
                    checkmarks.ForEach(checkmark => checkmark.Hide());
                    parent.Q<VisualElement>(ASSET_ITEM_CHECK).Show();
                }
            });
            string labelText = asset.Name;
            AssetType _type = asset.Type;
            // A null name is shown as "-".
            assetItemLabelEl.value = labelText ?? "-";

            // Image multimedia gets the image icon and any other multimedia subtype the video
            // icon. Surfaces other than Sculpted and Segmented get the photogrammetry icon.
            if (_type == AssetType.Multimedia)
            {
                MultimediaAssetModel.AssetSubType imageType = ((MultimediaAssetModel)asset).SubType;
                switch (imageType)
                {
                    case MultimediaAssetModel.AssetSubType.Image:
                        assetItemIconEl.Path = IMAGE_ICON_PATH;
                        break;
                    default:
                        assetItemIconEl.Path = VIDEO_ICON_PATH;
                        break;
                }
            }
            else if (_type == AssetType.Surface)
            {
                SurfaceAssetModel.AssetSubType modelType = ((SurfaceAssetModel)asset).SubType;
                switch (modelType)
                {
                    case SurfaceAssetModel.AssetSubType.Sculpted:
                        assetItemIconEl.Path = SCULPTED_ICON_PATH;
                        break;
                    case SurfaceAssetModel.AssetSubType.Segmented:
                        assetItemIconEl.Path = SEGMENTED_ICON_PATH;
                        break;
                    default:
                        assetItemIconEl.Path = PHOTOGRAMMETRY_ICON_PATH;
                        break;
                }
            }
            else if (_type == AssetType.Volumetric)
            {
                assetItemIconEl.Path = VOLUMETRIC_ICON_PATH;
            }

            scrollView.Add(parent);
        }

        /// <summary>
        /// Gathers assets from all projects of the current workspace, keeps the first asset seen
        /// for each Id, filters by the search text and adds one list item per match. With no
        /// workspace or no projects, the list is cleared and the total label keeps its old text.
        /// </summary>
        private void PopulateExistingAssetList()
        {
            addAssetListScrollView?.Clear();

            if (AppSession.CurrentWorkspace != null && AppSession.CurrentWorkspace.ProjectList.Count > 0)
            {
                List<AssetModel> assetsFromDirectory = new List<AssetModel>();
                foreach (var project in AppSession.CurrentWorkspace.ProjectList)
                {
                    foreach (var asset in project.AssetList)
                    {
                        // Duplicates across projects are dropped by Id. For example, projects
                        // holding assets {1, 2} and {2, 3} give three items.
                        if (assetsFromDirectory.Find(currentAsset => currentAsset.Id == asset.Id) == null)
                        {
                            assetsFromDirectory.Add(asset);
                        }
                    }
                }
                if (assetsFromDirectory?.Count > 0)
                {
                    var filteredList = assetsFromDirectory?.FindAll((asset) =>
                    {
                        // Case-insensitive substring match: searching "ct" matches a name such as
                        // "Head CT".
                        return asset.Name.ToLower().Contains(searchAssetText.ToLower());
                    });
                    filteredList.ForEach(asset =>
                    {
                        // The item template is cloned once per asset, so each item has its own
                        // elements and click handler.
                        VisualElement parent = Resources.Load<VisualTreeAsset>("Uxml/AssetItemListView").CloneTree();
                        CreateAssetInListLayout(asset, parent, addAssetListScrollView);
                    });

                    // The total counts the filtered matches, not the whole library.
                    totalAsset.Text = "Total: " + (filteredList?.Count.ToString() ?? "0");
                }
                else
                {
                    totalAsset.Text = "Total: 0";
                }
            }
        }
        /// <summary>
        /// Same gathering as PopulateExistingAssetList, restricted to volumetric assets. Items are
        /// built without a full redraw on click, so picking one does not rebuild the main list.
        /// </summary>
        private void PopulateExistingVolumetricAssetList()
        {
            volAssetListScrollView?.Clear();

            if (AppSession.CurrentWorkspace != null && AppSession.CurrentWorkspace.ProjectList.Count > 0)
            {
                List<AssetModel> assetsFromDirectory = new List<AssetModel>();
                foreach (var project in AppSession.CurrentWorkspace.ProjectList)
                {
                    foreach (var asset in project.AssetList)
                    {
                        if (assetsFromDirectory.Find(currentAsset => currentAsset.Id == asset.Id) == null && asset.Type == AssetType.Volumetric)
                        {
                            assetsFromDirectory.Add(asset);
                        }
                    }
                }
                if (assetsFromDirectory?.Count > 0)
                {
                    var filteredList = assetsFromDirectory?.FindAll((asset) =>
                    {
                        return asset.Name.ToLower().Contains(searchAssetText.ToLower());
                    });
                    filteredList.ForEach(asset =>
                    {
                        VisualElement parent = Resources.Load<VisualTreeAsset>("Uxml/AssetItemListView").CloneTree();
                        CreateAssetInListLayout(asset, parent, volAssetListScrollView, false);
                    });

                    // Writes the same total label as the main list, so the last list built decides
                    // what it shows.
                    totalAsset.Text = "Total: " + (filteredList?.Count.ToString() ?? "0");
                }
                else
                {
                    totalAsset.Text = "Total: 0";
                }
            }
        }
        /// <summary>
        /// The common refresh: form first, then a full rebuild of the library list, which redraws
        /// its check marks from the updated entry.
        /// </summary>
        private void UpdateUIWithModel()
        {
            UpdateUI();
            PopulateExistingAssetList();
        }
        /// <summary>
        /// Switches the bar to determinate sizes and percentage and keeps the submit button
        /// loading. A tracker that has ended hides the bar after one second and closes the drawer
        /// after one second.
        /// </summary>
        private void ShowUploadProgress(ProgressTracker progressTracker)
        {

            uploadingProgress.Indeterminate = false;
            uploadingProgress.CompletionSize = Formatter.FormatFileSize(progressTracker.GetCompletionSize());
            uploadingProgress.TotalSize = "/ " + Formatter.FormatFileSize(progressTracker.GetMaxCompletionSize());
            uploadingProgress.UpdateProgress((float)progressTracker.GetCompletionPercent(), 1000);
            submitAddAssetToProject.Loading = true;
            uploadingProgress.Show();
            if (progressTracker.IsEnded)
            {
                uploadingProgress.HideAfterMiliseconds(1000);
                ClosePanelDelay().StartAsCoroutine();
            }
        }
        /// <summary>
        /// The one-second wait lets the finished progress show before the drawer is dismissed.
        /// </summary>
        public IEnumerator ClosePanelDelay()
        {
            yield return new WaitForSeconds(1f);
            projectAddAssetDrawer.Dismiss(null, true, false);
        }
        public void ClosePanel()
        {
            projectAddAssetDrawer.Dismiss(null, true, false);
        }
        /// <summary>
        /// A ProjectModel only triggers a redraw, and its contents are not read. A ProgressTracker
        /// updates the upload bar. Any other object is ignored.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is ProjectModel)
            {
                UpdateUIWithModel();
            }
            else if (obj is ProgressTracker progressTracker)
            {
                ShowUploadProgress(progressTracker);
            }
        }
    }

}
