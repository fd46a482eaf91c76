using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// Circular progress indicator drawn with Painter2D. Below 100 percent the arc never closes, so
    /// a gap stays visible until completion.
    /// </summary>
    public class RadialProgress : VisualElement
    {
        public static readonly string ussClassName = "radial-progress";
        public static readonly string ussLabelClassName = "radial-progress__label";

        private static CustomStyleProperty<Color> customTrackColor = new CustomStyleProperty<Color>("--track-color");
        private static CustomStyleProperty<Color> customProgressColor = new CustomStyleProperty<Color>("--progress-color");

        public float Progress { get; private set; }

        Color trackColor = Color.white;
        Color progressColor = Color.red;
        Label label;
        IVisualElementScheduledItem scheduledItem;

        /// <summary>
        /// Progress below 100 sweeps at most this many degrees. For example, 50 percent draws a
        /// 167.5 degree arc.
        /// </summary>
        const float MAX_ANGLE_PRE_COMPLETION = 335f;
        const float MIN_SIZE_OF_BIG_JUMP = 2f;
        const float ERROR_TOLLERANCE = 0.01f;

        /// <summary>
        /// Initialized <see cref="RadialProgress"/> value
        /// </summary>
        public RadialProgress()
        {
            label = new Label();
            label.AddToClassList(ussLabelClassName);
            Add(label);

            AddToClassList(ussClassName);
            generateVisualContent += GenerateVisualContent;

            Progress = 0f;
        }
        /// <summary>
        /// Update <see cref="RadialProgress"/> UI based on new progress value.
        /// </summary>
        /// <param name="percent">Percentage value of progress</param>
        /// <param name="inMiliseconds">Time it takes to reach the given value from current value.</param>
        public void UpdateProgress(float percent, long inMiliseconds = 0)
        {
            // Cancel previous animation as the current target value takes precedence
            if (scheduledItem != null)
            {
                // A running animation stops here before the duplicate check below. Repeating the
                // current target therefore still halts any animation in flight.
                scheduledItem.Pause();
                scheduledItem = null;
            }

            // Don't run in case of duplicant value
            if (Math.Abs(percent - Progress) < ERROR_TOLLERANCE)
            {
                return;
            }

            // Only forward jumps of at least 2 points with a duration of at least 100 ms are
            // animated. Backward moves, small steps and short durations are applied immediately.
            if (inMiliseconds < 100 || percent - Progress < MIN_SIZE_OF_BIG_JUMP)
            {
                Progress = percent;
                label.text = string.Format("{0:F2}%", Progress);
                MarkDirtyRepaint();
                return;
            }

            // Perform small small jump till it reaches Progress value
            MoveProgressGradually(Progress, percent, inMiliseconds);

            return;
        }

        /// <summary>
        /// Move <see cref="Progress"/> slowly until it reaches <paramref name="toValue"/>
        /// </summary>
        /// <param name="fromValue">Current <see cref="Progress"/> value</param>
        /// <param name="toValue">Target value</param>
        private void MoveProgressGradually(float fromValue, float toValue, long inMiliseconds)
        {
            // At most one step per 40 miliseconds, each step at least 2 percent
            long totalSteps = Math.Min(inMiliseconds / 40, (int)((toValue - fromValue) / 2));
            // Keeps the divisions below from dividing by zero.
            if (totalSteps <= 0)
            {
                totalSteps = 1;
            }

            // For example, from 10 to 50 in 1000 ms: min(25, 20) gives 20 steps, each adding 2
            // points every 50 ms.
            float stepSize = (toValue - fromValue) / totalSteps;
            long eachStepDuration = inMiliseconds / totalSteps;

            scheduledItem = schedule.Execute(() =>
            {
                Progress += stepSize;
                // Snaps to the exact target so accumulated float error neither overshoots nor
                // leaves the Until condition unmet.
                if (Progress >= toValue - ERROR_TOLLERANCE)
                {
                    Progress = toValue;
                }

                this.label.text = string.Format("{0:F2}%", Progress);
                MarkDirtyRepaint();
            })
            .Every(eachStepDuration)
            .Until(() => Progress >= toValue - ERROR_TOLLERANCE);
        }


        void GenerateVisualContent(MeshGenerationContext context)
        {
            var width = contentRect.width;
            var height = contentRect.height;

            // Colours are read again on every repaint, so USS changes to --progress-color or
            // --track-color take effect on the next redraw.
            customStyle.TryGetValue(customProgressColor, out progressColor);
            customStyle.TryGetValue(customTrackColor, out trackColor);

            Painter2D painter = context.painter2D;

            painter.lineWidth = 8f;
            painter.lineCap = LineCap.Round;

            // Tracker
            painter.strokeColor = trackColor;
            painter.BeginPath();
            // The radius comes from the width alone, so the element is expected to be square.
            painter.Arc(new Vector2(width * .5f, height * .5f), width * .5f, Angle.Degrees(0f), Angle.Degrees(360f), ArcDirection.Clockwise);
            painter.Stroke();

            // Progress
            painter.strokeColor = progressColor;
            painter.BeginPath();
            if (Progress >= 100f)
            {
                // Full circle
                // MAX_ANGLE_PRE_COMPLETION is below 360f, so completion is drawn as a full circle
                painter.Arc(new Vector2(width * .5f, height * .5f), width * .5f, Angle.Degrees(-90f), Angle.Degrees(270f), ArcDirection.Clockwise);
            }
            else
            {
                // Starts at -90 degrees, which is the top. For example, 40 percent ends at 0.4 ×
                // 335 − 90 = 44 degrees.
                painter.Arc(new Vector2(width * .5f, height * .5f), width * .5f, Angle.Degrees(-90f), Angle.Degrees((MAX_ANGLE_PRE_COMPLETION * (Progress / 100f)) - 90), ArcDirection.Clockwise);
            }

            painter.Stroke();
        }
        /// <summary>
        /// Custom <see cref="RadialProgress"/> uxml trait
        /// </summary>
        public new class UxmlTraits : VisualElement.UxmlTraits
        {
            UxmlFloatAttributeDescription progressAttribute;

            public override void Init(VisualElement ve, IUxmlAttributes bag, CreationContext cc)
            {
                base.Init(ve, bag, cc);
                (ve as RadialProgress).Progress = progressAttribute.GetValueFromBag(bag, cc);
            }

            public UxmlTraits()
            {
                progressAttribute = new UxmlFloatAttributeDescription
                {
                    name = "progress",
                };
            }
        }

        /// <summary>
        /// Defines <see cref="UxmlFactory"/> that loads <see cref="RadialProgress"/> from a UXML file
        /// </summary>
        public new class UxmlFactory : UxmlFactory<RadialProgress, UxmlTraits> { }
    }
}
