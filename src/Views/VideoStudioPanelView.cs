/*
 * Builds and drives a video capture panel in UI Toolkit. It finds its controls by name and fills
 * the choices known only at run time: splitscreens holding a 3D asset, DirectShow codecs,
 * microphones and cursor textures. It then loads every setting from UiManager and writes each
 * later change back to it. Init runs these steps in a fixed order: choices, stored defaults,
 * visibility of optional controls, then the output resolution label. Button clicks are re-raised
 * as events for a controller, with record and resume first checked against the static
 * CurrentCapturingSplitscreen. After a capture, LoadRecordingForPreview and
 * CreateAndSetVideoTargetRenderTexture show the result in a preview area.
 */
using System;
using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.UIComponent;
using Dravinor.ViewModels;
using Newtonsoft.Json;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UIElements;
using Codec = RenderHeads.Media.AVProMovieCapture.Codec;
using Device = RenderHeads.Media.AVProMovieCapture.Device;
using Vector2 = UnityEngine.Vector2;

namespace Dravinor.Views
{
    /// <summary>
    /// Also acts as a composite view: it hosts recording sub-views in the project recording
    /// container, which it receives through AddSubView.
    /// </summary>
    public class VideoStudioPanelView : View, ICompositeView
    {
        /// <summary>
        /// Element names shared by the panel's own controls. Init passes each one to Q, so it must
        /// match an element name in the panel's layout.
        /// </summary>
        private const string VIDEO_STUDIO_PANEL_PREFIX = "video-studio-panel__";
        private const string MAIN_CONTAINER = VIDEO_STUDIO_PANEL_PREFIX + "main-container";
        private const string RECORD_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "record-button";
        private const string RECORDING_ACTIONS_CONTAINER = VIDEO_STUDIO_PANEL_PREFIX + "recording-actions-container";
        private const string RESUME_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "resume-button";
        private const string STOP_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "stop-button";
        private const string SETTING_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "setting-button";
        private const string PREVIEW_CONTAINER = VIDEO_STUDIO_PANEL_PREFIX + "preview-container";
        private const string VIDEO_BACKGROUND = VIDEO_STUDIO_PANEL_PREFIX + "video-background";
        /// <summary>
        /// These names carry no panel prefix, so they must match the names used by the shared
        /// preview layout elements.
        /// </summary>
        private const string VIDEO_NAME_INPUT = "preview-recording-info__video-name-input";
        private const string VIDEO_NAME_INPUT_EDIT_BUTTON = "preview-recording-info__name-edit-button";
        private const string DISCARD_BUTTON = "preview-recording-buttons__discard-button";
        private const string SAVE_BUTTON = "preview-recording-buttons__save-button";
        private const string PROJECT_RECORDING_CONTAINER = "video-studio-container";
        private const string PREVIEW_OPEN_IN_DEFAULT_APP_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "open-button";
        
        /// <summary>
        /// The settings page and its back button. These swap with the main container, and only one
        /// of the two is visible at a time.
        /// </summary>
        private const string SETTING_CONTAINER = VIDEO_STUDIO_PANEL_PREFIX + "setting-container";
        private const string GO_BACK_BUTTON = VIDEO_STUDIO_PANEL_PREFIX + "go-back-button";
        
        /// <summary>
        /// Names for the settings controls. Each handler in RegisterCallbacks reads one of these
        /// controls and writes one UiManager setting.
        /// </summary>
        private const string VIDEO_STUDIO_SETTINGS_PREFIX = "video-studio-settings__";
        private const string SETTINGS_FRAME_RATE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "frame-rate-dropdown";
        private const string SETTINGS_TIMELAPSE_SCALE_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "timelapse-scale-input";
        private const string SETTINGS_CAPTURE_SOURCE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "capture-source-dropdown";
        private const string SETTINGS_ASSET_PANEL_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "asset-panel-dropdown";
        private const string SETTINGS_CAMERA_OVERRIDES_CONTAINER = VIDEO_STUDIO_SETTINGS_PREFIX + "camera-overrides-container";
        private const string SETTINGS_RESOLUTION_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "resolution-dropdown";
        private const string CUSTOM_CAMERA_RESOLUTION_CONTAINER = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-camera-resolution-container";
        private const string CUSTOM_CAMERA_RESOLUTION_X_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-camera-resolution-x-input";
        private const string CUSTOM_CAMERA_RESOLUTION_Y_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-camera-resolution-y-input";
        private const string SETTINGS_AA_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "aa-dropdown";
        private const string SETTINGS_MOUSE_CURSOR_TOGGLE = VIDEO_STUDIO_SETTINGS_PREFIX + "mouse-cursor-toggle";
        private const string SETTINGS_MOUSE_CURSOR_SETTINGS_CONTAINER = VIDEO_STUDIO_SETTINGS_PREFIX + "mouse-cursor-settings-container";
        private const string SETTINGS_MOUSE_CURSOR_TEXTURE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "mouse-cursor-texture-dropdown";
        private const string SETTINGS_MOUSE_CURSOR_TEXTURE_SCALE_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "mouse-cursor-scale-input";
        private const string SETTINGS_MOUSE_CURSOR_OFFSET_X_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "cursor-offset-x-input";
        private const string SETTINGS_MOUSE_CURSOR_OFFSET_Y_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "cursor-offset-y-input";
        private const string SETTINGS_CURRENT_OUTPUT_RESOLUTION_LABEL = VIDEO_STUDIO_SETTINGS_PREFIX + "current-output-resolution";
        private const string SETTINGS_DOWNSCALE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "downscale-dropdown";
        private const string SETTINGS_CUSTOM_DOWNSCALE_CONTAINER = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-downscale-container";
        private const string SETTINGS_CUSTOM_DOWNSCALE_X_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-downscale-x-input";
        private const string SETTINGS_CUSTOM_DOWNSCALE_Y_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "custom-downscale-y-input";
        private const string SETTINGS_AUDIO_SOURCE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "audio-source-dropdown";
        private const string SETTINGS_MICROPHONE_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "microphone-dropdown";
        private const string SETTINGS_FILE_PATH_RELATIVE_TO_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "file-path-relative-to-dropdown";
        private const string SETTINGS_FILE_PATH_SUBFOLDER_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "file-path-subfolder-input";
        private const string SETTINGS_FILE_PATH_ABSOLUTE_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "file-path-absolute-input";
        private const string SETTINGS_FILE_NAME_PREFIX_INPUT = VIDEO_STUDIO_SETTINGS_PREFIX + "file-name-prefix-input";
        private const string SETTINGS_FILE_NAME_APPEND_TIMESTAMP_TOGGLE = VIDEO_STUDIO_SETTINGS_PREFIX + "file-name-append-timestamp-toggle";
        private const string SETTINGS_VIDEO_CODEC_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "video-codec-dropdown";
        private const string SETTINGS_AUDIO_CODEC_DROPDOWN = VIDEO_STUDIO_SETTINGS_PREFIX + "audio-codec-dropdown";
        
        /// <summary>
        /// Each event starts with an empty handler, so Invoke is never called on null even when no
        /// controller has subscribed.
        /// </summary>
        public event Action EvtStopButtonClicked = () => { };
        public event Action EvtRecordButtonClicked = () => { };
        public event Action EvtResumeButtonClicked = () => { };
        public event Action EvtDiscardButtonClicked = () => { };
        public event Action EvtSaveButtonClicked = () => { };
        /// <summary>
        /// Raised with the text submitted in the recording name field. The view does not check or
        /// change that text.
        /// </summary>
        public event Action<string> EvtNameInputFieldTextSubmitted = (_) => { };
        public event Action EvtOpenInDefaultAppButtonClicked = () => { };

        /// <summary>
        /// Main-page controls: the record button, the pause-time actions (resume and stop), the
        /// settings entry and the recording preview.
        /// </summary>
        private VisualElement mainContainer;
        private CustomButton recordButton;
        private VisualElement recordingActionsContainer;
        private CustomButton resumeButton;
        private CustomButton stopButton;
        private CustomButton settingButton;
        private VisualElement previewContainer;
        private VisualElement videoBackground;
        private InputField videoNameInputField;
        private CustomButton videoNameEditButton;
        private CustomButton discardButton;
        private CustomButton saveButton;
        private VisualElement projectRecordingContainer;
        private CustomButton openInDefaultAppButton;
        private VisualElement settingContainer;
        private CustomButton goBackButton;

        /// <summary>
        /// Settings controls. The dropdowns are read by index or by value, so their choice order
        /// has to match the arrays and enums they are mapped to.
        /// </summary>
        private DropdownApp settingFrameRateDropdown;
        private InputField settingTimelapseScaleInput;
        private DropdownApp settingCaptureSourceDropdown;
        private DropdownApp settingAssetPanelDropdown;
        private VisualElement settingCameraOverridesContainer;

        private DropdownApp settingResolutionDropdown;
        private VisualElement settingCustomCameraResolutionContainer;
        private InputField settingCustomCameraResolutionXInput;
        private InputField settingCustomCameraResolutionYInput;

        private DropdownApp settingAADropdown;
        private CustomToggle settingMouseCursorToggle;
        private VisualElement settingMouseCursorSettingsContainer;
        private DropdownApp settingMouseCursorTextureDropdown;
        private InputField settingMouseCursorTextureScaleInput;
        private InputField settingMouseCursorOffsetXInput;
        private InputField settingMouseCursorOffsetYInput;
        private CustomLabel settingCurrentOutputResolutionLabel;

        private DropdownApp settingDownscaleDropdown;
        private VisualElement settingCustomDownscaleContainer;
        private InputField settingCustomDownscaleXInput;
        private InputField settingCustomDownscaleYInput;
        
        private DropdownApp settingAudioSourceDropdown;
        private DropdownApp settingFilePathRelativeToDropdown;
        private DropdownApp settingMicrophoneDropdown;
        private InputField settingFilePathSubfolderInput;
        private InputField settingFilePathAbsoluteInput;
        private InputField settingFileNamePrefixInput;
        private CustomToggle settingFileNameAppendTimestampToggle;
        
        private DropdownApp settingVideoCodecDropdown;
        private DropdownApp settingAudioCodecDropdown;
        
        private const string SAVE_ICON_PATH = "UI/Icons/Project/SaveIcon";
        private const string PROMOTE_ICON_PATH = "UI/Icons/Actions/upgrade-50";
        private const string DEMOTE_ICON_PATH = "UI/Icons/Actions/downgrade-50";
        /// <summary>
        /// Maps the name of a splitscreen's first asset to that splitscreen. It holds only
        /// splitscreens that contain a 3D asset. The asset panel dropdown lists the same names, so
        /// a dropdown value is looked up here.
        /// </summary>
        private readonly Dictionary<string, SplitscreenViewModel> splitScreens = new();
        
        // Common frame rate values for video production
        private static readonly float[] commonFrameRateValues = new float[]
        {
            1f,           // Timelapase
            10f,
            15f,
            23.976f,      // Film
            24f,          // Film (cinema standard)
            25f,          // PAL
            29.97f,       // NTSC
            30f,          // Standard video
            50f,          // PAL high frame rate
            59.94f,       // NTSC high frame rate
            60f,          // High frame rate
            75f,          // Common high frame rate
            90f,          // High-speed
            120f          // Slow motion
        };
        
        /// <summary>
        /// The first cursor path is public and also serves as the default texture. The three paths
        /// line up by index with the display names below.
        /// </summary>
        public const string DEFAULT_CURSOR_PATH = "UI/Cursors/SpriteCursors/icons8-cursor-32";
        private const string RED_DOT_CURSOR_PATH = "UI/Cursors/SpriteCursors/red-dot";
        private const string CARDIOSCAPE_CURSOR_PATH = "UI/Cursors/SpriteCursors/cardioscapeiconwhite-64";
        /// <summary>
        /// Kept parallel to cursorTextureDisplayNames. Dropdown index i selects path i, and
        /// PopulateDropdownRuntimeChoices reads paths by the display-name index, so both arrays
        /// need the same length and order.
        /// </summary>
        private static readonly string[] cursorTexturePaths = new string[]
        {
            DEFAULT_CURSOR_PATH,
            RED_DOT_CURSOR_PATH,
            CARDIOSCAPE_CURSOR_PATH
        };
        private static readonly string[] cursorTextureDisplayNames = new string[]
        {
            "Default Cursor",
            "Pointer",
            "CardioScape"
        };

        /// <summary>
        /// Static, so it is shared by every instance of this panel and outlives any one of them. It
        /// is set from the capture source handler, the asset panel handler and the initial
        /// visibility setup. Record, resume, stop and the resolution label read it.
        /// </summary>
        public static SplitscreenViewModel CurrentCapturingSplitscreen { get; private set; } = null;
        /// <summary>
        /// Wraps the video background element. Init creates it with the video overlay switched on
        /// and its button group shown.
        /// </summary>
        public MultimediaAssetView MultimediaAssetView { get; private set; }
        /// <summary>
        /// Set only by the stop handler. It is assigned before EvtStopButtonClicked fires, so a
        /// handler of that event that reads it sees the new name.
        /// </summary>
        public string GeneratedProjectRecordingName { get; private set; }
        /// <summary>
        /// The preview render texture currently owned by this view. It is replaced and freed each
        /// time CreateAndSetVideoTargetRenderTexture runs.
        /// </summary>
        private RenderTexture backgroundRenderTexture;

        public VideoStudioPanelView(VisualElement rootVisualElement, string viewId = null) : base(
            rootVisualElement, viewId)
        {
        }

        /// <summary>
        /// Q returns null for a name that is not found, so a layout missing any of these elements
        /// makes later calls on that field throw. The closing calls depend on their order. Codec
        /// defaults are found by searching the choices added at run time. Visibility reads the
        /// dropdown indices that the defaults set. The label reads the capture state the visibility
        /// step may have chosen.
        /// </summary>
        protected override void Init()
        {
            mainContainer = RootVisualElement.Q<VisualElement>(MAIN_CONTAINER);
            
            settingContainer = RootVisualElement.Q<VisualElement>(SETTING_CONTAINER);
            // The panel opens on the main page. The settings page stays hidden until the setting
            // button is clicked.
            settingContainer.Hide();

            recordButton = RootVisualElement.Q<CustomButton>(RECORD_BUTTON);
            recordingActionsContainer = RootVisualElement.Q<VisualElement>(RECORDING_ACTIONS_CONTAINER);
            resumeButton = RootVisualElement.Q<CustomButton>(RESUME_BUTTON);
            stopButton = RootVisualElement.Q<CustomButton>(STOP_BUTTON);
            settingButton = RootVisualElement.Q<CustomButton>(SETTING_BUTTON);
            goBackButton = RootVisualElement.Q<CustomButton>(GO_BACK_BUTTON);
            previewContainer = RootVisualElement.Q<VisualElement>(PREVIEW_CONTAINER);
            // Hidden until LoadRecordingForPreview shows it, or until
            // SetPreviewContainerVisibility is called.
            previewContainer.Hide();
            videoBackground = RootVisualElement.Q<VisualElement>(VIDEO_BACKGROUND);
            videoNameInputField = RootVisualElement.Q<InputField>(VIDEO_NAME_INPUT);
            videoNameEditButton = RootVisualElement.Q<CustomButton>(VIDEO_NAME_INPUT_EDIT_BUTTON);
            discardButton = RootVisualElement.Q<CustomButton>(DISCARD_BUTTON);
            discardButton.EnableTooltip();
            saveButton = RootVisualElement.Q<CustomButton>(SAVE_BUTTON);
            saveButton.EnableTooltip();
            projectRecordingContainer = RootVisualElement.Q<VisualElement>(PROJECT_RECORDING_CONTAINER);
            openInDefaultAppButton = RootVisualElement.Q<CustomButton>(PREVIEW_OPEN_IN_DEFAULT_APP_BUTTON);
            openInDefaultAppButton.EnableTooltip();
            
            // The preview video is drawn into videoBackground.
            // CreateAndSetVideoTargetRenderTexture later sets that element's background to the
            // player's render texture.
            MultimediaAssetView = new MultimediaAssetView(videoBackground) { DoesShowVideoOverlay = true };
            MultimediaAssetView.ToggleButtonGroupVisibility(true);

            settingFrameRateDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_FRAME_RATE_DROPDOWN);
            settingTimelapseScaleInput = RootVisualElement.Q<InputField>(SETTINGS_TIMELAPSE_SCALE_INPUT);
            settingCaptureSourceDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_CAPTURE_SOURCE_DROPDOWN);
            settingAssetPanelDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_ASSET_PANEL_DROPDOWN);
            settingCameraOverridesContainer = RootVisualElement.Q<VisualElement>(SETTINGS_CAMERA_OVERRIDES_CONTAINER);
            
            settingResolutionDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_RESOLUTION_DROPDOWN);
            settingCustomCameraResolutionContainer = RootVisualElement.Q<VisualElement>(CUSTOM_CAMERA_RESOLUTION_CONTAINER);
            settingCustomCameraResolutionXInput = RootVisualElement.Q<InputField>(CUSTOM_CAMERA_RESOLUTION_X_INPUT);
            settingCustomCameraResolutionYInput = RootVisualElement.Q<InputField>(CUSTOM_CAMERA_RESOLUTION_Y_INPUT);

            settingAADropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_AA_DROPDOWN);
            settingMouseCursorToggle = RootVisualElement.Q<CustomToggle>(SETTINGS_MOUSE_CURSOR_TOGGLE);
            settingMouseCursorSettingsContainer = RootVisualElement.Q<VisualElement>(SETTINGS_MOUSE_CURSOR_SETTINGS_CONTAINER);
            settingMouseCursorTextureDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_MOUSE_CURSOR_TEXTURE_DROPDOWN);
            settingMouseCursorTextureScaleInput = RootVisualElement.Q<InputField>(SETTINGS_MOUSE_CURSOR_TEXTURE_SCALE_INPUT);
            settingMouseCursorOffsetXInput = RootVisualElement.Q<InputField>(SETTINGS_MOUSE_CURSOR_OFFSET_X_INPUT);
            settingMouseCursorOffsetYInput = RootVisualElement.Q<InputField>(SETTINGS_MOUSE_CURSOR_OFFSET_Y_INPUT);
            settingCurrentOutputResolutionLabel = RootVisualElement.Q<CustomLabel>(SETTINGS_CURRENT_OUTPUT_RESOLUTION_LABEL);

            settingDownscaleDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_DOWNSCALE_DROPDOWN);
            settingCustomDownscaleContainer = RootVisualElement.Q<VisualElement>(SETTINGS_CUSTOM_DOWNSCALE_CONTAINER);
            settingCustomDownscaleXInput = RootVisualElement.Q<InputField>(SETTINGS_CUSTOM_DOWNSCALE_X_INPUT);
            settingCustomDownscaleYInput = RootVisualElement.Q<InputField>(SETTINGS_CUSTOM_DOWNSCALE_Y_INPUT);

            settingAudioSourceDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_AUDIO_SOURCE_DROPDOWN);
            settingMicrophoneDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_MICROPHONE_DROPDOWN);
            settingFilePathRelativeToDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_FILE_PATH_RELATIVE_TO_DROPDOWN);
            settingFilePathSubfolderInput = RootVisualElement.Q<InputField>(SETTINGS_FILE_PATH_SUBFOLDER_INPUT);
            settingFilePathAbsoluteInput = RootVisualElement.Q<InputField>(SETTINGS_FILE_PATH_ABSOLUTE_INPUT);
            settingFileNamePrefixInput = RootVisualElement.Q<InputField>(SETTINGS_FILE_NAME_PREFIX_INPUT);
            settingFileNameAppendTimestampToggle = RootVisualElement.Q<CustomToggle>(SETTINGS_FILE_NAME_APPEND_TIMESTAMP_TOGGLE);

            settingVideoCodecDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_VIDEO_CODEC_DROPDOWN);
            settingAudioCodecDropdown = RootVisualElement.Q<DropdownApp>(SETTINGS_AUDIO_CODEC_DROPDOWN);

            PopulateDropdownRuntimeChoices();
            SetupDefaultValuesFromAppPreferences();
            SetupOptionalSettingComponentVisibility();
            UpdateOutputResolutionLabel();
            // If a capture is already running when the panel is built, the resume and stop actions
            // show instead of the record button.
            DisplayActionButtons(UiManager.IsCapturing());
        }

        /// <summary>
        /// The splitscreen list is built first, as a comma-separated Choices string. The codec,
        /// microphone and cursor lists are then appended straight to each dropdown's choices list.
        /// </summary>
        private void PopulateDropdownRuntimeChoices()
        {
            PopulateAvailableSplitscreenForCapture();
            
            // Populate video codec choices
            foreach (var codec in CodecManager.VideoCodecs)
            {
                // Only DirectShow codecs are offered, so a stored codec from another media API has
                // no matching choice when defaults are set.
                if (codec.MediaApi != MediaApi.DirectShow) continue;
                settingVideoCodecDropdown.Dropdown.choices.Add(codec.Name);
            }

            // Populate audio codec choices
            foreach (var codec in CodecManager.AudioCodecs)
            {
                if (codec.MediaApi != MediaApi.DirectShow) continue;
                settingAudioCodecDropdown.Dropdown.choices.Add(codec.Name);
            }
            
            // Populate microphone choices
            foreach (var microphone in UiManager.AudioInputDevices)
            {
                // Microphone names are listed in UiManager's device order. The default selection
                // later uses the stored device's Index as the choice position, so the two orders
                // must agree.
                settingMicrophoneDropdown.Dropdown.choices.Add(microphone.Name);
            }
            
            // Populate mouse cursor texture choices
            var index = 0;
            foreach (var cursorName in cursorTextureDisplayNames)
            {
                settingMouseCursorTextureDropdown.Dropdown.choices.Add(cursorName);
                // Each cursor name gets its texture loaded from Resources as the dropdown icon.
                // The texture is found through the parallel path array.
                settingMouseCursorTextureDropdown.ChoicesIcons.TryAdd(cursorName, Resources.Load<Texture2D>(cursorTexturePaths[index]));
                index++;
            }
        }

        /// <summary>
        /// Each handler writes its UiManager setting when it runs. Handlers that change frame rate,
        /// resolution, downscale or capture source also refresh the output resolution label.
        /// </summary>
        protected override void RegisterCallbacks()
        {
            // The pencil button only unlocks the name field. The new name reaches listeners when
            // the field raises its submit event, which is forwarded below.
            videoNameEditButton.Button.clicked += () =>
            {
                videoNameInputField?.MakeEditable();
            };
            
            recordButton.Button.clicked += RecordButtonClickedEventHandler;
            resumeButton.Button.clicked += ResumeButtonClickedEventHandler;
            stopButton.Button.clicked += StopButtonClickedEventHandler;
            discardButton.Button.clicked += DiscardButtonClickedEventHandler;
            saveButton.Button.clicked += SaveButtonClickedEventHandler;

            videoNameInputField.EvtOnTextSubmitted += (text) => EvtNameInputFieldTextSubmitted.Invoke(text);

            // The main page and the settings page swap. Settings changes take effect as they are
            // made, so going back needs no save step.
            settingButton.Button.clicked += () =>
            {
                mainContainer.Hide();
                settingContainer.Show();
            };

            goBackButton.Button.clicked += () =>
            {
                mainContainer.Show();
                settingContainer.Hide();
            };

            openInDefaultAppButton.Button.clicked += () => EvtOpenInDefaultAppButtonClicked.Invoke();

            // The selected index is used directly as an index into commonFrameRateValues, so the
            // dropdown's choices must list the same rates in the same order. For example, index 6
            // stores 29.97.
            settingFrameRateDropdown.Dropdown.RegisterValueChangedCallback((_) =>
            {
                UiManager.FrameRate = commonFrameRateValues[settingFrameRateDropdown.Dropdown.index];
                UpdateOutputResolutionLabel();
            });
            
            // int.Parse throws on empty or non-numeric text, and the setting then stays unchanged.
            // The same holds for every numeric input below.
            settingTimelapseScaleInput.EvtOnTextSubmitted += (text) => UiManager.TimelapseScale = int.Parse(text);

            // Capture source, asset panel, resolution, downscale, audio source and output folder
            // each have a named handler below, because they also show or hide dependent controls.
            settingCaptureSourceDropdown.Dropdown.RegisterValueChangedCallback(CaptureSourceDropdownValueChangedEventHandler); 
            settingAssetPanelDropdown.Dropdown.RegisterValueChangedCallback(AssetPanelDropdownValueChangedEventHandler);
            
            settingResolutionDropdown.Dropdown.RegisterValueChangedCallback(ResolutionDropdownValueChangedEventHandler);
            // Custom render width and height are stored separately. Each submit refreshes the
            // label, because Custom resolution uses these numbers as they stand.
            settingCustomCameraResolutionXInput.EvtOnTextSubmitted += (text) =>
            {
                UiManager.RenderResolutionX = int.Parse(text);
                UpdateOutputResolutionLabel();
            };
            settingCustomCameraResolutionYInput.EvtOnTextSubmitted += (text) =>
            {
                UiManager.RenderResolutionY = int.Parse(text);
                UpdateOutputResolutionLabel();
            };
            
            settingAADropdown.Dropdown.RegisterValueChangedCallback((_) =>
            {
                // This stores the choice's number ("4x" gives 4), which the setup code looks up
                // again as the label "<value>x" and camera capture takes as its sample count.
                UiManager.RenderAntiAliasingIndex = int.Parse(settingAADropdown.Dropdown.value.TrimEnd('x'));
            });
            
            // The cursor texture, scale and offset inputs only show while cursor capture is on.
            // Initial setup applies the same rule from the stored value.
            settingMouseCursorToggle.RegisterValueChangedCallback((evt) =>
            { 
                UiManager.CaptureMouseCursor = evt.newValue;
                settingMouseCursorSettingsContainer.SetVisible(evt.newValue);
            });
            settingMouseCursorTextureDropdown.Dropdown.RegisterValueChangedCallback((_) =>
            {
                // Maps the chosen display name to its resource path by index, through the parallel
                // arrays.
                UiManager.MouseCursorTexturePath = cursorTexturePaths[settingMouseCursorTextureDropdown.Dropdown.index];
            });
            settingMouseCursorTextureScaleInput.EvtOnTextSubmitted += (value) =>
            {
                UiManager.MouseCursorTextureScale = int.Parse(value);
            };
            settingMouseCursorOffsetXInput.EvtOnTextSubmitted += (value) =>
            {
                UiManager.MouseCursorOffsetX = int.Parse(value);
            };
            settingMouseCursorOffsetYInput.EvtOnTextSubmitted += (value) =>
            {
                UiManager.MouseCursorOffsetY = int.Parse(value);
            };
            
            settingDownscaleDropdown.Dropdown.RegisterValueChangedCallback(DownscaleDropdownValueChangedEventHandler);
            settingCustomDownscaleXInput.EvtOnTextSubmitted += (text) =>
            {
                UiManager.DownscaleX = int.Parse(text);
                UpdateOutputResolutionLabel();
            };
            settingCustomDownscaleYInput.EvtOnTextSubmitted += (text) =>
            {
                UiManager.DownscaleY = int.Parse(text);
                UpdateOutputResolutionLabel();
            };
            
            settingAudioSourceDropdown.Dropdown.RegisterValueChangedCallback(AudioSourceDropdownValueChangedEventHandler);
            settingMicrophoneDropdown.Dropdown.RegisterValueChangedCallback((evt) =>
            {
                // The device is found by the selected name, not by index, so the stored device
                // follows the name even if the device order changes.
                UiManager.SelectedAudioInputDevice = DeviceManager.AudioInputDevices.FindDevice(evt.newValue);
            });
            settingFilePathRelativeToDropdown.Dropdown.RegisterValueChangedCallback(FilePathRelativeToDropdownValueChangedEventHandler);
            // Folder, prefix and timestamp values are stored as typed, with no checks.
            settingFilePathSubfolderInput.EvtOnTextSubmitted += (text) => UiManager.OutputFolderRelative = text;
            settingFilePathAbsoluteInput.EvtOnTextSubmitted += (text) => UiManager.OutputFolderAbsolute = text;
            settingFileNamePrefixInput.EvtOnTextSubmitted += (text) => UiManager.FilenamePrefix = text;
            settingFileNameAppendTimestampToggle.RegisterValueChangedCallback((evt =>
            { 
                UiManager.AppendTimestamp = evt.newValue;
            }));
            
            // Codecs are found again by name among all codecs of that kind, so the name shown is
            // the only link between a choice and its codec.
            settingVideoCodecDropdown.Dropdown.RegisterValueChangedCallback((evt =>
            {
                UiManager.VideoCodec =
                    CodecManager.VideoCodecs.FindCodec(evt.newValue);
            }));
            settingAudioCodecDropdown.Dropdown.RegisterValueChangedCallback((evt =>
            {
                UiManager.AudioCodec =
                    CodecManager.AudioCodecs.FindCodec(evt.newValue);
            }));
        }

        /// <summary>
        /// Unlike resolution, the downscale index is stored as is and turned into a DownScale value
        /// by UiManager.GetDownScaleFromIndex. The custom X/Y inputs show only when that value is
        /// Custom.
        /// </summary>
        private void DownscaleDropdownValueChangedEventHandler(ChangeEvent<string> a)
        {
            var currentIndex = settingDownscaleDropdown.Dropdown.index;
            UiManager.DownScaleIndex = currentIndex;
            var currentDownScaleEnumValue = UiManager.GetDownScaleFromIndex(currentIndex);
            if (currentDownScaleEnumValue == CaptureBase.DownScale.Custom)
            {
                settingCustomDownscaleContainer.Show();
            }
            else
            {
                settingCustomDownscaleContainer.Hide();
            }
            UpdateOutputResolutionLabel();
        }

        /// <summary>
        /// The dropdown index is cast straight to CaptureBase.Resolution, so the choices must
        /// follow the enum's order. Custom shows the width and height inputs, which then override
        /// the preset size in the label.
        /// </summary>
        private void ResolutionDropdownValueChangedEventHandler(ChangeEvent<string> a)
        {
            UiManager.RenderResolution =
                (CaptureBase.Resolution)settingResolutionDropdown.Dropdown.index;
            if (UiManager.RenderResolution == CaptureBase.Resolution.Custom)
            {
                settingCustomCameraResolutionContainer.Show();
            }
            else
            {
                settingCustomCameraResolutionContainer.Hide();
            }
            UpdateOutputResolutionLabel();
        }

        /// <summary>
        /// The index is cast to AudioCaptureSource, so choices follow that enum's order. The
        /// microphone picker shows only when the result is Microphone.
        /// </summary>
        private void AudioSourceDropdownValueChangedEventHandler(ChangeEvent<string> a)
        {
            if (settingAudioSourceDropdown.Dropdown.index == (int)AudioCaptureSource.Microphone)
            {
                settingMicrophoneDropdown.Show();
            }
            else
            {
                settingMicrophoneDropdown.Hide();
            }

            UiManager.AudioCaptureSource = (AudioCaptureSource)settingAudioSourceDropdown.Dropdown.index;
        }
        
        /// <summary>
        /// Index 2 swaps the subfolder input for the absolute path input. Every other index shows
        /// the subfolder input. The index itself is stored as OutputFolderIndex.
        /// </summary>
        private void FilePathRelativeToDropdownValueChangedEventHandler(ChangeEvent<string> a)
        {
            if (settingFilePathRelativeToDropdown.Dropdown.index == 2)
            {
                settingFilePathSubfolderInput.Hide();
                settingFilePathAbsoluteInput.Show();
            }
            else
            {
                settingFilePathSubfolderInput.Show();
                settingFilePathAbsoluteInput.Hide();
            }

            UiManager.OutputFolderIndex = settingFilePathRelativeToDropdown.Dropdown.index;
        }

        /// <summary>
        /// Choosing Camera shows the asset panel and camera override controls and picks the
        /// splitscreen named by the asset panel's current value. Any other choice sets Screen
        /// capture and hides both. That branch leaves CurrentCapturingSplitscreen as it was, but
        /// the record and label code only consult it for camera capture.
        /// </summary>
        private void CaptureSourceDropdownValueChangedEventHandler(ChangeEvent<string> a)
        {
            if (settingCaptureSourceDropdown.Dropdown.index == (int)UiManager.CaptureSourceType.Camera)
            {
                UiManager.CaptureType = UiManager.CaptureSourceType.Camera;
                settingAssetPanelDropdown.Show();
                settingCameraOverridesContainer.Show();
                
                // With no splitscreen holding a 3D asset the panel has no value, or one that is no
                // key: no splitscreen is captured and no camera is set, so recording refuses to
                // start.
                splitScreens.TryGetValue(settingAssetPanelDropdown.Dropdown.value ?? string.Empty, out var selectedSplitscreen);
                CurrentCapturingSplitscreen = selectedSplitscreen;
                if (selectedSplitscreen != null)
                    ((CaptureFromCamera)UiManager.CaptureBase).SetCamera(selectedSplitscreen.CaptureCameraComponent);
            }
            else
            {
                UiManager.CaptureType = UiManager.CaptureSourceType.Screen;
                settingAssetPanelDropdown.Hide();
                settingCameraOverridesContainer.Hide();
            }

            UpdateOutputResolutionLabel();
        }
        
        /// <summary>
        /// Only visible splitscreens containing a 3D asset are offered. Each is keyed by its first
        /// asset's name. Dictionary.Add throws if two of these share a first asset name.
        /// </summary>
        private void PopulateAvailableSplitscreenForCapture()
        {
            foreach (var svm in AppSession.CurrentProject.GetViewModel().VisibleSplitscreenViewModels)
            {
                if(!svm.Contains3dAsset()) continue;
                
                splitScreens.Add(svm.FindFirstAssetViewModel().Name, svm);
                // A comma goes in only before the second and later names. For example, two
                // splitscreens whose first assets are Model1 and Model2 give the choices
                // "Model1,Model2".
                if (!string.IsNullOrEmpty(settingAssetPanelDropdown.Choices))
                {
                    settingAssetPanelDropdown.Choices += ",";
                }

                settingAssetPanelDropdown.Choices += svm.FindFirstAssetViewModel().Name;
            }
        }
        
        /// <summary>
        /// Ignored unless the new value is a known splitscreen name and capture is from the camera.
        /// A value picked while capture is set to Screen is only applied later, by the capture
        /// source handler.
        /// </summary>
        private void AssetPanelDropdownValueChangedEventHandler(ChangeEvent<string> evt)
        {
            if (!splitScreens.ContainsKey(evt.newValue) || UiManager.CaptureType != UiManager.CaptureSourceType.Camera)
            {
                return;
            }

            UiManager.AssetPanelIndex = settingAssetPanelDropdown.Dropdown.index;
            
            // The cast assumes that UiManager.CaptureBase is a CaptureFromCamera whenever capture
            // type is Camera. Otherwise the cast throws InvalidCastException.
            var captureCamera =(CaptureFromCamera)UiManager.CaptureBase;
            var selectedSplitscreen = splitScreens[evt.newValue];
            CurrentCapturingSplitscreen = selectedSplitscreen;
            captureCamera.SetCamera(selectedSplitscreen.CaptureCameraComponent);
        }
        
        public override void Display(in object obj)
        {
        }

        /// <summary>
        /// Only RecordingComponentView sub-views are placed, in the project recording container.
        /// Any other view type passed in is not added.
        /// </summary>
        public void AddSubView(View subView)
        {
            switch (subView)
            {
                case RecordingComponentView _:
                    projectRecordingContainer.Add(subView);
                    return;
            }
        }

        public void RegisterSubviewEvents(View subView)
        {
        }
        
        /// <summary>
        /// The name is resolved and written to the name field without a change event. The
        /// splitscreen recording flag is cleared for camera capture. The record button then comes
        /// back before listeners are told to stop, so they can read GeneratedProjectRecordingName.
        /// </summary>
        private void StopButtonClickedEventHandler()
        {
            GenerateNameIfFoundConflict();
            videoNameInputField.SetDefaultStringWithoutNotify(GeneratedProjectRecordingName);
            if (UiManager.CaptureType == UiManager.CaptureSourceType.Camera && CurrentCapturingSplitscreen != null)
            {
                CurrentCapturingSplitscreen.IsRecording = false;
            }
            DisplayActionButtons(false);
            EvtStopButtonClicked.Invoke();
        }
        
        /// <summary>
        /// Camera capture with no chosen splitscreen logs an error and raises nothing. Screen
        /// capture needs no splitscreen.
        /// </summary>
        private void RecordButtonClickedEventHandler()
        {
            if (CurrentCapturingSplitscreen == null && UiManager.CaptureType == UiManager.CaptureSourceType.Camera)
            {
                Logger.LogError("Splitscreen to capture is null, cannot start capturing.");
                return;
            }
            EvtRecordButtonClicked.Invoke();
        }

        /// <summary>
        /// Besides the splitscreen check, resume is raised only while the resume button is visible
        /// and UiManager reports a paused capture. A click at any other time does nothing.
        /// </summary>
        public void ResumeButtonClickedEventHandler()
        {
            if (CurrentCapturingSplitscreen == null && UiManager.CaptureType == UiManager.CaptureSourceType.Camera)
            {
                Logger.LogError("Splitscreen to capture is null, cannot resume capture.");
                return; 
            }

            if (!resumeButton.IsVisible() || !UiManager.IsPaused()) return;
            EvtResumeButtonClicked.Invoke();
        }

        /// <summary>
        /// Starts from UiManager's last recording name and compares it with every project recording
        /// name field in tree order. Each time it equals a field's value,
        /// InsertOrIncrementTrailingNumber replaces it. The pass runs once, so each new candidate
        /// is compared only with the fields after it.
        /// </summary>
        private void GenerateNameIfFoundConflict()
        {
            GeneratedProjectRecordingName = UiManager.GetLastRecordingName();
            
            // check against all other multimedia view once to see if we need additional tweaks
            RootVisualElement.Query<InputField>("project-recording__project-recording-name-inputfield")
                .ForEach((inputField) =>
                {
                    GeneratedProjectRecordingName = GeneratedProjectRecordingName == inputField.value
                        ? Misc.Utils.String.InsertOrIncrementTrailingNumber(GeneratedProjectRecordingName)
                        : GeneratedProjectRecordingName;
                });
        }
        
        private void SaveButtonClickedEventHandler()
        {
            EvtSaveButtonClicked.Invoke();
        }
        
        private void DiscardButtonClickedEventHandler()
        {
            EvtDiscardButtonClicked.Invoke();
        }

        /// <summary>
        /// Lets a controller open or close the preview without loading a recording.
        /// </summary>
        public void SetPreviewContainerVisibility(bool isVisible)
        {
            previewContainer.SetVisible(isVisible);
        }

        /// <summary>
        /// The record button and the recording actions container are never shown together. Stop
        /// calls this with false, and Init passes the current capture state.
        /// </summary>
        public void DisplayActionButtons(bool recording)
        {
            if (recording)
            {
                recordButton.Hide();
                recordingActionsContainer.Show();
            }
            else
            {
                recordButton.Show();
                recordingActionsContainer.Hide();
            }
        }

        /// <summary>
        /// The texture is sized from the background element's resolved layout size, so the element
        /// needs a completed layout first. The new texture is created before the old one is
        /// released and destroyed. That way the field and the player always point at a live
        /// texture. The play button is then hidden and progress is reset to zero.
        /// </summary>
        internal void CreateAndSetVideoTargetRenderTexture(VideoPlayer videoPlayer)
        {
            RenderTexture renderTexture = new RenderTexture(
                (int)videoBackground.resolvedStyle.width,
                (int)videoBackground.resolvedStyle.height,
                0,
                RenderTextureFormat.ARGB32);
            // The previous preview's texture is released, and the field tracks the new one.
            if (backgroundRenderTexture != null)
            {
                backgroundRenderTexture.Release();
                UnityEngine.Object.Destroy(backgroundRenderTexture);
            }
            backgroundRenderTexture = renderTexture;
            videoPlayer.targetTexture = renderTexture;
            videoBackground.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(renderTexture));
            MultimediaAssetView.DisplayPlayButton(false);
            MultimediaAssetView.UpdateVideoPlayerProgress(0f, 0);
        }

        /// <summary>
        /// Temporary recordings get Discard and Save. A saved ProjectRecording gets Delete with no
        /// save button. A saved AssetRecording gets Delete plus Promote or Demote, depending on
        /// IsPromoted. The other listed subtypes leave both buttons as the previous preview set
        /// them, and an unlisted subtype throws ArgumentOutOfRangeException.
        /// </summary>
        public void LoadRecordingForPreview(MultimediaAssetViewModel recording, bool isEditingRecordingNameAfter = false)
        {
            if (recording.IsTemporary)
            {
                discardButton.Text = "Discard";
                discardButton.tooltip = "Discard"; 
                saveButton.Show();
                saveButton.Enable = true;
                saveButton.Text = "Save";
                saveButton.IconPath = SAVE_ICON_PATH;
                saveButton.tooltip = "Save";
            }
            else
            {
                switch (recording.SubType)
                {
                    case MultimediaAssetModel.AssetSubType.Unknown:
                    case MultimediaAssetModel.AssetSubType.Video:
                    case MultimediaAssetModel.AssetSubType.Audio:
                    case MultimediaAssetModel.AssetSubType.Image:
                    case MultimediaAssetModel.AssetSubType.Text:
                        break;
                    case MultimediaAssetModel.AssetSubType.ProjectRecording:
                        discardButton.Text = "Delete";
                        discardButton.tooltip = "Delete";
                        saveButton.Hide();
                        break;
                    case MultimediaAssetModel.AssetSubType.AssetRecording:
                        discardButton.Text = "Delete";
                        discardButton.tooltip = "Delete";
                        saveButton.Show();
                        if (!recording.IsPromoted)
                        {
                            saveButton.Text = "Promote";
                            saveButton.IconPath = PROMOTE_ICON_PATH;
                            saveButton.tooltip = "Promote to Video Asset";
                        }
                        else
                        {
                            saveButton.Text = "Demote";
                            saveButton.IconPath = DEMOTE_ICON_PATH;
                            saveButton.tooltip = "Demote to Asset Recording";
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            previewContainer.Show();
            // The name is set without raising a change event, so loading a preview never counts as
            // a rename. It becomes editable only when the caller asks for that.
            videoNameInputField.SetDefaultStringWithoutNotify(recording.Name);
            if (isEditingRecordingNameAfter)
            {
                videoNameInputField.MakeEditable();
            }
        }

        /// <summary>
        /// Copies every stored UiManager setting into its control without change events, so no
        /// handler runs here. Lookups by value use IndexOf, which gives -1 when the stored value
        /// has no matching choice. This happens, for example, for a frame rate missing from
        /// commonFrameRateValues or a codec that was filtered out.
        /// </summary>
        private void SetupDefaultValuesFromAppPreferences()
        {
            settingFrameRateDropdown.DefaultChoiceIndex = commonFrameRateValues.IndexOf(UiManager.FrameRate);
            settingTimelapseScaleInput.SetDefaultStringWithoutNotify(UiManager.TimelapseScale.ToString());
            settingCaptureSourceDropdown.DefaultChoiceIndex = (int)UiManager.CaptureType;
            settingAssetPanelDropdown.DefaultChoiceIndex = UiManager.AssetPanelIndex;
            settingResolutionDropdown.DefaultChoiceIndex = (int)UiManager.RenderResolution;
            settingCustomCameraResolutionXInput.SetDefaultStringWithoutNotify(UiManager.RenderResolutionX.ToString());
            settingCustomCameraResolutionYInput.SetDefaultStringWithoutNotify(UiManager.RenderResolutionY.ToString());
            // The stored AA value is a sample count, so the matching choice label is rebuilt by
            // adding "x". For example, 8 looks up "8x".
            settingAADropdown.DefaultChoiceIndex = settingAADropdown.Dropdown.choices.IndexOf(UiManager.RenderAntiAliasingIndex + "x");
            settingMouseCursorToggle.SetValueWithoutNotify(UiManager.CaptureMouseCursor);
            settingMouseCursorTextureDropdown.DefaultChoiceIndex = Array.IndexOf(cursorTexturePaths, UiManager.MouseCursorTexturePath);
            settingMouseCursorTextureScaleInput.SetDefaultStringWithoutNotify(UiManager.MouseCursorTextureScale.ToString());
            settingMouseCursorOffsetXInput.SetDefaultStringWithoutNotify(UiManager.MouseCursorOffsetX.ToString());
            settingMouseCursorOffsetYInput.SetDefaultStringWithoutNotify(UiManager.MouseCursorOffsetY.ToString());
            settingDownscaleDropdown.DefaultChoiceIndex = UiManager.DownScaleIndex;
            settingCustomDownscaleXInput.SetDefaultStringWithoutNotify(UiManager.DownscaleX.ToString());
            settingCustomDownscaleYInput.SetDefaultStringWithoutNotify(UiManager.DownscaleY.ToString());
            settingAudioSourceDropdown.DefaultChoiceIndex = (int)UiManager.AudioCaptureSource;
            // With no stored microphone the first choice is used. Otherwise the device's Index is
            // taken as its position in the choices.
            settingMicrophoneDropdown.DefaultChoiceIndex = UiManager.SelectedAudioInputDevice == null
                ? 0
                : UiManager.SelectedAudioInputDevice.Index;
            settingFilePathRelativeToDropdown.DefaultChoiceIndex = UiManager.OutputFolderIndex;
            settingFilePathSubfolderInput.SetDefaultStringWithoutNotify(UiManager.OutputFolderRelative);
            settingFilePathAbsoluteInput.SetDefaultStringWithoutNotify(UiManager.OutputFolderAbsolute);
            settingFileNamePrefixInput.SetDefaultStringWithoutNotify(UiManager.FilenamePrefix);
            settingFileNameAppendTimestampToggle.SetValueWithoutNotify(UiManager.AppendTimestamp);
            settingVideoCodecDropdown.DefaultChoiceIndex = settingVideoCodecDropdown.Dropdown.choices.IndexOf(UiManager.VideoCodec.Name);
            settingAudioCodecDropdown.DefaultChoiceIndex = settingAudioCodecDropdown.Dropdown.choices.IndexOf(UiManager.AudioCodec.Name);
        }
        
        /// <summary>
        /// Applies, for the starting state, the same show and hide rules as the change handlers,
        /// since setting defaults raised no events. The camera branch checks index 1 and searches
        /// the visible splitscreens by first asset name rather than the dictionary. If no name
        /// matches, the static CurrentCapturingSplitscreen keeps its earlier value.
        /// </summary>
        private void SetupOptionalSettingComponentVisibility()
        {
            if (settingCaptureSourceDropdown.Dropdown.index == 1)
            {
                settingAssetPanelDropdown.Show();
                settingCameraOverridesContainer.Show();
                
                foreach (var svm in AppSession.CurrentProject.GetViewModel().VisibleSplitscreenViewModels)
                {
                    if(svm.FindFirstAssetViewModel().Name != settingAssetPanelDropdown.Dropdown.value) continue;
                    
                    CurrentCapturingSplitscreen = svm;
                    ((CaptureFromCamera)UiManager.CaptureBase).SetCamera(svm.CaptureCameraComponent);
                    break;
                }
            }
            else
            {
                CurrentCapturingSplitscreen = null;
                settingAssetPanelDropdown.Hide();
                settingCameraOverridesContainer.Hide();
            }

            if (settingAudioSourceDropdown.Dropdown.index == (int)AudioCaptureSource.Microphone)
            {
                settingMicrophoneDropdown.Show();
            }
            else
            {
                settingMicrophoneDropdown.Hide();
            }

            // Same rule as the output folder handler: index 2 shows the absolute path input in
            // place of the subfolder input.
            if (settingFilePathRelativeToDropdown.Dropdown.index == 2)
            {
                settingFilePathSubfolderInput.Hide();
                settingFilePathAbsoluteInput.Show();
            }
            else
            {
                settingFilePathSubfolderInput.Show();
                settingFilePathAbsoluteInput.Hide();
            }

            if (settingResolutionDropdown.Dropdown.index == (int)CaptureBase.Resolution.Custom)
            {
                settingCustomCameraResolutionContainer.Show();
            }
            else
            {
                settingCustomCameraResolutionContainer.Hide();
            }

            if (UiManager.GetDownScaleFromIndex(settingDownscaleDropdown.Dropdown.index) == CaptureBase.DownScale.Custom)
            {
                settingCustomDownscaleContainer.Show();
            }
            else
            {
                settingCustomDownscaleContainer.Hide();
            }
            
            // Reads the stored preference rather than the toggle, which was set from that same
            // value without notify.
            settingMouseCursorSettingsContainer.SetVisible(UiManager.CaptureMouseCursor);
        }

        /// <summary>
        /// Screen capture sizes from the first camera that renders to the screen with a visible
        /// viewport. Camera capture sizes from the chosen splitscreen's camera. Either size then
        /// passes through the stored downscale. Camera capture with no splitscreen leaves the
        /// vector at zero, so the label reads "0 x 0". The frame rate is printed with two decimals,
        /// for example 30 as 30.00.
        /// </summary>
        private void UpdateOutputResolutionLabel()
        {
            var resolutionVector = Vector2.zero;
            if (UiManager.CaptureType == UiManager.CaptureSourceType.Screen)
            {
                var fullscreenWidth = 1;
                var fullscreenHeight = 1;
                // The first camera rendering to screen with a visible viewport sets the
                // full-screen size. Its pixel size is divided by the on-screen fraction of its
                // viewport. For example, a camera at x 0.5 with width 0.5 and 960 pixels gives
                // Clamp01(1.0) - Clamp01(0.5) = 0.5, so 960 / 0.5 = 1920. If none qualify, the
                // size stays 1 x 1.
                foreach (var camera in Camera.allCameras)
                {
                    if (camera.targetTexture == null)
                    {
                        var clampedWidth = Mathf.Clamp01(camera.rect.width + camera.rect.x) - Mathf.Clamp01(camera.rect.x);
                        var clampedHeight = Mathf.Clamp01(camera.rect.height + camera.rect.y) - Mathf.Clamp01(camera.rect.y);
                        if(clampedWidth <= 0 || clampedHeight <= 0) continue;
                        fullscreenWidth = Mathf.FloorToInt(camera.pixelWidth / clampedWidth);
                        fullscreenHeight = Mathf.FloorToInt(camera.pixelHeight / clampedHeight);
                        break;
                    }
                }
                resolutionVector = CaptureBase.GetRecordingResolution(
                    fullscreenWidth, 
                    fullscreenHeight,
                    UiManager.GetDownScaleFromIndex(UiManager.DownScaleIndex), 
                    new Vector2(UiManager.DownscaleX, UiManager.DownscaleY));
            }
            else if(CurrentCapturingSplitscreen != null)
            {
                var camera = CurrentCapturingSplitscreen.CaptureCameraComponent;
                var cameraWidth = Mathf.FloorToInt(camera.pixelRect.width);
                var cameraHeight = Mathf.FloorToInt(camera.pixelRect.height);
                // Original keeps the camera's pixel rect. A preset size is scaled by the
                // viewport's on-screen fraction; if the preset yields 1920 x 1080 and the camera
                // spans half the width, this gives 960 x 1080. Custom uses the stored width and
                // height with no viewport scaling.
                if (UiManager.RenderResolution != CaptureBase.Resolution.Original)
                {
                    var clampedWidth = Mathf.Clamp01(camera.rect.width + camera.rect.x) - Mathf.Clamp01(camera.rect.x);
                    var clampedHeight = Mathf.Clamp01(camera.rect.height + camera.rect.y) - Mathf.Clamp01(camera.rect.y);
                    if (UiManager.RenderResolution != CaptureBase.Resolution.Custom)
                    {
                        CaptureBase.GetResolution(UiManager.RenderResolution, ref cameraWidth, ref cameraHeight);
                        cameraWidth = Mathf.FloorToInt(cameraWidth * clampedWidth);
                        cameraHeight = Mathf.FloorToInt(cameraHeight * clampedHeight);
                    }
                    else
                    {
                        cameraWidth = UiManager.RenderResolutionX;
                        cameraHeight = UiManager.RenderResolutionY;
                    }
                }
                resolutionVector = CaptureBase.GetRecordingResolution(
                    cameraWidth, 
                    cameraHeight,
                    UiManager.GetDownScaleFromIndex(UiManager.DownScaleIndex), 
                    new Vector2(UiManager.DownscaleX, UiManager.DownscaleY));
            }
            
            settingCurrentOutputResolutionLabel.value =
                    $"Final Output: {(int)resolutionVector.x} x {(int)resolutionVector.y} @ {UiManager.FrameRate:F2}";
        }
    }
}
