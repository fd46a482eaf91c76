/*
 * Builds a preview swatch and four channel sliders inside a popup panel, and keeps Color, the
 * sliders and the swatch in step. Show loads a colour through SetColorWithoutNotify, so opening
 * the popup reports no change. After that, each slider change rebuilds Color from all four sliders
 * and passes it on. Hide clears the callback, so slider changes while the popup is closed reach no
 * one. The pinned state lives in the app preferences rather than on the instance.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    /// <summary>
    /// Colour picker popup shared by the scene (see UiManager.ColorPopup). Show takes the current
    /// colour and a callback; every change of the red, green, blue or alpha slider passes the new
    /// colour to that callback at once.
    /// </summary>
    public class ColorPopup : FadingPopupPanel
    {
        private static readonly string ussPopupClassName = "color-popup";
        private static readonly string ussPreviewClassName = ussPopupClassName + "__preview";
        private static readonly string ussSliderClassName = ussPopupClassName + "__slider";

        private readonly VisualElement preview;
        private readonly CustomSlider redSlider;
        private readonly CustomSlider greenSlider;
        private readonly CustomSlider blueSlider;
        private readonly CustomSlider alphaSlider;

        private Action<Color> onColorPicked;

        protected override string Header => "Color picker";

        protected override bool IsPinned
        {
            get => AppPreferences.UI.Popup.PinColorPicker.Get();
            set => AppPreferences.UI.Popup.PinColorPicker.Set(value);
        }

        public Color Color { get; private set; } = Color.white;

        public ColorPopup()
        {
            MainPanel.AddToClassList(ussPopupClassName);

            preview = new VisualElement { name = "color-popup__preview" };
            preview.AddToClassList(ussPreviewClassName);
            Add(preview);

            redSlider = CreateChannelSlider("R", "color-popup__red-slider");
            greenSlider = CreateChannelSlider("G", "color-popup__green-slider");
            blueSlider = CreateChannelSlider("B", "color-popup__blue-slider");
            alphaSlider = CreateChannelSlider("A", "color-popup__alpha-slider");
        }

        private CustomSlider CreateChannelSlider(string label, string name)
        {
            // The 0 to 1 range matches Unity colour components, so slider values are used as
            // channels with no scaling.
            var slider = new CustomSlider(label, 0f, 1f) { name = name };
            slider.AddToClassList(ussSliderClassName);
            slider.RegisterValueChangedCallback(_ => OnChannelChanged());
            Add(slider);
            return slider;
        }

        /// <summary>
        /// Opens the popup on <paramref name="currentColor"/>. Later changes go to
        /// <paramref name="onPicked"/> only; a callback from an earlier Show is dropped.
        /// </summary>
        public void Show(Color currentColor, Action<Color> onPicked)
        {
            onColorPicked = onPicked;
            // Setting the sliders without notify keeps the new callback from being called back
            // with the colour it just passed in.
            SetColorWithoutNotify(currentColor);
            Show();
        }

        public override void Hide()
        {
            base.Hide();
            // Cleared after the base hide, so a later Show must supply a callback again before
            // changes are reported.
            onColorPicked = null;
        }

        private void SetColorWithoutNotify(Color color)
        {
            Color = color;
            redSlider.SetValueWithoutNotify(color.r);
            greenSlider.SetValueWithoutNotify(color.g);
            blueSlider.SetValueWithoutNotify(color.b);
            alphaSlider.SetValueWithoutNotify(color.a);
            preview.style.backgroundColor = new StyleColor(color);
        }

        private void OnChannelChanged()
        {
            // All four sliders are read, not just the one that moved. For example, moving R to 0.5
            // on white gives (0.5, 1, 1, 1).
            Color = new Color(redSlider.value, greenSlider.value, blueSlider.value, alphaSlider.value);
            preview.style.backgroundColor = new StyleColor(Color);
            onColorPicked?.Invoke(Color);
        }
    }
}
