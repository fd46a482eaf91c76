using System;

namespace Dravinor.Views
{
    /// <summary>
    /// A section of the details panel that belongs to a tab of the sub-sidebar. Hovering the section
    /// soft-highlights its tab and clicking it selects the tab; the argument is the tab's name suffix
    /// (e.g. "label-tab").
    /// </summary>
    public interface IAssetSettingView
    {
        event Action<bool, string> EvtToggleSubSidebarTabSoftHighlight;
        event Action<string> EvtSelectSubSidebarTab;
    }
}
