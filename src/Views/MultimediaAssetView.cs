/*
 * Drives a media player overlay made of paired buttons (play/pause, mute/sound, loop/no-loop), a
 * progress slider and a timecode label. Each paired button hides itself, shows its partner, and
 * raises an event for the controller. Display decides from the view model's sub type whether the
 * overlay may appear, and ToggleButtonGroupVisibility checks that flag. UpdateVideoPlayerProgress
 * pushes the playback position and time. The slider value is not written while the shared
 * VideoSliderManipulator reports the pointer held down, so a drag in progress is not overwritten.
 */
using System;
using Dravinor.Models;
using Dravinor.ViewModels;
using static Misc.Utils;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
  public class MultimediaAssetView : View
  {
    const string PLAY_BUTTON = "Button_Play";
    const string PAUSE_BUTON = "Button_Pause";
    const string MUTE_BUTTON = "Button_Mute";
    const string SOUND_BUTTON = "Button_Sound";
    const string LOOP_BUTTON = "Button_Loop";
    const string NO_LOOP_BUTTON = "Button_NoLoop";
    const string SLIDER_AREA = "SliderArea";
    const string PROGRESS_SLIDER = "Slider_Progress";
    const string BUTTON_CONTROL = "Button_Controls";
    const string TIME_CODE = "TimeCode";

    public event Action EvtPlayButtonClicked = delegate { };
    public event Action EvtPauseButtonClicked = delegate { };
    public event Action<bool> EvtMuteButtonToggled = delegate { };
    public event Action<bool> EvtLoopButtonToggled = delegate { };

    Button playButton;
    Button pauseButton;
    Button muteButton;
    Button soundButton;
    Button loopButton;
    Button noLoopButton;
    VisualElement sliderArea;
    Slider progressSlider;
    VisualElement buttonControlGroup;
    Label timecodeLabel;

    /// <summary>
    /// Display sets this to true for Video, AssetRecording and ProjectRecording sub types and to
    /// false for any other.
    /// </summary>
    public bool DoesShowVideoOverlay { get; set; }

    /// <summary>
    /// A single instance is created with the view and attached to the slider in Init. SetProgress
    /// asks it whether a drag is in progress.
    /// </summary>
    public VideoSliderManipulator VideoSliderManipulator { get; } = new VideoSliderManipulator();


    public MultimediaAssetView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
    {
    }

    protected override void Init()
    {
      // With picking ignored on the root, pointer events over empty parts of the overlay reach
      // whatever lies beneath. Child controls keep their own picking mode.
      RootVisualElement.pickingMode = PickingMode.Ignore;
      playButton = RootVisualElement.Q<Button>(PLAY_BUTTON);
      pauseButton = RootVisualElement.Q<Button>(PAUSE_BUTON);
      muteButton = RootVisualElement.Q<Button>(MUTE_BUTTON);
      soundButton = RootVisualElement.Q<Button>(SOUND_BUTTON);
      loopButton = RootVisualElement.Q<Button>(LOOP_BUTTON);
      noLoopButton = RootVisualElement.Q<Button>(NO_LOOP_BUTTON);
      sliderArea = RootVisualElement.Q<VisualElement>(SLIDER_AREA);
      progressSlider = RootVisualElement.Q<Slider>(PROGRESS_SLIDER);
      buttonControlGroup = RootVisualElement.Q<VisualElement>(BUTTON_CONTROL);
      timecodeLabel = RootVisualElement.Q<Label>(TIME_CODE);

      // The control group stays hidden until DisplayVideoPlayer shows it or
      // ToggleButtonGroupVisibility allows it.
      buttonControlGroup.Hide();
      
      progressSlider.AddManipulator(VideoSliderManipulator);
    }

    protected override void RegisterCallbacks()
    {
      // Registered in the trickle-down phase, so the manipulator learns of the press before the
      // slider inside this area handles it.
      sliderArea.RegisterCallback<PointerDownEvent>(SliderPointerDown, TrickleDown.TrickleDown);
      playButton.clicked += OnButtonPlayClicked;
      pauseButton.clicked += OnButtonPauseClicked;
      muteButton.clicked += OnMuteButtonClicked;
      soundButton.clicked += OnSoundButtonClicked;
      loopButton.clicked += OnLoopButtonClicked;
      // The no-loop handler is registered only when that element exists in the tree.
      if(noLoopButton != null)
        noLoopButton.clicked += OnNoLoopButtonClicked;
    }

    public void ToggleButtonGroupVisibility(bool visibility)
    {
      // This does nothing unless Display marked the asset as one that shows the video overlay.
      if (DoesShowVideoOverlay)
        buttonControlGroup.SetVisible(visibility);
    }

    public void DisplayImagePlayer()
    {
      playButton.Hide();
      pauseButton.Hide();
      muteButton.Hide();
      soundButton.Hide();
      loopButton.Hide();
      noLoopButton.Hide();
      buttonControlGroup.Hide();
      timecodeLabel.Hide();
      progressSlider.Hide();
    }

    /// <summary>
    /// Only the group and the slider are shown again. Buttons and the timecode label hidden by
    /// DisplayImagePlayer stay hidden.
    /// </summary>
    public void DisplayVideoPlayer()
    {
      buttonControlGroup.Show();
      progressSlider.Show();
    }

    void OnButtonPlayClicked()
    {
      DisplayPlayButton(true);
      EvtPlayButtonClicked();
    }

    void OnButtonPauseClicked()
    {
      DisplayPlayButton(false);
      EvtPauseButtonClicked();
    }

    void OnMuteButtonClicked()
    {
      DisplayMuteButton(true);
      EvtMuteButtonToggled(true);
    }

    void OnSoundButtonClicked()
    {
      DisplayMuteButton(false);
      EvtMuteButtonToggled(false);
    }

    /// <summary>
    /// With true, the sound button is shown and the mute button hidden. False does the reverse.
    /// </summary>
    void DisplayMuteButton(bool isMuted)
    {
      // This function displays mute button when not muted, and vice versa
      if (isMuted)
      {
        soundButton.Show();
        muteButton.Hide();
      }
      else
      {
        soundButton.Hide();
        muteButton.Show();
      }
    }

    /// <summary>
    /// With true, the no-loop button is shown in place of the loop button.
    /// </summary>
    public void DisplayLoopButton(bool isLooping)
    {
      if (isLooping)
      {
        loopButton.Hide();
        noLoopButton.Show();
      }
      else
      {
        loopButton.Show();
        noLoopButton.Hide();
      }
    }

    public void DisplayPlayButton(bool isPlaying)
    {
      if (isPlaying)
      {
        playButton.Hide();
        pauseButton.Show();
      }
      else
      {
        playButton.Show();
        pauseButton.Hide();
      }
    }

    void OnLoopButtonClicked()
    {
      // A click on the loop button shows the no-loop button and raises the event with false. The
      // no-loop button shows the loop button and raises true.
      DisplayLoopButton(true);
      EvtLoopButtonToggled(false);
    }

    void OnNoLoopButtonClicked()
    {
      DisplayLoopButton(false);
      EvtLoopButtonToggled(true);
    }

    void SliderPointerDown(PointerDownEvent evt)
    {
      VideoSliderManipulator.PointerDown();
    }

    void SetProgress(float progressPercentage)
    {
      // While the pointer is held on the slider, playback updates are dropped so the handle stays
      // under the user's drag.
      if (VideoSliderManipulator.IsSliderPointerDown())
        return;

      progressSlider.value = progressPercentage;
    }

    void SetTimeCode(string timeCode)
    {
      timecodeLabel.text = timeCode;
    }

    public void UpdateVideoPlayerProgress(float progressNormalized, double currentVideoTime)
    {
      SetProgress(progressNormalized);
      // Video.FormatTimer comes from the static import of Misc.Utils and turns the time value into
      // the label text.
      SetTimeCode(Video.FormatTimer(currentVideoTime));
    }

    public override void Display(in object obj)
    {
      if(obj is not MultimediaAssetViewModel viewModel) return;

      DoesShowVideoOverlay = viewModel.SubType switch
      {
        MultimediaAssetModel.AssetSubType.Video => true,
        MultimediaAssetModel.AssetSubType.AssetRecording => true,
        MultimediaAssetModel.AssetSubType.ProjectRecording => true,
        _ => false
      };
    }
  }
}
