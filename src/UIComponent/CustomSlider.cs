/*
 * A float slider that adds an optional value bubble to its drag handle. The bubble is hidden by a
 * USS class between drags. Mouse capture and release on the slider show and hide it, and each
 * value change writes the new number into its label. ShowBubble separately controls whether the
 * bubble is displayed at all.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal class CustomSlider : Slider
    {
        /// <summary>
        /// Instance fields built from the static ussClassName, which is already set before any
        /// instance is created.
        /// </summary>
        public readonly string bubbleClassName = $"{ussClassName}__bubble";
        public readonly string bubbleHiddenClassName = $"{ussClassName}__bubble--hidden";
        public readonly string bubbleLabelClassName = $"{ussClassName}__bubble-label";
        public static readonly string ussClassName = "custom-slider";

        private readonly VisualElement tracker;
        private readonly VisualElement dragger;
        private readonly VisualElement bubble;
        private readonly Label bubbleLabel;
        [UxmlAttribute]
        public bool ShowBubble {
            get => showBubble;
            set {
                if (showBubble != value) {
                    if (value)
                        bubble.Show();
                    else
                        bubble.Hide();
                    showBubble = value;
                }
            }
        }
        private bool showBubble;

        public enum Variants {
            Default,
        }
        /// <summary>
        /// Default range is 0 to 10 with no label text.
        /// </summary>
        public CustomSlider() : this(null, 0.0f, 10.0f) {
        }
        public CustomSlider(string label, float start = 0.0f, float end = 10.0f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0.0f)
            : base(label, start, end, direction, pageSize) {
            AddToClassList(ussClassName);
            // Finds the tracker and dragger elements that the base slider builds, using their
            // standard USS classes.
            tracker = this.Q(className: BaseSlider<float>.trackerUssClassName);
            dragger = this.Q(className: BaseSlider<float>.draggerUssClassName);
            // bubble
            bubble = new VisualElement {
                pickingMode = PickingMode.Ignore
            };
            bubble.AddToClassList(bubbleClassName);
            bubble.AddToClassList(bubbleHiddenClassName);
            bubbleLabel = new Label();
            bubbleLabel.AddToClassList(bubbleLabelClassName);
            bubble.Add(bubbleLabel);
            // As a child of the dragger, the bubble moves with the handle.
            dragger.Add(bubble);
        }
        protected override void HandleEventBubbleUp(EventBase evt) {
            // The base slider handles the event first, so the value is already updated by the time
            // the bubble is refreshed.
            base.HandleEventBubbleUp(evt);
            if (evt.eventTypeId == MouseCaptureEvent.TypeId()) {
                if (bubble != null && showBubble) {
                    bubble.RemoveFromClassList(bubbleHiddenClassName);
                }
            }
            else if (evt.eventTypeId == MouseCaptureOutEvent.TypeId()) {
                if (bubble != null && showBubble) {
                    bubble.AddToClassList(bubbleHiddenClassName);
                }
            }
            else if (evt.eventTypeId == ChangeEvent<float>.TypeId()) {
                // The text updates only while ShowBubble is true, so turning ShowBubble on leaves
                // the old text until the next value change.
                if (bubble != null && showBubble) {
                    bubbleLabel.text = ((ChangeEvent<float>)evt).newValue.ToString();
                }
            }
        }
    }
}
