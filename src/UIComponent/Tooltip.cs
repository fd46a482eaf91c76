using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// One floating tooltip shared by the scene (see UiManager.Tooltip). It shows the tooltip text
    /// of the element under the mouse just below that element. A text of the form "Title|Text" shows
    /// a title line and a text line; either part may be empty.
    /// </summary>
    public class Tooltip : VisualElement
    {
        public static readonly string UssClassName = "tooltip";
        private static readonly string titleUssClassName = UssClassName + "__title";
        private static readonly string textUssClassName = UssClassName + "__text";

        private const char TITLE_SEPARATOR = '|';
        private const float TARGET_OFFSET = 4f;

        private readonly Label titleLabel;
        private readonly Label textLabel;

        /// <summary>
        /// The element the tooltip is shown for, or null while it is closed.
        /// </summary>
        public VisualElement Target { get; private set; }

        public Tooltip()
        {
            AddToClassList(UssClassName);
            // The tooltip never takes the pointer, so it cannot cause the mouse to leave its
            // target.
            pickingMode = PickingMode.Ignore;
            style.position = Position.Absolute;

            titleLabel = new Label { pickingMode = PickingMode.Ignore };
            titleLabel.AddToClassList(titleUssClassName);
            textLabel = new Label { pickingMode = PickingMode.Ignore };
            textLabel.AddToClassList(textUssClassName);

            Add(titleLabel);
            Add(textLabel);

            this.Hide();
        }

        /// <summary>
        /// Shows the tooltip text of <paramref name="target"/> below it. A target without text
        /// closes the tooltip instead.
        /// </summary>
        public void Show(VisualElement target)
        {
            if (target == null || string.IsNullOrEmpty(target.tooltip))
            {
                Close();
                return;
            }

            Target = target;
            string text = target.tooltip;
            int separatorIndex = text.IndexOf(TITLE_SEPARATOR);
            string title = separatorIndex < 0 ? text : text.Substring(0, separatorIndex);
            string body = separatorIndex < 0 ? string.Empty : text.Substring(separatorIndex + 1);

            titleLabel.text = title;
            titleLabel.SetVisible(!string.IsNullOrEmpty(title));
            textLabel.text = body;
            textLabel.SetVisible(!string.IsNullOrEmpty(body));

            // The tooltip lives at the root of the panel, so the target's world bounds are in its
            // coordinates.
            Rect bounds = target.worldBound;
            style.left = bounds.xMin;
            style.top = bounds.yMax + TARGET_OFFSET;

            this.Show();
            BringToFront();
        }

        public void Close()
        {
            Target = null;
            this.Hide();
        }
    }
}
