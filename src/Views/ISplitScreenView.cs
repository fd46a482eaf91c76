using Dravinor.ViewModels;

namespace Dravinor.Views
{
    /// <summary>
    /// The view of one pane of the split screen, bound to the splitscreen view model it shows.
    /// </summary>
    public interface ISplitScreenView
    {
        SplitscreenViewModel SplitscreenSetting { get; set; }
    }
}
