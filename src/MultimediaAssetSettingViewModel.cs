using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;

namespace Dravinor
{
    /// <summary>
    /// Multimedia Asset (e.g. Image) Settings View Model
    /// </summary>
    /// <seealso cref="Dravinor.ViewModels.AssetSettingViewModel" />
    public class MultimediaAssetSettingViewModel : AssetSettingViewModel
    {
        /// <summary>
        /// The type of this AssetSettingViewModel
        /// </summary>
        public override AssetType Type { get; } = AssetType.Multimedia;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultimediaAssetSettingViewModel"/> class.
        /// </summary>
        /// <param name="assetSetting">The asset setting.</param>
        public MultimediaAssetSettingViewModel(AssetSettingModel assetSetting) : base(assetSetting)
        { }
    }
} // namespace "Dravinor"
