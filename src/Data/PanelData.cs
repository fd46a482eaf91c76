/*
 * Describes one panel's split-view layout and compares panels by value: Equals and GetHashCode use
 * all five properties, while the == and != operators leave PanelId out.
 */
using UnityEngine.UIElements;
using Dravinor.Base;
using Newtonsoft.Json;

namespace Dravinor.Data
{
    public struct PanelData
    {
        [JsonProperty]
        public string PanelId { get; set; }
        [JsonProperty]
        public TwoPaneSplitViewOrientation SplitViewOrientation { get; }
        [JsonProperty]
        public int Dimension { get; set; }
        [JsonProperty]
        public int FixPaneIndex { get; }
        [JsonProperty]
        public bool IsPositionedLeft { get; }

        /// <summary>
        /// Compares only layout fields, so two panels with different PanelId values but the same
        /// layout are equal under == yet not under Equals.
        /// </summary>
        public static bool operator == (PanelData left, PanelData right) =>
            (left.Dimension == right.Dimension && 
            left.SplitViewOrientation == right.SplitViewOrientation &&
            left.FixPaneIndex == right.FixPaneIndex &&
            left.IsPositionedLeft == right.IsPositionedLeft);

        public static bool operator != (PanelData left, PanelData right) =>
            !(left == right);

        public override bool Equals(object obj)
        {
            if (obj is PanelData)
            {
                var other = (PanelData)obj;
                return PanelId == other.PanelId &&
                    SplitViewOrientation == other.SplitViewOrientation &&
                    Dimension == other.Dimension &&
                    FixPaneIndex == other.FixPaneIndex &&
                    IsPositionedLeft == other.IsPositionedLeft;
            }
            return false;
        }

        /// <summary>
        /// Combines the same five properties that Equals checks, so values Equals treats as equal
        /// hash alike.
        /// </summary>
        public override int GetHashCode() => System.HashCode.Combine(
            PanelId, 
            SplitViewOrientation, 
            Dimension, 
            FixPaneIndex, 
            IsPositionedLeft);

        /// <summary>
        /// Getter-only properties are set only here, which is how Newtonsoft fills them when
        /// reading JSON; default(PanelData) skips these defaults and has a null PanelId.
        /// </summary>
        [JsonConstructor]
        public PanelData(string panelId = "0", TwoPaneSplitViewOrientation splitViewOrientation =
            TwoPaneSplitViewOrientation.Horizontal, int dimension = 0, int fixPaneIndex = 0, bool isPositionedLeft = true)
        {
            PanelId = panelId;
            SplitViewOrientation = splitViewOrientation;
            Dimension = dimension;
            FixPaneIndex = fixPaneIndex;
            IsPositionedLeft = isPositionedLeft;
        }
    }
}
