using System;
using UnityEngine.UIElements;

namespace Dravinor
{
    /// <summary>
    /// Turns the user's presses and drags on a video progress slider into scrub requests. The view
    /// calls PointerDown when a press starts in the slider area; from then until the pointer is
    /// released every value change of the slider is reported as a position between 0 and 1. Value
    /// changes made by playback (while no pointer is down) are not reported.
    /// </summary>
    public class VideoSliderManipulator : Manipulator
    {
        /// <summary>
        /// Raised with the slider position as a fraction of its range (0 = start, 1 = end).
        /// </summary>
        public event Action<double> EvtScrubToSliderValue = delegate { };

        private bool isSliderPointerDown;

        public void PointerDown()
        {
            isSliderPointerDown = true;
        }

        public bool IsSliderPointerDown()
        {
            return isSliderPointerDown;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<ChangeEvent<float>>(OnValueChanged);
            target.RegisterCallback<PointerUpEvent>(OnPointerUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<ChangeEvent<float>>(OnValueChanged);
            target.UnregisterCallback<PointerUpEvent>(OnPointerUp);
        }

        private void OnValueChanged(ChangeEvent<float> evt)
        {
            if (!isSliderPointerDown)
                return;

            EvtScrubToSliderValue(Normalize(evt.newValue));
        }

        private void OnPointerUp(PointerUpEvent evt)
        {
            isSliderPointerDown = false;
        }

        private double Normalize(float value)
        {
            if (target is BaseSlider<float> slider && slider.highValue != slider.lowValue)
            {
                return (value - slider.lowValue) / (slider.highValue - slider.lowValue);
            }
            return value;
        }
    }
}
