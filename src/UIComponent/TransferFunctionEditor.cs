/*
 * Edits a volume's transfer function through two UI Toolkit surfaces: a histogram where alpha
 * points are placed by data value (x) and opacity (y), and a palette strip where colour points are
 * placed by data value only. Mouse handlers turn pixel positions into element-normalised
 * coordinates, map them through ZoomRect into data space, and pick, add, move or remove points in
 * volRendObject.transferFunction directly. Changes raise EvtOnUpdateTFMaterialRequested so a
 * listener can refresh the material. Adding or removing a point rebuilds every marker, while a
 * drag only repositions one marker. Show(volVM) must supply a volume first; the mouse-down
 * handlers ignore input until one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UIElements;
using UnityVolumeRendering;

namespace Dravinor.UIComponent
{
    [UxmlElement]
    public sealed partial class TransferFunctionEditor : FadingPopupPanel
    {   
        private const float COLOUR_POINT_WIDTH = 10f;
        
        /// <summary>
        /// Visible window in data space, where both axes run 0..1; (0,0,1,1) shows the whole range
        /// and smaller sizes zoom in. Every conversion between screen and data coordinates goes
        /// through it.
        /// </summary>
        public Rect ZoomRect = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Initialised with an empty handler so it can be invoked without a null check even when
        /// nobody has subscribed.
        /// </summary>
        public event Action EvtOnUpdateTFMaterialRequested = () => { };

        /// <summary>
        /// Null until Show(volVM) runs; the handlers and UpdateControlPoints check it before
        /// reading or editing the transfer function.
        /// </summary>
        private VolumeRenderedObject volRendObject;
        /// <summary>
        /// Set when a plain right click starts on the histogram, so that the matching release adds
        /// an alpha point there.
        /// </summary>
        private bool rightMouseBtnDown;
        /// <summary>
        /// Index into colourControlPoints of the point being dragged, or -1 when no colour drag is
        /// active.
        /// </summary>
        private int movingColPointIndex = -1;
        /// <summary>
        /// Index into alphaControlPoints of the point being dragged, or -1 when no alpha drag is
        /// active.
        /// </summary>
        private int movingAlphaPointIndex = -1;

        // Visual elements
        private VisualElement histogramElement;
        /// <summary>
        /// Shows the palette texture and receives the colour point mouse events.
        /// </summary>
        private VisualElement colorPaletteElement;
        private VisualElement alphaControlPointsContainer;
        private VisualElement colorControlPointsContainer;
        /// <summary>
        /// Kept index-aligned with transferFunction.alphaControlPoints, so element i is the marker
        /// for point i; only UpdateControlPoints rebuilds it.
        /// </summary>
        private readonly List<VisualElement> alphaControlPointElements = new List<VisualElement>();
        /// <summary>
        /// Kept index-aligned with transferFunction.colourControlPoints in the same way as the
        /// alpha list.
        /// </summary>
        private readonly List<VisualElement> colorControlPointElements = new List<VisualElement>();

        /// <summary>
        /// Shared by the histogram and palette drags; each move handler also checks its own moving
        /// index.
        /// </summary>
        private bool isDragging;
        private float lastClickTime;
        /// <summary>
        /// Index of the colour point clicked last, compared with the next click to detect a double
        /// click.
        /// </summary>
        private int lastClickedColorPoint = -1;
        private const float DOUBLE_CLICK_TIME = 0.3f; // 300ms for double-click detection
        /// <summary>
        /// Colour point that GetSelectedColour, SetSelectedColour and RemoveSelectedColour act on,
        /// or -1 when nothing is selected; UpdateControlPointSelection marks it with the "selected"
        /// class.
        /// </summary>
        private int selectedColPointIndex = -1;

        private static readonly string ussPopupClassName = "histogram-popup";

        protected override string Header => "Histogram editor";

        protected override string HeaderIcon => "UI/Icons/Shapes/histogram-50";

        protected override bool IsPinned
        {
            // The pin state is stored in application preferences rather than on the instance, so
            // it lasts across editor instances.
            get => AppPreferences.UI.Popup.PinHistogramEditor.Get();
            set => AppPreferences.UI.Popup.PinHistogramEditor.Set(value);
        }
        
        public TransferFunctionEditor()
        {
            var visualTree = Resources.Load<VisualTreeAsset>("Uxml/TransferFunctionEditor");
            // The template is cloned into this element first so the queries below can find its
            // named children.
            visualTree.CloneTree(this);

            var editorElement = this.Q<VisualElement>("transfer-function-editor");
            // The editor root is moved into the popup's content container so it sits inside the
            // panel body.
            contentContainer.Add(editorElement);

            MainPanel.AddToClassList(ussPopupClassName);
            var ussStyle = Resources.Load<StyleSheet>("Uss/TransferFunctionEditorStyleSheet");
            styleSheets.Add(ussStyle);

            // Setup UI elements
            SetupUIElements();
            // Must follow SetupUIElements, because the callbacks are registered on the elements
            // that were just queried.
            RegisterEventHandlers();
        }

        public void Show(ViewModels.VolumetricAssetViewModel volVM)
        {
            // The volume is set before the panel is shown, so the markers are built from its
            // transfer function.
            SetVolumeObject(volVM.VolObj);
            // Both backgrounds come from render textures held by the view model, so changes to
            // those textures show without reassigning the images.
            histogramElement.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(volVM.HistogramTexture));
            colorPaletteElement.style.backgroundImage = new StyleBackground(Background.FromRenderTexture(volVM.PaletteTexture));
            Show();
        }

        private void SetupUIElements()
        {
            // Query visual elements by name from the loaded UXML
            histogramElement = this.Q<VisualElement>("histogram");
            colorPaletteElement = this.Q<VisualElement>("color-palette");
            alphaControlPointsContainer = this.Q<VisualElement>("alpha-control-points");
            colorControlPointsContainer = this.Q<VisualElement>("color-control-points");
        }

        private void SetVolumeObject(VolumeRenderedObject volRendObject)
        {
            this.volRendObject = volRendObject;
            UpdateControlPoints();
        }
        
        /// <summary>
        /// Registers the necessary event handlers for histogram and color palette elements.
        /// </summary>
        private void RegisterEventHandlers()
        {
            // Histogram events drive the alpha points: press, release, drag and wheel zoom.
            histogramElement.RegisterCallback<MouseDownEvent>(OnHistogramMouseDown);
            histogramElement.RegisterCallback<MouseUpEvent>(OnHistogramMouseUp);
            histogramElement.RegisterCallback<MouseMoveEvent>(OnHistogramMouseMove);
            histogramElement.RegisterCallback<WheelEvent>(OnHistogramWheel);

            // Palette events drive only the colour points; zooming is done from the histogram.
            colorPaletteElement.RegisterCallback<MouseDownEvent>(OnPaletteMouseDown);
            colorPaletteElement.RegisterCallback<MouseUpEvent>(OnPaletteMouseUp);
            colorPaletteElement.RegisterCallback<MouseMoveEvent>(OnPaletteMouseMove);
        }
        
        private void OnHistogramMouseDown(MouseDownEvent evt)
        {
            if (volRendObject == null)
                return;
            
            // The event position is in pixels; it is first normalised to 0..1 of the element, then
            // mapped through ZoomRect into data space.
            Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, histogramElement);
            Vector2 zoomedPos = ApplyZoom(localPos);
            
            // Left click → start dragging alpha point if grabbed
            if (evt.button == 0)
            {
                // Only the nearest point within the pick radius is grabbed; a left press away from
                // any point does nothing.
                int idx = PickAlphaControlPoint(zoomedPos);
                if (idx != -1)
                {
                    movingAlphaPointIndex = idx;
                    isDragging = true;
                    // Capturing the mouse keeps move and up events coming to the histogram while
                    // the cursor is dragged outside it.
                    MouseCaptureController.CaptureMouse(histogramElement);
                }
            }
            // Right click → delete a point (with Ctrl) or prepare for creating one
            else if (evt.button == 1)
            {
                // Ctrl+right click deletes on press, and the markers are rebuilt because indices
                // after the removed point shift down.
                if (evt.ctrlKey)
                {
                    int idx = PickAlphaControlPoint(zoomedPos);
                    if (idx != -1)
                    {
                        volRendObject.transferFunction.alphaControlPoints.RemoveAt(idx);
                        UpdateControlPoints();
                    }
                }
                else
                {
                    // A plain right press adds nothing yet; the point is added on release, at the
                    // release position.
                    rightMouseBtnDown = true;
                }
            }
            evt.StopPropagation();
        }
        
        private void OnHistogramMouseUp(MouseUpEvent evt)
        {
            // Add point on right mouse release
            if (evt.button == 1 && rightMouseBtnDown)
            {
                // Recomputed from the release event, so the new point lands where the button was
                // let go, not where it was pressed.
                Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, histogramElement);
                Vector2 zoomedPos = ApplyZoom(localPos);

                // The new alpha point goes at the end of the list, not in data-value order, and
                // both coordinates are clamped into 0..1.
                volRendObject.transferFunction.alphaControlPoints.Add(new TFAlphaControlPoint(
                    Mathf.Clamp(zoomedPos.x, 0f, 1f),
                    Mathf.Clamp(zoomedPos.y, 0f, 1f)
                ));
                
                UpdateControlPoints();
                rightMouseBtnDown = false;
            }

            // Stop dragging on left mouse up
            if (movingAlphaPointIndex != -1)
            {
                // Ends any alpha drag on any button release, then releases the capture taken on
                // press.
                movingAlphaPointIndex = -1;
                isDragging = false;
                MouseCaptureController.ReleaseMouse(histogramElement);
            }
        }
        
        private void OnHistogramMouseMove(MouseMoveEvent evt)
        {
            if (movingAlphaPointIndex != -1 && isDragging)
            {
                Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, histogramElement);
                Vector2 zoomedPos = ApplyZoom(localPos);
                
                // Update the control point in TransferFunction
                TFAlphaControlPoint controlPoint = volRendObject.transferFunction.alphaControlPoints[movingAlphaPointIndex];
                // Both axes are clamped, so a point dragged past the visible edge stops at the
                // data range limits instead of leaving 0..1.
                controlPoint.dataValue = Mathf.Clamp(zoomedPos.x, 0f, 1f);
                controlPoint.alphaValue = Mathf.Clamp(zoomedPos.y, 0f, 1f);
                // The point is read, changed and written back to the list as a whole, as the edits
                // are made on a copy.
                volRendObject.transferFunction.alphaControlPoints[movingAlphaPointIndex] = controlPoint;
                
                // Update visual position
                UpdateAlphaControlPointPosition(movingAlphaPointIndex);
                // Only this marker moves, with no rebuild, so the element list stays aligned with
                // the data list during the drag.
                RequestUpdateTransferFunction();
            }
        }

        private void OnHistogramWheel(WheelEvent evt)
        {
            Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, histogramElement);
            Vector2 zoomedPos = ApplyZoom(localPos);
            
            // Only the direction of the scroll matters: each notch changes the window size by 0.1,
            // shrinking it (zoom in) for negative delta.y and enlarging it for positive delta.y.
            float zoomDelta = Mathf.Sign(evt.delta.y) * 0.1f;
            HandleZoom(zoomDelta, zoomedPos);
            evt.StopPropagation();
        }

        private void OnPaletteMouseDown(MouseDownEvent evt)
        {
            if (volRendObject == null)
                return;
            
            Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, colorPaletteElement);
            Vector2 zoomedPos = ApplyZoom(localPos);
            
            // Left click → start dragging a color point
            if (evt.button == 0)
            {
                // Only x is used, since the palette places colour points along the data axis
                // alone.
                int idx = PickColourControlPoint(zoomedPos.x);
                if (idx != -1)
                {
                    // Check for double-click
                    float currentTime = Time.unscaledTime;
                    // A second press on the same point within DOUBLE_CLICK_TIME seconds of
                    // unscaled time opens the colour picker; unscaled time is used so the check
                    // works whatever the time scale.
                    if (idx == lastClickedColorPoint && currentTime - lastClickTime < DOUBLE_CLICK_TIME)
                    {
                        // Double-click detected - open color picker
                        Color currentColor = volRendObject.transferFunction.colourControlPoints[idx].colourValue;
                        // The picker's result goes through SetSelectedColour, so it changes the
                        // selected point, which the first click of the pair had set to this index.
                        UiManager.ColorPopup.Show(currentColor, newColor =>
                        {
                            SetSelectedColour(newColor);
                        });
                    }
                    else
                    {
                        // Single click - handle dragging and selection
                        selectedColPointIndex = movingColPointIndex = idx;
                        isDragging = true;
                        MouseCaptureController.CaptureMouse(colorPaletteElement);
                        UpdateControlPointSelection();
                    }
                    
                    // Update last click tracking
                    lastClickedColorPoint = idx;
                    // Recorded on every click, including one that completed a double click, so a
                    // third quick click on the same point opens the picker again.
                    lastClickTime = currentTime;
                }
            }
            // Right click → add new or remove control point
            else if (evt.button == 1)
            {
                if (evt.ctrlKey)
                {
                    int idx = PickColourControlPoint(zoomedPos.x);
                    if (idx != -1)
                    {
                        // selectedColPointIndex is shifted so it keeps referring to the same point,
                        // or cleared when that point is the one removed.
                        volRendObject.transferFunction.colourControlPoints.RemoveAt(idx);
                        if (idx == selectedColPointIndex)
                            selectedColPointIndex = -1;
                        else if (idx < selectedColPointIndex)
                            selectedColPointIndex--;
                        UpdateControlPoints();
                    }
                }
                else
                {
                    // A new colour point gets a random fully saturated, full-brightness hue and is
                    // added on press, unlike alpha points, which are added on release.
                    Color pointColour = Color.HSVToRGB(UnityEngine.Random.Range(0f, 1f), 1f, 1f);
                    volRendObject.transferFunction.colourControlPoints.Add(
                        new TFColourControlPoint(Mathf.Clamp(zoomedPos.x, 0f, 1f), pointColour)
                    );
                    UpdateControlPoints();
                }
            }
            evt.StopPropagation();
        }
        
        private void OnPaletteMouseUp(MouseUpEvent evt)
        {
            if (movingColPointIndex != -1)
            {
                // Ends only a colour drag and releases the capture taken on the palette; the
                // selection stays.
                movingColPointIndex = -1;
                isDragging = false;
                MouseCaptureController.ReleaseMouse(colorPaletteElement);
            }
        }
        
        private void OnPaletteMouseMove(MouseMoveEvent evt)
        {
            if (movingColPointIndex != -1 && isDragging)
            {
                Vector2 localPos = GetLocalMousePosition(evt.localMousePosition, colorPaletteElement);
                Vector2 zoomedPos = ApplyZoom(localPos);
                
                // Update the control point in TransferFunction
                TFColourControlPoint controlPoint = volRendObject.transferFunction.colourControlPoints[movingColPointIndex];
                // The pointer x is moved left by 5 pixels, turned into data units through the
                // element width and zoom width. Example: a 500 px palette with ZoomRect.width 0.5
                // subtracts 5/500*0.5 = 0.005 before clamping to 0..1.
                controlPoint.dataValue = Mathf.Clamp(zoomedPos.x - (5 / colorPaletteElement.resolvedStyle.width) * ZoomRect.width, 0f, 1f);
                volRendObject.transferFunction.colourControlPoints[movingColPointIndex] = controlPoint;
                
                // Update visual position
                UpdateColorControlPointPosition(movingColPointIndex);
                // As with the alpha drag, only this marker moves and listeners are told the
                // transfer function changed.
                RequestUpdateTransferFunction();
            }
        }
        
        private void RequestUpdateTransferFunction()
        {
            // With no volume there is no material to refresh, so the event is not raised.
            if (volRendObject == null)
                return;
            
            EvtOnUpdateTFMaterialRequested();
        }
        
        /// <summary>
        /// Updates the control point visual elements based on the current TransferFunction data.
        /// This recreates all visual elements. For performance when only positions changed,
        /// use UpdateAlphaControlPointPosition or UpdateColorControlPointPosition instead.
        /// </summary>
        private void UpdateControlPoints()
        {
            if (volRendObject == null)
                return;
            
            // Clear existing control points
            alphaControlPointsContainer.Clear();
            colorControlPointsContainer.Clear();
            alphaControlPointElements.Clear();
            colorControlPointElements.Clear();

            TransferFunction tf = volRendObject.transferFunction;

            // Create alpha control points
            for (int i = 0; i < tf.alphaControlPoints.Count; i++)
            {
                VisualElement alphaPoint = new VisualElement();
                alphaPoint.AddToClassList("control-point");
                alphaPoint.AddToClassList("alpha-control-point");
                alphaControlPointsContainer.Add(alphaPoint);
                // The element is added to the list before its position is set, because
                // UpdateAlphaControlPointPosition skips indices the list does not yet hold.
                alphaControlPointElements.Add(alphaPoint);
                
                // Update position without recreating the element
                UpdateAlphaControlPointPosition(i);
            }

            // Create color control points
            for (int i = 0; i < tf.colourControlPoints.Count; i++)
            {
                VisualElement colorPoint = new VisualElement();
                colorPoint.AddToClassList("control-point");
                colorPoint.AddToClassList("color-control-point");
                // The marker background shows the point's colour; SetSelectedColour later updates
                // it in place.
                colorPoint.style.backgroundColor = new StyleColor(tf.colourControlPoints[i].colourValue);
                
                colorControlPointsContainer.Add(colorPoint);
                colorControlPointElements.Add(colorPoint);
                
                // Update position without recreating the element
                UpdateColorControlPointPosition(i);
            }
            
            // Reapplies the "selected" class, since the rebuilt elements begin without it.
            UpdateControlPointSelection();
        }
        
        /// <summary>
        /// Updates only the position of an existing alpha control point visual element.
        /// Much faster than recreating the entire control point.
        /// </summary>
        private void UpdateAlphaControlPointPosition(int index)
        {
            // Skips indices that have no marker yet, such as a point added to the data without a
            // rebuild.
            if (index >= alphaControlPointElements.Count)
                return;
            
            TFAlphaControlPoint tf = volRendObject.transferFunction.alphaControlPoints[index];
            // The inverse mapping is unclamped, so a point outside ZoomRect gets a coordinate
            // outside 0..1 and is hidden below.
            Vector2 zoomedPos = ApplyZoomInverse(new Vector2(tf.dataValue, tf.alphaValue));
            
            // Hide if outside visible zoom area
            if (zoomedPos.x < 0f || zoomedPos.x > 1f || zoomedPos.y < 0f || zoomedPos.y > 1f)
            {
                alphaControlPointElements[index].style.display = DisplayStyle.None;
            }
            else
            {
                alphaControlPointElements[index].style.display = DisplayStyle.Flex;
                // The y axis is flipped for CSS top, since data alpha grows upward; the -1 and -2
                // percent shift the marker from the exact point. Example: zoomed (0.5, 0.75) gives
                // left 49% and top 23%.
                alphaControlPointElements[index].style.left = Length.Percent(zoomedPos.x * 100f - 1);
                alphaControlPointElements[index].style.top = Length.Percent((1f - zoomedPos.y) * 100f - 2);
            }
        }
        
        /// <summary>
        /// Updates only the position of an existing color control point visual element.
        /// Much faster than recreating the entire control point.
        /// </summary>
        private void UpdateColorControlPointPosition(int index)
        {
            if (index >= colorControlPointElements.Count)
                return;
            
            TFColourControlPoint tf = volRendObject.transferFunction.colourControlPoints[index];
            // Only x matters for colour markers; y is passed as 0 and ignored by the visibility
            // check.
            Vector2 zoomedPos = ApplyZoomInverse(new Vector2(tf.dataValue, 0));
            
            // Hide if outside visible zoom area
            if (zoomedPos.x < 0f || zoomedPos.x > 1f)
            {
                colorControlPointElements[index].style.display = DisplayStyle.None;
            }
            else
            {
                colorControlPointElements[index].style.display = DisplayStyle.Flex;
                // Only left is set; the vertical placement comes from the stylesheet.
                colorControlPointElements[index].style.left = Length.Percent(zoomedPos.x * 100f);
            }
        }

        private void UpdateControlPointSelection()
        {
            // Update color control point selection indicators
            for (int i = 0; i < colorControlPointElements.Count; i++)
            {
                // Only one colour point can carry the class; with selectedColPointIndex at -1
                // every marker has it removed.
                if (i == selectedColPointIndex)
                    colorControlPointElements[i].AddToClassList("selected");
                else
                    colorControlPointElements[i].RemoveFromClassList("selected");
            }
        }
        
        // Convert Unity mouse position to local position relative to element
        private Vector2 GetLocalMousePosition(Vector2 mousePosition, VisualElement element)
        {
            // Uses the resolved layout size, so this gives sensible values only after the element
            // has been laid out.
            var resolvedStyle = element.resolvedStyle;
            // Divides by the size to get 0..1 and flips y so that 0 is the bottom edge. Example:
            // on a 200 px tall element, mouse y 50 gives 1 - 0.25 = 0.75.
            return new Vector2(
                mousePosition.x / resolvedStyle.width,
                1f - (mousePosition.y / resolvedStyle.height)
            );
        }
        
        private void HandleZoom(float zoomDelta, Vector2 zoomTarget)
        {
            if (zoomDelta == 0f)
                return;

            // Calculate the relative position of the mouse within the current zoom rectangle
            Vector2 relativePos = (zoomTarget - ZoomRect.position) / ZoomRect.size;

            // Adjust the zoom rectangle dimensions
            ZoomRect.width = Mathf.Clamp(ZoomRect.width + zoomDelta, 0.01f, 1f);
            // Width and height change together and stay within 0.01..1, so the window never
            // collapses to zero and the inverse mapping never divides by zero.
            ZoomRect.height = Mathf.Clamp(ZoomRect.height + zoomDelta, 0.01f, 1f);

            // Calculate the new position of the zoom rectangle to center it around the mouse position
            Vector2 newPosition = relativePos * ZoomRect.size + ZoomRect.position;
            // How far the target would drift from its old screen fraction once the window is
            // resized.
            Vector2 deltaCenter = zoomTarget - newPosition;

            // Limit the position adjustment to the zoom step
            Vector2 clampedDelta = new Vector2(
                Mathf.Clamp(deltaCenter.x, -Mathf.Abs(zoomDelta), Mathf.Abs(zoomDelta)),
                Mathf.Clamp(deltaCenter.y, -Mathf.Abs(zoomDelta), Mathf.Abs(zoomDelta))
            );
            
            // The window is kept inside 0..1. Example: from (0,0,1,1) with delta -0.1 and target
            // (0.5,0.5), size becomes 0.9, newPosition 0.45, shift 0.05, giving
            // (0.05,0.05,0.9,0.9).
            ZoomRect.position = new Vector2(
                Mathf.Clamp(ZoomRect.position.x + clampedDelta.x, 0f, 1f - ZoomRect.width),
                Mathf.Clamp(ZoomRect.position.y + clampedDelta.y, 0f, 1f - ZoomRect.height)
            );
            
            // Markers are rebuilt so points now outside the window are hidden and the others move.
            UpdateControlPoints();
        }
        
        private int PickColourControlPoint(float position, float maxDistance = 0.03f)
        {
            TransferFunction tf = volRendObject.transferFunction;
            // Search the points
            int closestIndex = -1;
            float closestDistance = 1000f;
            for (int i = 0; i < tf.colourControlPoints.Count; i++)
            {
                // Dividing by the zoom width measures distance in visible fractions, so the pick
                // radius stays the same on screen. Example: at width 0.5, the 0.03 limit covers
                // 0.015 data units.
                float dist = Mathf.Abs(tf.colourControlPoints[i].dataValue - position) / ZoomRect.width;
                // The strict comparison means the first point found wins a tie; -1 is returned for
                // an empty list or when nothing is within range.
                if (dist < maxDistance && dist < closestDistance)
                {
                    closestIndex = i;
                    closestDistance = dist;
                }
            }
            return closestIndex;
        }
        
        private int PickAlphaControlPoint(Vector2 position, float maxDistance = 0.05f)
        {
            // Each axis is scaled by its own zoom factor, so the radius is measured in visible
            // fractions even when width and height differ.
            var scalingFac = new Vector2(1f / ZoomRect.width, 1f / ZoomRect.height);
            TransferFunction tf = volRendObject.transferFunction;
            // Search the points
            int closestIndex = -1;
            float closestDistance = 1000f;
            for (int i = 0; i < tf.alphaControlPoints.Count; i++)
            {
                var tfPoint = tf.alphaControlPoints[i];
                Vector2 diff = new Vector2(tfPoint.dataValue, tfPoint.alphaValue) - position;
                diff *= scalingFac;
                float dist = diff.magnitude;
                if (dist < maxDistance && dist < closestDistance)
                {
                    closestIndex = i;
                    closestDistance = dist;
                }
            }
            return closestIndex;
        }

        private Vector2 ApplyZoom(Vector2 position)
        {
            // Maps element-normalised coordinates into data space. Example: with ZoomRect.x 0.2
            // and width 0.5, local 0.6 becomes 0.2 + 0.3 = 0.5.
            position.x = Mathf.Lerp(ZoomRect.x, ZoomRect.x + ZoomRect.width, position.x);
            position.y = Mathf.Lerp(ZoomRect.y, ZoomRect.y + ZoomRect.height, position.y);
            RequestUpdateTransferFunction();
            return position;
        }
        
        private Vector2 ApplyZoomInverse(Vector2 position)
        {
            // Reverses ApplyZoom: with the same rect, data 0.5 maps back to (0.5 - 0.2)/0.5 = 0.6.
            position.x = InverseLerpUnclamped(ZoomRect.x, ZoomRect.x + ZoomRect.width, position.x);
            position.y = InverseLerpUnclamped(ZoomRect.y, ZoomRect.y + ZoomRect.height, position.y);
            return position;
        }

        /// <summary>
        /// Unlike Mathf.InverseLerp, does not clamp to 0..1, which the visibility checks rely on to
        /// hide points outside the window.
        /// </summary>
        private float InverseLerpUnclamped(float start, float end, float value)
            => (value - start) / (end - start);

        public void ClearSelection()
        {
            // Resets the drag and selection indices and clears the highlight; the transfer
            // function data is left as it is.
            movingColPointIndex = -1;
            movingAlphaPointIndex = -1;
            selectedColPointIndex = -1;
            UpdateControlPointSelection();
        }
        
        /// <summary>
        /// Gets the currently selected color point's color value.
        /// </summary>
        /// <returns>Returns the selected color or null if no point is selected.</returns>
        public Color? GetSelectedColour()
        {
            // Null means nothing is selected; otherwise the colour is read straight from the
            // transfer function.
            if (selectedColPointIndex != -1)
            {
                return volRendObject.transferFunction.colourControlPoints[selectedColPointIndex].colourValue;
            }
            return null;
        }
        
        /// <summary>
        /// Updates the color of the currently selected color point.
        /// </summary>
        /// <param name="colour">The new color to set.</param>
        public void SetSelectedColour(Color colour)
        {
            if (selectedColPointIndex != -1)
            {
                // The point is copied, changed and written back, as in the drag handlers.
                TFColourControlPoint controlPoint = volRendObject.transferFunction.colourControlPoints[selectedColPointIndex];
                controlPoint.colourValue = colour;
                volRendObject.transferFunction.colourControlPoints[selectedColPointIndex] = controlPoint;
                
                // Update the visual element's background color
                if (selectedColPointIndex < colorControlPointElements.Count)
                {
                    // The marker colour is set in place, without rebuilding, so the selection and
                    // the other markers stay as they are.
                    colorControlPointElements[selectedColPointIndex].style.backgroundColor = new StyleColor(colour);
                }
                
                RequestUpdateTransferFunction();
            }
        }
        
        /// <summary>
        /// Removes the currently selected color control point.
        /// </summary>
        public void RemoveSelectedColour()
        {
            // Does nothing with no selection; otherwise the point is removed, the selection
            // cleared and the markers rebuilt so the indices line up again.
            if (selectedColPointIndex != -1)
            {
                volRendObject.transferFunction.colourControlPoints.RemoveAt(selectedColPointIndex);
                selectedColPointIndex = -1;
                UpdateControlPoints();
                RequestUpdateTransferFunction();
            }
        }
    }
}
