/*
 * Shows one texture at a time from a list, with an optional caption per image, left and right
 * arrow buttons, and a row of dots with one dot per image. SetImages replaces the lists, and the
 * arrows and dots change currentIndex; every path ends in UpdateUI, which redraws the image and
 * caption, sets arrow and dot visibility and rebuilds the dots. Arrows appear only when ShowArrow
 * is on and there is more than one image. Arrow and dot clicks stop propagation and carry
 * DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS.
 */
using Dravinor.Views;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    internal class ImageSlider : VisualElement
    {
        // Fallback placeholder thumbnail
        private static readonly Texture2D DefaultThumbnail = Resources.Load<Texture2D>("UI/Thumbnails/heart-thumbnail");

        private static readonly string ussClassName = "image-slider";

        public enum Variants { Default }

        //Image data

        int currentIndex = 0;

        //UI Components
        private VisualElement imageContainer;
        private VisualElement imageDisplay;   // where image is rendered
        private CustomButton leftButton;
        private CustomLabel label;
        private CustomButton rightButton;
        private VisualElement dotsContainer;

        private bool isAnimating = false;



        /// <summary>
        /// SetImages assigns these by reference, so changes the caller makes to its lists appear on
        /// the next UpdateUI.
        /// </summary>
        List<Texture2D> images = new List<Texture2D>();
        List<string> imageNotes = new List<string>();

        [UxmlAttribute("variant")]
        public Variants Variant
        {
            get => variant;
            set
            {
                if (variant != value)
                {
                    variant = value;
                    UpdateVariant(value);
                }
            }
        }
        [UxmlAttribute("showArrow")]
        public bool ShowArrow
        {
            get => showArrow;
            set
            {
                // Sets arrow visibility directly without checking the image count; UpdateUI
                // applies the more-than-one-image rule the next time it runs.
                if (showArrow != value)
                {
                    showArrow = value;
                    this.leftButton.SetVisible(value);
                    this.rightButton.SetVisible(value);
                }
            }
        }
        
        private Variants variant;
        private bool showArrow = false;
        public ImageSlider()
        {
            AddToClassList(ussClassName);

            // --- Image container ---
            imageContainer = new VisualElement();
            imageContainer.AddToClassList("image-slider__container");
            leftButton = new CustomButton();
            leftButton.Text = "";
            leftButton.IconPath = "UI/Icons/Actions/chevron-left";
            leftButton.IconSize = Icon.Variants.ExtraSmall;
            leftButton.Variant = CustomButton.ButtonVariants.OUTLINE;
            leftButton.IconColor = Color.white;
            leftButton.AddToClassList("image-slider__arrow");
            leftButton.AddToClassList("image-slider__arrow--left");
            leftButton.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            leftButton.Button.RegisterCallback<ClickEvent>(e =>
            {
                // Stopping propagation keeps the arrow click from reaching the slider's ancestors.
                e.StopPropagation();
                ShowPrevious();
            });

            label = new CustomLabel();
            label.Text = "";
            label.AddToClassList("image-slider__label");
            label.Variant = CustomLabel.Variants.Medium;

            rightButton = new CustomButton();
            rightButton.Text = "";
            rightButton.Variant = CustomButton.ButtonVariants.OUTLINE;
            rightButton.IconPath = "UI/Icons/Actions/chevron-right";
            rightButton.IconSize = Icon.Variants.ExtraSmall;
            rightButton.IconColor = Color.white;
            rightButton.AddToClassList("image-slider__arrow");
            rightButton.AddToClassList("image-slider__arrow--right");
            rightButton.Button.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
            rightButton.Button.RegisterCallback<ClickEvent>(e =>
            {
                e.StopPropagation();
                ShowNext();
            });
            //hide the buttons if showarrow is false on load
            leftButton.Hide();
            rightButton.Hide();

            // --- Image display ---
            imageDisplay = new VisualElement();
            imageDisplay.AddToClassList("image-slider__image");
            imageContainer.Add(imageDisplay);
            imageContainer.Add(label);
            // The arrows are added after the image and caption so they draw on top of them.
            imageContainer.Add(rightButton);
            imageContainer.Add(leftButton);
            Add(imageContainer);

         

            // --- Dots container ---
            dotsContainer = new VisualElement();
            dotsContainer.AddToClassList("image-slider__dots");
            Add(dotsContainer);

            // Initial UI creation
            UpdateUI();
        }

        public Texture2D TrySetIconTexture(string iconPath)
        {
            // Returns null when nothing exists at the path; unlike the method of the same name on
            // Icon, it changes no state.
            return Resources.Load<Texture2D>(iconPath);
        }

        protected override void HandleEventBubbleUp(EventBase evt)
        {
            base.HandleEventBubbleUp(evt);
        }

        private void UpdateVariant(Variants newVariant)
        {

        }

        // --- Public API ---
        public void SetImages(List<Texture2D> textures, List<string> notes)
        {
            // Null lists become empty ones. currentIndex is kept, so call ResetCurrentIndex first
            // when the new list may be shorter: with index 4 and three new images, UpdateUI shows
            // no image.
            images = textures ?? new List<Texture2D>();
            imageNotes = notes ?? new List<string>();
            UpdateUI();
        }
        public void ResetCurrentIndex(){
            // Does not redraw; the reset takes effect on the next UpdateUI, such as the one
            // SetImages runs.
            this.currentIndex =0;
        }

        private void ShowNext()
        {
            if (images.Count == 0) return;
            // Wraps past the end: with three images, index 2 goes to (2 + 1) % 3 = 0.
            int newIndex = (currentIndex + 1) % images.Count;

            currentIndex = newIndex;
            UpdateUI();
        }

        private void ShowPrevious()
        {
            if (images.Count == 0) return;
            // Adding Count keeps the left operand non-negative, because C# % keeps the sign of the
            // dividend: from index 0 with three images, (0 - 1 + 3) % 3 = 2.
            int newIndex = (currentIndex - 1 + images.Count) % images.Count;

            currentIndex = newIndex;
            UpdateUI();
        }

        // --- Core Rendering ---
        private void UpdateUI()
        {
            // Set background image directly (no Image element needed)
            if (images.Count > 0 && currentIndex >= 0 && currentIndex < images.Count)
            {
                // The bounds check covers a currentIndex left over from a longer list, and the
                // caption is shown only when imageNotes has an entry at this index.
                imageDisplay.style.backgroundImage = images[currentIndex] ?? DefaultThumbnail;
                imageDisplay.style.opacity = 1;
                label.Text = currentIndex < imageNotes.Count ? imageNotes[currentIndex] : "";
            }
            else
            {
                imageDisplay.style.backgroundImage = (Texture2D)null;
                imageDisplay.style.opacity = 1;
                label.Text = "";
            }

            // Arrows & dots visibility
            if (showArrow)
            {
                leftButton.SetVisible(images.Count > 1);
                rightButton.SetVisible(images.Count > 1);
            }
            else
            {
                leftButton.Hide();
                rightButton.Hide();
            }
            // With one image or none, the dots are hidden but not cleared, so the old dots stay in
            // the container until a later rebuild.
            dotsContainer.SetVisible(images.Count > 1);

            // Dots
            if (images.Count > 1)
            {
                dotsContainer.SetEnabled(true);
                // The dots are rebuilt on every update, which recreates each callback and puts the
                // active class on the dot at currentIndex.
                dotsContainer.Clear();
                for (int i = 0; i < images.Count; i++)
                {
                    var dot = new VisualElement();
                    dot.AddToClassList("image-slider__dot");
                    dot.AddToClassList(DrawerContainerView.NO_EFFECT_CLICK_OUTSIDE_CLASS);
                    if (i == currentIndex) dot.AddToClassList("image-slider__dot--active");
                    // A per-iteration copy is needed because the lambda would otherwise capture
                    // the shared loop variable i and, after the loop, see images.Count.
                    int dotIndex = i;
                    dot.RegisterCallback<ClickEvent>(evt =>
                    {
                        evt.StopPropagation();
                        // Clicking a dot sets the index directly and redraws, so the rebuilt row
                        // moves the active class to that dot.
                        currentIndex = dotIndex;
                        UpdateUI();
                    });
                    dotsContainer.Add(dot);
                }
            }
        }
    }
}
