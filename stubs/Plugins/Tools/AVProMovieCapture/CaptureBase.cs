// Stand-in for RenderHeads AVProMovieCapture CaptureBase (capture state, output path, resolutions; at stop writes a placeholder MP4 and reports it).
using System;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public abstract class CaptureBase : MonoBehaviour
    {
        public enum DownScale { Original = 1, Half = 2, Quarter = 4, Eighth = 8, Sixteenth = 16, Custom = 100 }

        public enum OutputPath
        {
            RelativeToProject, RelativeToPeristentData, Absolute, RelativeToDesktop, RelativeToPictures, RelativeToVideos,
            PhotoLibrary, RelativeToTemporaryCachePath
        }

        /// <summary>Camera render size presets, in the order the settings dropdown lists them; Original keeps the camera's size.</summary>
        public enum Resolution
        {
            POW2_8192x8192, POW2_8192x4096, POW2_4096x4096, POW2_4096x2048, POW2_2048x4096, UHD_3840x2160, UHD_3840x2048,
            UHD_3840x1920, UHD_2560x1440, POW2_2048x2048, POW2_2048x1024, HD_1920x1080, HD_1280x720, SD_1024x768, SD_800x600,
            SD_800x450, SD_640x480, SD_640x360, SD_320x240, Original, Custom
        }

        public string[] VideoCodecPriorityWindows { get; set; } = Array.Empty<string>();
        public string[] VideoCodecPriorityMacOS { get; set; } = Array.Empty<string>();
        public string[] AudioCodecPriorityWindows { get; set; } = Array.Empty<string>();
        public string[] AudioCodecPriorityMacOS { get; set; } = Array.Empty<string>();
        public float FrameRate { get; set; } = 30f;
        public int TimelapseScale { get; set; } = 1;
        public DownScale ResolutionDownScale { get; set; } = DownScale.Original;
        public Vector2 ResolutionDownscaleCustom { get; set; } = new Vector2(1024, 1024);
        public float StartDelaySeconds { get; set; }
        public string FilenamePrefix { get; set; } = "MovieCapture";
        public bool AppendFilenameTimestamp { get; set; } = true;
        public bool AllowManualFileExtension { get; set; }
        public string FilenameExtension { get; set; } = "mp4";
        public OutputPath OutputFolder { get; set; } = OutputPath.RelativeToProject;
        public string OutputFolderPath { get; set; } = "Captures";
        public int NativeForceVideoCodecIndex { get; set; } = -1;
        public int NativeForceAudioCodecIndex { get; set; } = -1;
        public int ForceAudioInputDeviceIndex { get; set; } = -1;
        public AudioCaptureSource AudioCaptureSource { get; set; } = AudioCaptureSource.None;

        /// <summary>Full path of the file the last capture wrote (or is writing); null before the first capture.</summary>
        public string LastFilePath { get; private set; }
        public Action<FileWritingHandler> BeginFinalFileWritingAction { get; set; }
        public Action<FileWritingHandler> CompletedFileWritingAction { get; set; }

        public Codec SelectedVideoCodec { get; private set; }
        public Codec SelectedAudioCodec { get; private set; }
        public Device SelectedAudioInputDevice { get; private set; }

        bool m_Capturing, m_Paused, m_Queued;
        float m_QueuedAt, m_SegmentStart, m_Recorded;
        FileWritingHandler m_Completed;

        public bool IsCapturing() => m_Capturing;
        public bool IsPaused() => m_Capturing && m_Paused;

        /// <summary>
        /// The codec priority lists are ignored here: the codec with the forced index wins, else
        /// the first one listed. AVPro Movie Capture instead falls back through the
        /// VideoCodecPriority and AudioCodecPriority lists for the platform.
        /// </summary>
        public Codec SelectVideoCodec() => SelectedVideoCodec = Pick(CodecManager.VideoCodecs, NativeForceVideoCodecIndex);
        public Codec SelectAudioCodec() => SelectedAudioCodec = Pick(CodecManager.AudioCodecs, NativeForceAudioCodecIndex);
        public Device SelectAudioInputDevice()
        {
            SelectedAudioInputDevice = null;
            foreach (var d in DeviceManager.AudioInputDevices)
                if (SelectedAudioInputDevice == null || d.Index == ForceAudioInputDeviceIndex) SelectedAudioInputDevice = d;
            return SelectedAudioInputDevice;
        }

        static Codec Pick(CodecList codecs, int forcedIndex)
        {
            Codec first = null;
            foreach (var c in codecs) { if (c.Index == forcedIndex) return c; first ??= c; }
            return first;
        }

        /// <summary>Starts the capture after StartDelaySeconds (at once when there is no delay).</summary>
        public void QueueStartCapture()
        {
            if (m_Capturing) return;
            if (StartDelaySeconds <= 0f) { StartCapture(); return; }
            m_Queued = true;
            m_QueuedAt = Time.unscaledTime;
        }

        public bool StartCapture()
        {
            if (m_Capturing) return false;
            m_Queued = false;
            string folder = GenerateFolderPath(OutputFolder, OutputFolderPath);
            Directory.CreateDirectory(folder);
            string ext = AllowManualFileExtension && !string.IsNullOrWhiteSpace(FilenameExtension) ? FilenameExtension.Trim().TrimStart('.') : "mp4";
            string stamp = AppendFilenameTimestamp ? "-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") : "";
            LastFilePath = Path.Combine(folder, FilenamePrefix + stamp + "." + ext);
            m_Capturing = true;
            m_Paused = false;
            m_Recorded = 0f;
            m_SegmentStart = Time.unscaledTime;
            return true;
        }

        public void PauseCapture()
        {
            if (!m_Capturing || m_Paused) return;
            m_Recorded += Time.unscaledTime - m_SegmentStart;
            m_Paused = true;
        }

        public void ResumeCapture()
        {
            if (!m_Capturing || !m_Paused) return;
            m_SegmentStart = Time.unscaledTime;
            m_Paused = false;
        }

        /// <summary>Ends the capture and writes the file; CompletedFileWritingAction follows on the next frame.</summary>
        public void StopCapture()
        {
            m_Queued = false;
            if (!m_Capturing) return;
            if (!m_Paused) m_Recorded += Time.unscaledTime - m_SegmentStart;
            m_Capturing = false;
            m_Paused = false;
            var handler = new FileWritingHandler(LastFilePath);
            BeginFinalFileWritingAction?.Invoke(handler);
            var size = OutputSize();
            Directory.CreateDirectory(Path.GetDirectoryName(LastFilePath));
            // Writes an MP4 whose single video track holds no samples, only the unpaused recorded
            // time and OutputSize. No frames are encoded, unlike AVPro Movie Capture, which
            // encodes the captured frames into the file.
            File.WriteAllBytes(LastFilePath, Mp4Placeholder.Build(m_Recorded, (int)size.x, (int)size.y));
            m_Completed = handler;
        }

        /// <summary>The size of the frames the capture would record.</summary>
        protected abstract Vector2 OutputSize();

        protected virtual void Update()
        {
            if (m_Queued && Time.unscaledTime - m_QueuedAt >= StartDelaySeconds) StartCapture();
            if (m_Completed != null)
            {
                var handler = m_Completed;
                m_Completed = null;
                CompletedFileWritingAction?.Invoke(handler);
            }
        }

        public static string GenerateFolderPath(OutputPath outputPathType, string path)
        {
            path ??= "";
            // PhotoLibrary maps to the user's Pictures folder here, unlike AVPro Movie Capture,
            // which on iOS saves to the device's photo library.
            string root = outputPathType switch
            {
                OutputPath.Absolute => "",
                OutputPath.RelativeToPeristentData => Application.persistentDataPath,
                OutputPath.RelativeToTemporaryCachePath => Application.temporaryCachePath,
                OutputPath.RelativeToDesktop => Special(Environment.SpecialFolder.DesktopDirectory, "Desktop"),
                OutputPath.RelativeToPictures => Special(Environment.SpecialFolder.MyPictures, "Pictures"),
                OutputPath.RelativeToVideos => Special(Environment.SpecialFolder.MyVideos, "Videos"),
                OutputPath.PhotoLibrary => Special(Environment.SpecialFolder.MyPictures, "Pictures"),
                _ => Application.dataPath,
            };
            return Path.GetFullPath(root.Length == 0 ? path : Path.Combine(root, path));
        }

        static string Special(Environment.SpecialFolder folder, string fallback)
        {
            string p = Environment.GetFolderPath(folder);
            return string.IsNullOrEmpty(p) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), fallback) : p;
        }

        public static Vector2 GetRecordingResolution(int width, int height, DownScale downscale, Vector2 maxVideoSize)
        {
            if (downscale == DownScale.Custom) return new Vector2(Mathf.Max(1, (int)maxVideoSize.x), Mathf.Max(1, (int)maxVideoSize.y));
            int d = (int)downscale;
            return new Vector2(Mathf.Max(1, width / d), Mathf.Max(1, height / d));
        }

        /// <summary>Sets width and height to a preset's size; Original and Custom leave them as they are.</summary>
        public static void GetResolution(Resolution res, ref int width, ref int height)
        {
            if (res == Resolution.Original || res == Resolution.Custom) return;
            var size = res.ToString();
            var wh = size.Substring(size.IndexOf('_') + 1).Split('x');
            width = int.Parse(wh[0]);
            height = int.Parse(wh[1]);
        }
    }
}
