using System.Collections.Generic;

namespace Dravinor.Data
{

    /// <summary>
    /// Defines the asset type corresponding to a project asset (file).
    /// </summary>
    public enum AssetType
    {
        None = 0,
        Volumetric = 1,
        Surface = 1 << 1,
        Multimedia = 1 << 2,
        /// <summary>
        /// Not a type of its own: a filter flag for projects whose asset settings carry labels.
        /// </summary>
        Labelled = 1 << 3
    }

    public static class AssetTypeExtensions
    {

        /// <summary>
        /// Counts the set bits, e.g. Volumetric|Multimedia (5, binary 101) gives 2.
        /// </summary>
        public static int CountTypes(this AssetType assetTypeFlag)
        {
            var result = 0;
            for (var value = (int)assetTypeFlag; value != 0; value >>= 1)
            {
                result += value & 1;
            }
            return result;
        }

        /// <summary>
        /// A null or empty sequence gives None.
        /// </summary>
        public static AssetType UnionAssetTypes(this IEnumerable<AssetType> assetTypeFlags)
        {
            if (assetTypeFlags == null)
            {
                return AssetType.None;
            }
            AssetType result = AssetType.None;
            foreach (var assetType in assetTypeFlags)
            {
                result |= assetType;
            }
            return result;
        }

        public static string StringId(this AssetType assetType)
        {
            // Combined flags and None map to an empty string.
            return assetType switch
            {
                AssetType.Volumetric => "image",
                AssetType.Surface => "surface",
                AssetType.Multimedia => "multimedia",
                _ => "",
            };
        }
    }
}
