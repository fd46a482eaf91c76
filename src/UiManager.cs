/*
 * Keeps one manager object that stores screen-recording settings in AppPreferences, drives the
 * recording component those settings select, and hands out shared UI popups placed into the UI
 * tree of the scene now open. Recording flows from StartCapture through ConfigureCapture, which
 * copies the stored settings onto the CaptureBase that CaptureType picks, then selects codecs and
 * the device, then queues the start. Stop, pause, resume and the last-file queries go to that same
 * component. Both capture components and the popups are created lazily and held in fields of the
 * singleton.
 */
using System;
using System.IO;
using System.Linq;
using Dravinor.Base;
using Dravinor.Controllers;
using Dravinor.UIComponent;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace Dravinor
{
    /// <summary>
    /// General UI Systems Manager
    /// </summary>
    public class UiManager : SingletonBehaviour<UiManager>
    {
        /// <summary>
        /// Capture source types.
        /// </summary>
        public enum CaptureSourceType
        {
            /// <summary>
            /// Capture from the screen.
            /// </summary>
            Screen,
            /// <summary>
            /// Capture from a camera.
            /// </summary>
            Camera
        }


        /// <summary>
        /// The static settings below keep no copy here: each get and set goes straight to
        /// AppPreferences, so ConfigureCapture reads whatever is stored at the moment StartCapture
        /// runs. This index becomes a DownScale through GetDownScaleFromIndex.
        /// </summary>
        internal static int DownScaleIndex
        {
            get => AppPreferences.UI.Capture.Quality.DownscaleIndex.Get();
            set => AppPreferences.UI.Capture.Quality.DownscaleIndex.Set(value);
        }

        /// <summary>
        /// Read only when the downscale index is 5 (Custom). X and Y then form the
        /// ResolutionDownscaleCustom vector, so 960 and 540 give (960, 540).
        /// </summary>
        internal static int DownscaleX
        {
            get => AppPreferences.UI.Capture.Quality.DownscaleX.Get();
            set => AppPreferences.UI.Capture.Quality.DownscaleX.Set(value);
        }

        internal static int DownscaleY
        {
            get => AppPreferences.UI.Capture.Quality.DownscaleY.Get();
            set => AppPreferences.UI.Capture.Quality.DownscaleY.Set(value);
        }

        /// <summary>
        /// Read by ConfigureCapture only in Screen mode, where it enables or disables the
        /// MouseCursor component on the capture's object.
        /// </summary>
        internal static bool CaptureMouseCursor
        {
            get => AppPreferences.UI.Capture.Cursor.CaptureMouseCursor.Get();
            set => AppPreferences.UI.Capture.Cursor.CaptureMouseCursor.Set(value);
        }

        /// <summary>
        /// Passed to Resources.Load, so it names an asset under a Resources folder, given without
        /// its file extension.
        /// </summary>
        internal static string MouseCursorTexturePath
        {
            get => AppPreferences.UI.Capture.Cursor.CursorTexturePath.Get();
            set => AppPreferences.UI.Capture.Cursor.CursorTexturePath.Set(value);
        }

        internal static int MouseCursorTextureScale
        {
            get => AppPreferences.UI.Capture.Cursor.CursorTextureScale.Get();
            set => AppPreferences.UI.Capture.Cursor.CursorTextureScale.Set(value);
        }

        /// <summary>
        /// X and Y together give the cursor hot-spot offset vector.
        /// </summary>
        internal static int MouseCursorOffsetX
        {
            get => AppPreferences.UI.Capture.Cursor.CursorOffsetX.Get();
            set => AppPreferences.UI.Capture.Cursor.CursorOffsetX.Set(value);
        }
        internal static int MouseCursorOffsetY
        {
            get => AppPreferences.UI.Capture.Cursor.CursorOffsetY.Get();
            set => AppPreferences.UI.Capture.Cursor.CursorOffsetY.Set(value);
        }


        /// <summary>
        /// Stored as an int and cast both ways, so the stored number is the Resolution enum's
        /// numeric value. Used only in Camera mode.
        /// </summary>
        internal static CaptureBase.Resolution RenderResolution
        {
            get => (CaptureBase.Resolution)AppPreferences.UI.Capture.Quality.RenderResolutionsIndex.Get();
            set => AppPreferences.UI.Capture.Quality.RenderResolutionsIndex.Set((int)value);
        }

        /// <summary>
        /// In Camera mode, X and Y are sent as CameraRenderCustomResolution whatever
        /// RenderResolution is stored.
        /// </summary>
        internal static int RenderResolutionX
        {
            get => AppPreferences.UI.Capture.Quality.RenderResolutionX.Get();
            set => AppPreferences.UI.Capture.Quality.RenderResolutionX.Set(value);
        }

        internal static int RenderResolutionY
        {
            get => AppPreferences.UI.Capture.Quality.RenderResolutionY.Get();
            set => AppPreferences.UI.Capture.Quality.RenderResolutionY.Set(value);
        }

        internal static int RenderAntiAliasingIndex
        {
            get => AppPreferences.UI.Capture.Quality.RenderAntiAliasingIndex.Get();
            set => AppPreferences.UI.Capture.Quality.RenderAntiAliasingIndex.Set(value);
        }
        internal static float FrameRate
        {
            get => AppPreferences.UI.Capture.Settings.FrameRate.Get();
            set => AppPreferences.UI.Capture.Settings.FrameRate.Set(value);
        }

        internal static int TimelapseScale
        {
            get => AppPreferences.UI.Capture.Settings.TimelapseScale.Get();
            set => AppPreferences.UI.Capture.Settings.TimelapseScale.Set(value);
        }

        internal static float StartDelaySeconds
        {
            get => AppPreferences.UI.Capture.Settings.StartDelaySeconds.Get();
            set => AppPreferences.UI.Capture.Settings.StartDelaySeconds.Set(value);
        }

        /// <summary>
        /// Together with AppendTimestamp and FilenameExtension this shapes the output name. The
        /// extension takes effect because ConfigureCapture turns AllowManualFileExtension on.
        /// </summary>
        internal static string FilenamePrefix
        {
            get => AppPreferences.UI.Capture.Output.FilenamePrefix.Get();
            set => AppPreferences.UI.Capture.Output.FilenamePrefix.Set(value);
        }

        internal static string FilenameExtension
        {
            get => AppPreferences.UI.Capture.Output.FilenameExtension.Get();
            set => AppPreferences.UI.Capture.Output.FilenameExtension.Set(value);
        }

        internal static bool AppendTimestamp
        {
            get => AppPreferences.UI.Capture.Output.AppendTimestamp.Get();
            set => AppPreferences.UI.Capture.Output.AppendTimestamp.Set(value);
        }

        /// <summary>
        /// Mapped by ParseOutputPath. Only index 2 (Absolute) uses OutputFolderAbsolute; every
        /// other index uses OutputFolderRelative.
        /// </summary>
        internal static int OutputFolderIndex
        {
            get => AppPreferences.UI.Capture.Output.OutputFolderIndex.Get();
            set => AppPreferences.UI.Capture.Output.OutputFolderIndex.Set(value);
        }

        internal static string OutputFolderRelative
        {
            get => AppPreferences.UI.Capture.Output.OutputFolderRelative.Get();
            set => AppPreferences.UI.Capture.Output.OutputFolderRelative.Set(value);
        }

        internal static string OutputFolderAbsolute
        {
            get => AppPreferences.UI.Capture.Output.OutputFolderAbsolute.Get();
            set => AppPreferences.UI.Capture.Output.OutputFolderAbsolute.Set(value);
        }

        /// <summary>
        /// Stored as an int in enum order, 0 for Screen and 1 for Camera. CaptureBase reads it on
        /// each access to pick the component.
        /// </summary>
        internal static CaptureSourceType CaptureType
        {
            get => (CaptureSourceType)AppPreferences.UI.Capture.Settings.CaptureMode.Get();
            set
            {
                // Reading CaptureFromScreen and CaptureFromCamera below adds both components to
                // the manager's object if they are not there yet.
                AppPreferences.UI.Capture.Settings.CaptureMode.Set((int)value);
                
                // The stored mode is read back, and the two file-writing callbacks are copied onto
                // the newly selected component from the one left behind, so handlers attached
                // before the switch follow it. Example: setting Camera (1) gives the camera
                // component the screen component's actions.
                if (AppPreferences.UI.Capture.Settings.CaptureMode.Get() == 0)
                {
                    CaptureFromScreen.CompletedFileWritingAction = CaptureFromCamera.CompletedFileWritingAction;
                    CaptureFromScreen.BeginFinalFileWritingAction = CaptureFromCamera.BeginFinalFileWritingAction;
                }
                else
                {
                    CaptureFromCamera.CompletedFileWritingAction = CaptureFromScreen.CompletedFileWritingAction;
                    CaptureFromCamera.BeginFinalFileWritingAction = CaptureFromScreen.BeginFinalFileWritingAction;
                }
            }
        }

        /// <summary>
        /// Stored as the codec's name and looked up in CodecManager.VideoCodecs on every read.
        /// ConfigureCapture sends -1 as the forced index when the lookup gives null.
        /// </summary>
        internal static Codec VideoCodec
        {
            get => CodecManager.VideoCodecs.FindCodec(AppPreferences.UI.Capture.Codec.Video.Get());
            set => AppPreferences.UI.Capture.Codec.Video.Set(value.Name);
        }

        /// <summary>
        /// Stored by name in the same way, and used only when the audio source is not None.
        /// </summary>
        internal static Codec AudioCodec
        {
            get => CodecManager.AudioCodecs.FindCodec(AppPreferences.UI.Capture.Codec.Audio.Get());
            set => AppPreferences.UI.Capture.Codec.Audio.Set(value.Name);
        }


        /// <summary>
        /// Stored as an int. None makes StartCapture skip audio codec and device selection.
        /// </summary>
        internal static AudioCaptureSource AudioCaptureSource
        {
            get => (AudioCaptureSource)AppPreferences.UI.Capture.Source.AudioCaptureSource.Get();
            set => AppPreferences.UI.Capture.Source.AudioCaptureSource.Set((int)value);
        }

        /// <summary>
        /// Stored by device name and looked up among AudioInputDevices on each read. It is only
        /// used for the Microphone source.
        /// </summary>
        internal static Device SelectedAudioInputDevice
        {
            get => DeviceManager.AudioInputDevices.FindDevice(AppPreferences.UI.Capture.Source.AudioInputDevice.Get());
            set => AppPreferences.UI.Capture.Source.AudioInputDevice.Set(value.Name);
        }

        internal static DeviceList AudioInputDevices => DeviceManager.AudioInputDevices;

        internal static int AssetPanelIndex
        {
            get => AppPreferences.UI.Capture.Source.AssetPanelIndex.Get();
            set => AppPreferences.UI.Capture.Source.AssetPanelIndex.Set(value);
        }


        /// <summary>
        /// Return our current source CaptureBase class, if any.
        /// </summary>
        public static CaptureBase CaptureBase => CaptureType switch
        {
            CaptureSourceType.Screen => CaptureFromScreen,
            CaptureSourceType.Camera => CaptureFromCamera,
            _ => throw new ArgumentOutOfRangeException()
        };

        /// <summary>
        /// Backing field for the lazily added screen-capture component. It stays null until
        /// CaptureFromScreen is first read.
        /// </summary>
        private CaptureFromScreen captureFromScreen = null;
        private static CaptureFromScreen CaptureFromScreen
        {
            get {
                if (!Instance) return null;
                UiManager ui = Instance;
                // ??= adds the component on the first read and returns the same one afterwards.
                // With no manager instance, null is returned and nothing is added.
                return ui.captureFromScreen ??= Instance.gameObject.AddComponent<CaptureFromScreen>();
            }
        }

        private CaptureFromCamera captureFromCamera = null;
        private static CaptureFromCamera CaptureFromCamera
        {
            get {
                if (!Instance) return null;
                UiManager ui = Instance;
                return ui.captureFromCamera ??= Instance.gameObject.AddComponent<CaptureFromCamera>();
            }
        }

        /// <summary>
        /// Shared dialog, created modal with a maximum width of 1000 on the first read of Dialog.
        /// PromptDialogWithMessage puts it into the scene tree; this getter does not.
        /// </summary>
        private Dialog dialog = null;

        private static Dialog Dialog
        {
            get
            {
                if (!Instance) return null;
                UiManager ui = Instance;
                return ui.dialog ??= new Dialog
                {
                    IsModal = true,
                    MaxWidth = 1000
                };
            }
        }

        private ColorPopup colorPopup;

        /// <summary>
        /// The first read creates the popup, adds it to the scene tree if one is found, and hooks a
        /// scene-change handler. Later reads return the same popup after AttachToScene moves it
        /// into the current tree.
        /// </summary>
        public static ColorPopup ColorPopup
        {
            get
            {
                if (Instance.colorPopup != null)
                    return AttachToScene(Instance.colorPopup);
                Instance.colorPopup = new ColorPopup();
                // If no scene view is found yet, the popup is created detached; a later call
                // attaches it once a scene view is found.
                SceneVisualElement?.Add(Instance.colorPopup);
                // This lambda is registered once, when the popup is created, and hides the popup
                // on every active-scene change.
                SceneManager.activeSceneChanged += (_, _) =>
                {
                    Instance?.colorPopup?.Hide();
                };

                return Instance.colorPopup;

            }
        }
        
        private TransferFunctionEditor transferFunctionEditor;
        /// <summary>
        /// Follows the same create-once, attach-on-later-reads and hide-on-scene-change pattern as
        /// ColorPopup.
        /// </summary>
        public static TransferFunctionEditor TransferFunctionEditor
        {
            get
            {
                if (Instance.transferFunctionEditor != null)
                    return AttachToScene(Instance.transferFunctionEditor);
                Instance.transferFunctionEditor = new TransferFunctionEditor();
                SceneVisualElement?.Add(Instance.transferFunctionEditor);
                SceneManager.activeSceneChanged += (_, _) =>
                {
                    Instance?.transferFunctionEditor?.Hide();
                };
                return Instance.transferFunctionEditor;
            }
        }

        private Tooltip tooltip;
        /// <summary>
        /// Records whether OnActiveSceneChangedForTooltip is on SceneManager.activeSceneChanged.
        /// This keeps it from being added twice, and lets OnDestroy remove it only when it was
        /// added.
        /// </summary>
        private bool _tooltipSceneChangedSubscribed;

        public static Tooltip Tooltip
        {
            get
            {
                // Returns null when no manager exists yet.
                if (Instance == null) return null;

                if (Instance.tooltip != null)
                    return AttachToScene(Instance.tooltip);

                Instance.tooltip = new Tooltip();
                SceneVisualElement?.Add(Instance.tooltip);

                // A named instance method is hooked here, rather than a lambda, so OnDestroy can
                // remove this exact handler.
                if (!Instance._tooltipSceneChangedSubscribed)
                {
                    SceneManager.activeSceneChanged += Instance.OnActiveSceneChangedForTooltip;
                    Instance._tooltipSceneChangedSubscribed = true;
                }

                return Instance.tooltip;
            }
        }


        private VisualElement sceneVisualElement;
        /// <summary>
        /// Resolved from the object tagged SceneController on each access, so it is the tree of
        /// the scene now open; while that object is missing, the last tree found is kept (null
        /// before any was found).
        /// </summary>
        private static VisualElement SceneVisualElement
        {
            get
            {
                if (!(Instance != null))
                    return null;
                UiManager ui = Instance;
                // Each access runs FindWithTag and follows the chain: tagged object, Controller,
                // view, root element, panel, then the panel's visualTree. A null anywhere leaves
                // the cached tree in place. Popups go into the panel's root tree, not the view's
                // own root element.
                var currentTree = GameObject.FindWithTag("SceneController")?.GetComponent<Controller>()?.GetView()?.RootVisualElement?.panel?.visualTree;
                if (currentTree != null)
                    ui.sceneVisualElement = currentTree;
                return ui.sceneVisualElement;
            }
        }

        /// <summary>
        /// The manager outlives scenes: a popup made in an earlier scene is moved into the tree
        /// of the scene now open before it is handed out.
        /// </summary>
        private static T AttachToScene<T>(T popup) where T : VisualElement
        {
            var sceneTree = SceneVisualElement;
            // VisualElement.Add moves an element that has another parent, so the popup leaves the
            // earlier scene's tree. When no tree is found, the popup stays where it is.
            if (sceneTree != null && popup.parent != sceneTree)
                sceneTree.Add(popup);
            return popup;
        }

        /// <summary>
        /// Unhooks the tooltip handler from the static SceneManager event, so that event no longer
        /// calls into this destroyed manager.
        /// </summary>
        protected void OnDestroy()
        {
            if (_tooltipSceneChangedSubscribed)
            {
                SceneManager.activeSceneChanged -= OnActiveSceneChangedForTooltip;
                _tooltipSceneChangedSubscribed = false;
            }
        }

        /// <summary>
        /// Runs on each active-scene change while hooked, and closes the tooltip if one was
        /// created.
        /// </summary>
        private void OnActiveSceneChangedForTooltip(Scene previousScene, Scene newScene)
        {
            tooltip?.Close();
        }

        /// <summary>
        /// Dialog info/warning levels.
        /// </summary>
        public enum DialogLevel
        {
            /// <summary>
            /// Dialog reperesents info.
            /// </summary>
            Info = 1,
            /// <summary>
            /// Dialog represents warning.
            /// </summary>
            Warning = 2,
            /// <summary>
            /// Dialog represents error.
            /// </summary>
            Error = 3,
            /// <summary>
            /// Dialog represents question.
            /// </summary>
            Question = 4
        }

        /// <summary>
        /// Prompts a dialog with a message.
        /// </summary>
        /// <param name="title">The dialog title.</param>
        /// <param name="message">Message to display.</param>
        /// <param name="userAction">Action to perform when the user input is received.</param>
        /// <param name="dialogType">Sets the style of the dialog box (color theme)</param>
        public static void PromptDialogWithMessage(string title, string message, Action<bool> userAction = null, DialogLevel dialogType = DialogLevel.Info)
        {
            // If either piece is missing, an error is logged and nothing is shown; userAction is
            // not called. Dialog is null without a manager, and the scene tree is null until a
            // SceneController view has been found.
            if (Dialog == null || SceneVisualElement == null)
            {
                Logger.LogError($"Cannot initiate Dialog UI element");
                return;
            }

            // The level is cast by number, so DialogLevel's values 1 to 4 rely on Dialog.Variants
            // using the same numbers.
            Dialog.Variant = (Dialog.Variants)dialogType;

            // Contains checks the current scene tree. A dialog still in an earlier scene's tree
            // fails the check, and Add moves it here.
            if (!SceneVisualElement.Contains(Dialog))
            {
                SceneVisualElement.Add(Dialog);
            }

            Dialog.Title = title;
            Dialog.PromptWithMessage(message);

            // Cleared before subscribing so only this call's userAction receives the response.
            // Without it, every earlier prompt's callback would also run.
            Dialog.EvtOnUserResponded = null;

            if (userAction != null)
            {
                Dialog.EvtOnUserResponded += userAction;
            }
        }

        /// <summary>
        /// Trigger the capture.
        /// </summary>
        public static void StartCapture()
        {
            // CaptureBase picks the component from the stored CaptureType and adds it if needed.
            // The bool test fails when there is no manager.
            var capture = CaptureBase;
            if (!capture)
                return;

            // The order matters: settings are copied first, then codecs and the device are
            // selected on the configured component, then the start is queued. Audio selection is
            // skipped when the copied source is None.
            ConfigureCapture(capture);

            capture.SelectVideoCodec();

            if (capture.AudioCaptureSource != AudioCaptureSource.None)
            {
                capture.SelectAudioCodec();
                capture.SelectAudioInputDevice();
            }

            capture.QueueStartCapture();
        }

        private static void ConfigureCapture(CaptureBase capture)
        {
            // The codec priority lists are emptied on every start. The codec choice is passed
            // instead through the forced native indices set below.
            capture.VideoCodecPriorityWindows = Array.Empty<string>();
            capture.VideoCodecPriorityMacOS = Array.Empty<string>();
            capture.AudioCodecPriorityWindows = Array.Empty<string>();
            capture.AudioCodecPriorityMacOS = Array.Empty<string>();
            capture.FrameRate = FrameRate;
            capture.TimelapseScale = TimelapseScale;

            // Example: stored index 2 gives Quarter. Index 5 gives Custom, the only case where
            // DownscaleX and DownscaleY are sent. Any index outside 0 to 5 gives Original.
            capture.ResolutionDownScale = GetDownScaleFromIndex(UiManager.DownScaleIndex);

            if (capture.ResolutionDownScale == CaptureBase.DownScale.Custom)
            {
                capture.ResolutionDownscaleCustom = new Vector2(DownscaleX, DownscaleY);
            }

            capture.StartDelaySeconds = StartDelaySeconds;
            capture.FilenamePrefix = FilenamePrefix;
            capture.AppendFilenameTimestamp = AppendTimestamp;
            capture.AllowManualFileExtension = true;
            capture.FilenameExtension = FilenameExtension;

            // Example: index 2 sends Absolute with OutputFolderAbsolute, while index 4 sends
            // RelativeToVideos with OutputFolderRelative as the folder path.
            CaptureBase.OutputPath outputPath = ParseOutputPath(OutputFolderIndex);
            capture.OutputFolder = outputPath;
            capture.OutputFolderPath = outputPath switch
            {
                CaptureBase.OutputPath.Absolute => OutputFolderAbsolute,
                _ => OutputFolderRelative
            };

            capture.NativeForceVideoCodecIndex = VideoCodec?.Index ?? -1;

            capture.AudioCaptureSource = AudioCaptureSource != AudioCaptureSource.None
                ? AudioCaptureSource : AudioCaptureSource.None;

            // The audio codec index is set only for a source other than None, and the input device
            // index only for Microphone. Each falls back to -1 when the stored name is not found.
            if (capture.AudioCaptureSource != AudioCaptureSource.None)
            {
                capture.NativeForceAudioCodecIndex = AudioCodec?.Index ?? -1;
                
                if (capture.AudioCaptureSource == AudioCaptureSource.Microphone)
                {
                    capture.ForceAudioInputDeviceIndex = SelectedAudioInputDevice?.Index ?? -1;
                }
            }
            
            // Mode-specific settings are written to the named component rather than to capture.
            // Since CaptureType picked capture, both refer to the same object in each branch.
            if (CaptureType == CaptureSourceType.Screen)
            {
                if (CaptureMouseCursor)
                {
                    CaptureFromScreen.CaptureMouseCursor = true;

                    // A MouseCursor component is added to the capture's object the first time
                    // cursor capture is on, then reused on later starts.
                    if (!CaptureFromScreen.MouseCursor)
                    {
                        CaptureFromScreen.MouseCursor = capture.gameObject.AddComponent<MouseCursor>();
                    }

                    if (CaptureFromScreen.MouseCursor)
                    {
                        CaptureFromScreen.MouseCursor.enabled = true;

                        // The stored scale preference is replaced by the value SetSizeScale
                        // returns.
                        MouseCursorTextureScale = CaptureFromScreen.MouseCursor.SetSizeScale(MouseCursorTextureScale);
                        CaptureFromScreen.MouseCursor.SetHotSpotOffset(new Vector2(MouseCursorOffsetX, MouseCursorOffsetY));
                        // Resources.Load gives null when no asset exists at the stored path, and
                        // that null goes straight to SetTexture.
                        CaptureFromScreen.MouseCursor.SetTexture(Resources.Load<Texture2D>(MouseCursorTexturePath));
                    }
                }
                else
                {
                    // Turning the cursor off disables the existing component instead of removing
                    // it, so a later start re-enables the same one.
                    CaptureFromScreen.CaptureMouseCursor = false;

                    if (CaptureFromScreen.MouseCursor)
                    {
                        CaptureFromScreen.MouseCursor.enabled = false;
                    }
                }
            }
            else
            {
                // Camera mode copies render anti-aliasing, resolution and custom size. The screen
                // component's cursor settings are left as they were.
                CaptureFromCamera.CameraRenderAntiAliasing = RenderAntiAliasingIndex;
                CaptureFromCamera.CameraRenderResolution = RenderResolution;
                CaptureFromCamera.CameraRenderCustomResolution = new Vector2(RenderResolutionX, RenderResolutionY);
            }
        }

        /// <summary>
        /// Maps the stored index to an output path: 0 Project, 1 persistent data, 2 Absolute, 3
        /// Desktop, 4 Pictures, 5 Videos, 6 photo library, 7 temporary cache. Any other index, such
        /// as 9, falls back to RelativeToProject, like 0.
        /// </summary>
        private static CaptureBase.OutputPath ParseOutputPath(int outputFolderIndex)
        {
            return outputFolderIndex switch
            {
                2 => CaptureBase.OutputPath.Absolute,
                1 => CaptureBase.OutputPath.RelativeToPeristentData,
                3 => CaptureBase.OutputPath.RelativeToDesktop,
                4 => CaptureBase.OutputPath.RelativeToPictures,
                5 => CaptureBase.OutputPath.RelativeToVideos,
                6 => CaptureBase.OutputPath.PhotoLibrary,
                0 => CaptureBase.OutputPath.RelativeToProject,
                7 => CaptureBase.OutputPath.RelativeToTemporaryCachePath,
                _ => CaptureBase.OutputPath.RelativeToProject
            };
        }

        /// <summary>
        /// Indexes 0 to 5 map in order to Original, Half, Quarter, Eighth, Sixteenth and Custom.
        /// Anything else, such as -1 or 6, gives Original.
        /// </summary>
        public static CaptureBase.DownScale GetDownScaleFromIndex(int index)
        {
            CaptureBase.DownScale downScale = CaptureBase.DownScale.Original;
            
            switch (index)
            {
                case 0:
                    downScale = CaptureBase.DownScale.Original;
                    break;
                case 1:
                    downScale = CaptureBase.DownScale.Half;
                    break;
                case 2:
                    downScale = CaptureBase.DownScale.Quarter;
                    break;
                case 3:
                    downScale = CaptureBase.DownScale.Eighth;
                    break;
                case 4:
                    downScale = CaptureBase.DownScale.Sixteenth;
                    break;
                case 5:
                    downScale = CaptureBase.DownScale.Custom;
                    break;
                default:
                    downScale = CaptureBase.DownScale.Original;
                    break;
            }

            return downScale;
        }

        /// <summary>
        /// Stop and save the current capture.
        /// </summary>
        public static void StopCapture()
        {
            // Each CaptureBase read resolves again through CaptureType, so a mode switch between
            // start and stop points these calls at the other component. Stopping while idle does
            // nothing.
            if (!CaptureBase)
                return;

            if (CaptureBase.IsCapturing())
            {
                CaptureBase.StopCapture();
            }
        }

        /// <summary>
        /// Forwards to the component CaptureType selects. Reading CaptureBase adds that component
        /// if it is missing.
        /// </summary>
        public static bool IsCapturing()
        {
            return CaptureBase.IsCapturing();
        }

        public static bool IsPaused()
        {
            return CaptureBase.IsPaused();
        }

        public static void PauseCapture()
        {
            if (!CaptureBase)
                return;

            // Pausing happens only while capturing and not already paused, so repeated calls do
            // nothing.
            if (CaptureBase.IsCapturing() && !CaptureBase.IsPaused())
            {
                CaptureBase.PauseCapture();
            }
        }

        public static void ResumeCapture()
        {
            if (!CaptureBase)
                return;

            // Resuming happens only while paused.
            if (CaptureBase.IsPaused())
            {
                CaptureBase.ResumeCapture();
            }
        }

        /// <summary>
        /// Get the directory of the last recorded file 
        /// </summary>
        /// <returns>Directory of the last recorded file, otherwise null</returns>
        public static string GetLastRecordingDir()
        {
            // LastFilePath comes from the currently selected component, so after a CaptureType
            // switch it reflects that component's last file. Path.GetDirectoryName gives null for
            // a null path.
            var lastRecordedFilePath = CaptureBase.LastFilePath;
            return Path.GetDirectoryName(lastRecordedFilePath);
        }

        /// <summary>
        /// Get the path to the output folder as currently resolved for recording
        /// </summary>
        public static string GetResolvedRecordingPath()
        {
            // Uses the absolute folder when the index selects Absolute, otherwise the relative one.
            CaptureBase.OutputPath outputPath = ParseOutputPath(OutputFolderIndex);
            // Uses the same index mapping and folder choice as ConfigureCapture, so it reflects
            // the folder settings the next StartCapture passes on.
            return CaptureBase.GenerateFolderPath(
                    outputPath, outputPath == CaptureBase.OutputPath.Absolute ? OutputFolderAbsolute : OutputFolderRelative);
        }


        /// <summary>
        /// Get the full path of the last recorded file
        /// </summary>
        /// <returns>Full path of the last recoded file, otherwise null</returns>
        public static string GetLastRecordingPath()
        {
            return CaptureBase.LastFilePath;
        }

        public static string GetLastRecordingName()
        {
            
            // Example: a last path of recordings/clip_01.mp4 gives clip_01.
            return Path.GetFileNameWithoutExtension(CaptureBase.LastFilePath);
        }
    }
}
