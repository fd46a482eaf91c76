// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform with a 2D layout rectangle (values only).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// The rect here comes only from pivot and sizeDelta. Unity also adds the parent's size
        /// scaled by anchorMax minus anchorMin, so stretched anchors give a different rect.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        internal void CopyFrom(RectTransform o)
        {
            anchorMin = o.anchorMin; anchorMax = o.anchorMax; anchoredPosition = o.anchoredPosition; sizeDelta = o.sizeDelta; pivot = o.pivot;
        }
    }
}
