using System;

namespace Dravinor.Data
{
    /// <summary>
    /// The subtypes of all asset types as one set of flags, so a filter can hold several at once.
    /// Each asset model's own subtype enum maps onto it (AssetViewModel.GetAssetSubTypeFlagFromAsset).
    /// </summary>
    [Flags]
    public enum AssetSubType
    {
        None = 0,
        Photogrammetry = 1,
        Sculpted = 1 << 1,
        Segmented = 1 << 2,
        Video = 1 << 3,
        Image = 1 << 4,
        Audio = 1 << 5,
        Text = 1 << 6,
        AssetRecording = 1 << 7,
        CT = 1 << 8,
        MRI = 1 << 9,
        Echo = 1 << 10
    }
}
