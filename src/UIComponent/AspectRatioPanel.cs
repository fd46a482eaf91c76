using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// A panel that fills its parent and keeps its content area at a given aspect ratio by padding
    /// the sides (pillarbox) or the top and bottom (letterbox). The content rect is then the area
    /// the image covers, so pointer positions can be normalised against it. With no ratio set (either
    /// side 0) the content fills the whole panel.
    /// </summary>
    [UxmlElement]
    public partial class AspectRatioPanel : VisualElement
    {
        private const string USS_CLASS_NAME = "aspect-ratio-panel";

        private float aspectRatioX;
        private float aspectRatioY;

        [UxmlAttribute]
        public float AspectRatioX
        {
            get => aspectRatioX;
            set
            {
                aspectRatioX = value;
                FitToParent();
            }
        }

        [UxmlAttribute]
        public float AspectRatioY
        {
            get => aspectRatioY;
            set
            {
                aspectRatioY = value;
                FitToParent();
            }
        }

        public AspectRatioPanel()
        {
            AddToClassList(USS_CLASS_NAME);
            RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
            RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
        }

        private void OnAttachToPanel(AttachToPanelEvent evt)
        {
            parent?.RegisterCallback<GeometryChangedEvent>(OnParentGeometryChanged);
            FitToParent();
        }

        private void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            parent?.UnregisterCallback<GeometryChangedEvent>(OnParentGeometryChanged);
        }

        private void OnParentGeometryChanged(GeometryChangedEvent evt)
        {
            FitToParent();
        }

        private void FitToParent()
        {
            if (parent == null || aspectRatioX <= 0f || aspectRatioY <= 0f)
                return;

            float parentWidth = parent.resolvedStyle.width;
            float parentHeight = parent.resolvedStyle.height;
            if (float.IsNaN(parentWidth) || float.IsNaN(parentHeight) || parentWidth <= 0f || parentHeight <= 0f)
                return;

            float ratio = aspectRatioX / aspectRatioY;
            float targetWidth = parentHeight * ratio;
            float targetHeight = parentWidth / ratio;

            if (targetWidth < parentWidth)
            {
                // Parent is wider than the ratio: pad left and right.
                float padding = Mathf.Max(0f, (parentWidth - targetWidth) / 2f);
                style.paddingLeft = padding;
                style.paddingRight = padding;
                style.paddingTop = 0;
                style.paddingBottom = 0;
            }
            else
            {
                // Parent is taller than the ratio: pad top and bottom.
                float padding = Mathf.Max(0f, (parentHeight - targetHeight) / 2f);
                style.paddingLeft = 0;
                style.paddingRight = 0;
                style.paddingTop = padding;
                style.paddingBottom = padding;
            }
        }
    }
}
