using Dravinor.Models;

namespace Dravinor.ViewModels
{
    /// <summary>
    /// A view model that loads scene objects of its own (an asset, a pane, a label) and unloads them.
    /// </summary>
    public interface ILoadableViewModel
    {
        LoadStatus AssetLoadStatus { get; }
        bool IsLoaded { get; }
        bool IsLoading { get; }
        void Load();
        void Unload();
    }
}
