using System;
using Dravinor.ViewModels;

namespace Dravinor.Controllers
{
    /// <summary>
    /// A controller that loads one asset into a pane and reports its loading progress (0..1) and
    /// when it has loaded.
    /// </summary>
    public interface IAssetController
    {
        event Action<AssetViewModel> EvtOnAssetLoaded;
        event Action<float> EvtOnAssetLoadingProgress;
    }
}
