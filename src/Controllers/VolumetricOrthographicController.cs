/*
 * Drives the orthographic slicing panel for one volume asset by resolving a volume asset view
 * model and routing every view event to slicing-plane actions on it. The three axis sliders move
 * the xy, xz and yz planes through both the setting view model and the asset view model. They also
 * switch each plane's GameObject and its culling layer in the parent splitscreen on and off. A
 * shared arePlanesHidden flag, set by either hide event, changes slider handling from "keep this
 * plane visible" to "show only the plane being dragged and hide it again when focus leaves". The
 * plane button builds one custom slicing plane per rendered volume from three green dots held by
 * the pane controller, and the plane slider then slides those planes along the stored normal.
 */
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.ViewModels;
using Dravinor.Views;
using UnityEngine;
using UnityVolumeRendering;
using System.Linq;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller for managing slicing plane interactions from coronal, sagittal, and transverse views.
    /// </summary>
    public class VolumetricOrthographicController : Controller<VolumetricOrthographicView>
    {
        /// <summary>
        /// Setting view model that this controller currently holds and subscribes to;
        /// UpdateOnChange compares it by reference with the asset's active one to detect a switch.
        /// It comes from an `as` cast, so it is null whenever the active setting is of another
        /// type.
        /// </summary>
        private VolumetricAssetSettingViewModel currentVolumetricAssetSettingViewModel;
        /// <summary>
        /// Asset view model from GetSubscribed in Init; every handler reads the three standard
        /// planes, the parent splitscreen view model and the custom ortho camera from it.
        /// </summary>
        private VolumetricAssetViewModel volumetricAssetViewModel;
        /// <summary>
        /// Taken from ParentController with an `as` cast; OnPlaneClicked dereferences it whenever a
        /// raycast hits, so the parent must be a DetailsPanelController for labels to be added.
        /// </summary>
        private DetailsPanelController detailsPanelController;
        /// <summary>
        /// Set to true only by HideAllSlicingPlanes and never reset here; once true, each slider
        /// shows only its own plane while dragged, and OnSliderFocusOut deactivates that plane
        /// again.
        /// </summary>
        private bool arePlanesHidden = false; // Track if planes are hidden for custom control

        // Point-plane pairing system
        private readonly List<Transform> customPlanes = new List<Transform>();

        // Custom slicing plane control
        private readonly List<Transform> slicingPlaneTransforms = new List<Transform>(); // All spawned custom slicing planes
        /// <summary>
        /// Centroid of the three green dots, saved by OnPlaneButtonClicked after at least one plane
        /// is built; OnPlaneSliderChanged always places planes relative to it, so slider value 0
        /// puts them back on the centroid.
        /// </summary>
        private Vector3 basePoint;
        /// <summary>
        /// Unit normal of the green-dot triangle; a slider value v moves every custom plane v world
        /// units along it, e.g. normal (0,1,0) and v = 0.25 put the planes 0.25 units above
        /// basePoint.
        /// </summary>
        private Vector3 planeNormal;

        /// <summary>
        /// Order matters: the cast result is dereferenced on the next call, so an active setting
        /// that is not a VolumetricAssetSettingViewModel makes Init throw before
        /// detailsPanelController is assigned.
        /// </summary>
        protected override void Init()
        {
            volumetricAssetViewModel = GetSubscribed<VolumetricAssetViewModel>();

            currentVolumetricAssetSettingViewModel = volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;
            
            // Hands the asset view model to the setting view model before any slider event can
            // forward values to it.
            currentVolumetricAssetSettingViewModel.UpdateAssetViewModel(volumetricAssetViewModel);

            detailsPanelController = ParentController as DetailsPanelController;
        }

        /// <summary>
        /// Only a change of the active setting object triggers re-registration; edits inside the
        /// same setting object leave subscriptions untouched.
        /// </summary>
        protected override void UpdateOnChange()
        {
            if (currentVolumetricAssetSettingViewModel != volumetricAssetViewModel.ActiveAssetSettingViewModel)
            {
                RegisterModels();
            }
        }

        /// <summary>
        /// Unsubscribes the old setting view model before the field is overwritten, because
        /// afterwards this controller would hold no reference with which to release it.
        /// </summary>
        protected override void RegisterModels()
        {
            UnsubscribeTo(currentVolumetricAssetSettingViewModel);

            currentVolumetricAssetSettingViewModel = volumetricAssetViewModel.ActiveAssetSettingViewModel as VolumetricAssetSettingViewModel;

            SubscribeTo(currentVolumetricAssetSettingViewModel, true);
        }

        /// <summary>
        /// Builds the view from a fresh instance of the primary UI document's visual tree asset.
        /// </summary>
        protected override VolumetricOrthographicView InstantiateView()
        {
            return new VolumetricOrthographicView(primaryUIDocument.visualTreeAsset.Instantiate(), null);
        }

        /// <summary>
        /// Both EvtHideAllSlicingPlanes and EvtHideButtonClicked lead to HideAllSlicingPlanes, so
        /// either event puts the controller in hide mode.
        /// </summary>
        protected override void RegisterViewEvents()
        {
            View.EvtXYSliderUpdated += OnXYSliderChange;
            View.EvtXZSliderUpdated += OnXZSliderChange;
            View.EvtYZSliderUpdated += OnYZSliderChange;
            View.EvtPlaneClicked += OnPlaneClicked;
            View.EvtHideAllSlicingPlanes += HideAllSlicingPlanes;
            View.EvtHideButtonClicked += HideAllSlicingPlanes;
            View.EvtSliderFocusOut += OnSliderFocusOut;
            View.EvtFullButtonClicked += OnFullButtonClicked;
            View.EvtDotButtonClicked += OnDotButtonClicked;
            View.EvtPlaneButtonClicked += OnPlaneButtonClicked;
            View.EvtApplyButtonClicked += OnApplyButtonClicked;

            View.EvtPlaneSliderUpdated += OnPlaneSliderChanged;
        }

        /// <summary>
        /// Sets the active plane and hides all others.
        /// </summary>
        private void SetStandardPlaneVisibility(string activePlaneKey = null)
        {
            // Without an asset view model nothing is changed, including the culling layers.
            if (volumetricAssetViewModel == null)
                return;

            // Called with no key, the key stays null and matches none of the entries, so all three
            // standard planes and their layers are hidden; OnPlaneSliderChanged relies on this.
            var planes = new Dictionary<string, SlicingPlane>
            {
                { "xy", volumetricAssetViewModel.xyPlane },
                { "xz", volumetricAssetViewModel.xzPlane },
                { "yz", volumetricAssetViewModel.yzPlane }
            };

            foreach (var kvp in planes)
            {
                string key = kvp.Key;
                SlicingPlane plane = kvp.Value;

                // Planes with no component or GameObject are skipped, so their culling layers keep
                // whatever state they had.
                if (plane?.gameObject != null)
                {
                    // At most one plane ends up active; e.g. key "xz" activates the xz plane and
                    // adds its layer, while xy and yz are deactivated and their layers removed.
                    bool shouldBeActive = key == activePlaneKey;
                    plane.gameObject.SetActive(shouldBeActive);
                    if (shouldBeActive)
                    {
                        ShowPlaneLayer(key);
                    }
                    else
                    {
                        HidePlaneLayer(key);
                    }
                }
            }
        }

        /// <summary>
        /// Handles XY slider value change - updates the XY slicing plane position.
        /// </summary>
        /// <param name="value">The new slider value (0-1).</param>
        void OnXYSliderChange(float value)
        {

            // Returns early when either view model is missing, so the slider value is dropped
            // instead of half-applied.
            if (volumetricAssetViewModel == null || currentVolumetricAssetSettingViewModel == null)
            {
                return;
            }

            // Update the active plane based on which slider was changed - EXACTLY like clicking the corresponding button
            if (arePlanesHidden)
            {
                // In hide mode a drag works like choosing this plane alone: the other two standard
                // planes and all custom plane objects are deactivated.
                SetStandardPlaneVisibility("xy");

                // Hide custom planes and slicing planes spawned by plane button
                foreach (var point in customPlanes)
                {
                    if (point?.gameObject != null)
                        point.gameObject.SetActive(false);
                }
                foreach (var plane in slicingPlaneTransforms)
                {
                    if (plane?.gameObject != null)
                        plane.gameObject.SetActive(false);
                }
            }
            else
            {
                // Ensure the XY plane is active without resetting hide state
                if (volumetricAssetViewModel.xyPlane?.gameObject != null && !volumetricAssetViewModel.xyPlane.gameObject.activeSelf)
                {
                    // Only touches the GameObject when it is inactive, so a visible plane just
                    // gets its culling layer re-added below.
                    volumetricAssetViewModel.xyPlane.gameObject.SetActive(true);
                }
                ShowPlaneLayer("xy");
            }

            // The same slider value goes to the setting view model and to the asset view model, so
            // the stored setting and the plane position receive identical numbers.
            currentVolumetricAssetSettingViewModel.OverrideXYPlanePosition(value);
            // Also update the actual slicing plane position
            volumetricAssetViewModel.SetXYPlanePosition(value);
        }

        /// <summary>
        /// Handles XZ slider value change - updates the XZ slicing plane position.
        /// </summary>
        /// <param name="value">The new slider value (0-1).</param>
        void OnXZSliderChange(float value)
        {

            // Same flow as OnXYSliderChange, applied to the xz plane and its layer.
            if (volumetricAssetViewModel == null || currentVolumetricAssetSettingViewModel == null)
            {
                return;
            }

            // Update the active plane based on which slider was changed - EXACTLY like clicking the corresponding button
            if (arePlanesHidden)
            {
                // Shows only the xz plane among the standard planes and hides every custom plane
                // object.
                SetStandardPlaneVisibility("xz");

                // Hide custom planes and slicing planes spawned by plane button
                foreach (var point in customPlanes)
                {
                    if (point?.gameObject != null)
                        point.gameObject.SetActive(false);
                }
                foreach (var plane in slicingPlaneTransforms)
                {
                    if (plane?.gameObject != null)
                        plane.gameObject.SetActive(false);
                }
            }
            else
            {
                // Ensure the XZ plane is active without resetting hide state
                if (volumetricAssetViewModel.xzPlane?.gameObject != null && !volumetricAssetViewModel.xzPlane.gameObject.activeSelf)
                {
                    volumetricAssetViewModel.xzPlane.gameObject.SetActive(true);
                }
                ShowPlaneLayer("xz");
            }

            // Stored setting and rendered plane both receive the xz value.
            currentVolumetricAssetSettingViewModel.OverrideXZPlanePosition(value);
            // Also update the actual slicing plane position
            volumetricAssetViewModel.SetXZPlanePosition(value);
        }

        /// <summary>
        /// Handles YZ slider value change - updates the YZ slicing plane position.
        /// </summary>
        /// <param name="value">The new slider value (0-1).</param>
        void OnYZSliderChange(float value)
        {

            // Same flow as OnXYSliderChange, applied to the yz plane and its layer.
            if (volumetricAssetViewModel == null || currentVolumetricAssetSettingViewModel == null)
            {
                return;
            }

            // Update the active plane based on which slider was changed - EXACTLY like clicking the corresponding button
            if (arePlanesHidden)
            {
                // Shows only the yz plane among the standard planes and hides every custom plane
                // object.
                SetStandardPlaneVisibility("yz");

                // Hide custom planes and slicing planes spawned by plane button
                foreach (var point in customPlanes)
                {
                    if (point?.gameObject != null)
                        point.gameObject.SetActive(false);
                }
                foreach (var plane in slicingPlaneTransforms)
                {
                    if (plane?.gameObject != null)
                        plane.gameObject.SetActive(false);
                }
            }
            else
            {
                // Ensure the YZ plane is active without resetting hide state
                if (volumetricAssetViewModel.yzPlane?.gameObject != null && !volumetricAssetViewModel.yzPlane.gameObject.activeSelf)
                {
                    volumetricAssetViewModel.yzPlane.gameObject.SetActive(true);
                }
                ShowPlaneLayer("yz");
            }

            // Stored setting and rendered plane both receive the yz value.
            currentVolumetricAssetSettingViewModel.OverrideYZPlanePosition(value);
            // Also update the actual slicing plane position
            volumetricAssetViewModel.SetYZPlanePosition(value);
        }

        /// <summary>
        /// Handles plane click event - casts a ray and adds label if hit.
        /// </summary>
        /// <param name="position">The screen position that was clicked.</param>
        /// <param name="plane">The plane identifier.</param>
        private void OnPlaneClicked(Vector2 position, string plane)
        {
            // Cast ray on the specified plane
            LabelModel hitPoint = volumetricAssetViewModel.RayCastPlane(position, plane);

            // Add label if we hit something
            if (hitPoint != null)
            {
                // A null result means the ray found nothing; only a hit is turned into a label
                // through the details panel's event.
                detailsPanelController.EvtAddLabel.Invoke(hitPoint);
            }
        }

        /// <summary>
        /// Handle when a slider loses focus or hover ends - hide the corresponding plane layer.
        /// </summary>
        /// <param name="planeKey">The plane key ("xy", "xz", "yz", or "custom") whose slider lost focus.</param>
        void OnSliderFocusOut(string planeKey)
        {
            // The layer is removed on focus loss in both modes, so a standard plane's layer shows
            // in the pane only while its slider is in use; the GameObject itself is hidden only in
            // hide mode.
            if (volumetricAssetViewModel == null)
                return;

            // Hide the plane's layer when its slider loses focus
            if (planeKey == "xy" || planeKey == "xz" || planeKey == "yz")
            {
                HidePlaneLayer(planeKey);

                // If planes are hidden (button pressed), also hide the GameObject when slider loses focus
                if (arePlanesHidden)
                {
                    // Maps the key to the matching standard plane; the outer condition guarantees
                    // one of the three branches is taken.
                    SlicingPlane planeToHide = null;
                    if (planeKey == "xy")
                    {
                        planeToHide = volumetricAssetViewModel.xyPlane;
                    }
                    else if (planeKey == "xz")
                    {
                        planeToHide = volumetricAssetViewModel.xzPlane;
                    }
                    else if (planeKey == "yz")
                    {
                        planeToHide = volumetricAssetViewModel.yzPlane;
                    }

                    if (planeToHide?.gameObject != null)
                    {
                        planeToHide.gameObject.SetActive(false);
                    }
                }
            }
            else if (planeKey == "custom")
            {
                // Hide custom planes and slicing planes when custom plane slider loses focus
                // BUT ONLY if they were hidden by the plane button (arePlanesHidden = true)
                if (arePlanesHidden)
                {
                    // The custom key has no culling layer in GetSlicingPlaneLayer, so only
                    // GameObjects are deactivated here, and only in hide mode; any other key does
                    // nothing.
                    foreach (var point in customPlanes)
                    {
                        if (point?.gameObject != null)
                            point.gameObject.SetActive(false);
                    }
                    foreach (var plane in slicingPlaneTransforms)
                    {
                        if (plane?.gameObject != null)
                            plane.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the slicing plane layer for a specific plane.
        /// </summary>
        /// <param name="plane">The plane identifier.</param>
        private void ShowPlaneLayer(string plane)
        {
            // Adds the plane's layer to the parent splitscreen's culling; both the asset view
            // model and its parent splitscreen view model must exist.
            Logger.LogDebug("[VolumetricOrthographicController] ShowPlaneLayer called for plane: " + plane);

            if (volumetricAssetViewModel == null)
            {
                Logger.LogDebug("[VolumetricOrthographicController] ViewModel is null in ShowPlaneLayer.");
                return;
            }
            if (volumetricAssetViewModel.ParentSplitscreenViewModel == null)
            {
                Logger.LogDebug("[VolumetricOrthographicController] ParentSplitscreenViewModel is null.");
                return;
            }

            // -1 comes back for an unknown key and also when the named layer is not defined in the
            // project, because LayerMask.NameToLayer returns -1 for unknown names.
            int layer = GetSlicingPlaneLayer(plane);
            if (layer != -1)
            {
                Logger.LogDebug($"[VolumetricOrthographicController] Showing layer {layer} for plane {plane}.");
                volumetricAssetViewModel.ParentSplitscreenViewModel.AddCullingLayer(layer);
            }
            else
            {
                Logger.LogDebug($"[VolumetricOrthographicController] Invalid plane identifier: {plane}");
            }
        }

        /// <summary>
        /// Hides the slicing plane layer for a specific plane.
        /// </summary>
        /// <param name="plane">The plane identifier.</param>
        private void HidePlaneLayer(string plane)
        {
            // Mirror of ShowPlaneLayer that returns silently when either view model is missing.
            if (volumetricAssetViewModel?.ParentSplitscreenViewModel == null)
                return;

            int layer = GetSlicingPlaneLayer(plane);
            if (layer != -1)
            {
                volumetricAssetViewModel.ParentSplitscreenViewModel.RemoveCullingLayer(layer);
            }
        }

        /// <summary>
        /// Hides all slicing plane layers from the view.
        /// </summary>
        private void HideAllSlicingPlanes()
        {
            // Mark planes as hidden so slider interaction controls their visibility
            arePlanesHidden = true;

            // The flag is set before this check, so hide mode is entered even when the view model
            // is missing and nothing else can be hidden.
            if (volumetricAssetViewModel == null)
            {
                Debug.LogError("VolumetricAssetViewModel is null in HideAllSlicingPlanes.");
                return;
            }

            // Hide standard planes if they exist
            if (volumetricAssetViewModel.xyPlane?.gameObject != null)
            {
                // Each standard plane is deactivated and its culling layer removed from the
                // splitscreen.
                volumetricAssetViewModel.xyPlane.gameObject.SetActive(false);
                HidePlaneLayer("xy");
            }

            if (volumetricAssetViewModel.xzPlane?.gameObject != null)
            {
                volumetricAssetViewModel.xzPlane.gameObject.SetActive(false);
                HidePlaneLayer("xz");
            }

            if (volumetricAssetViewModel.yzPlane?.gameObject != null)
            {
                volumetricAssetViewModel.yzPlane.gameObject.SetActive(false);
                HidePlaneLayer("yz");
            }

            // Hide custom point objects
            foreach (Transform point in customPlanes)
            {
                // Custom point objects and spawned slicing planes are only deactivated, not
                // destroyed, so the plane slider or the next plane button can still reach them.
                if (point?.gameObject != null)
                    point.gameObject.SetActive(false);
            }

            // Hide all custom slicing planes  
            foreach (Transform plane in slicingPlaneTransforms)
            {
                if (plane?.gameObject != null)
                    plane.gameObject.SetActive(false);
            }

            // Also deactivates the asset view model's own custom plane object.
            if (volumetricAssetViewModel.customPlane?.gameObject != null)
            {
                volumetricAssetViewModel.customPlane.gameObject.SetActive(false);
            }

            // Sets the hide button's label back to "Hide".
            View.SetHideButtonText("Hide");
        }

        /// <summary>
        /// Gets the slicing plane layer for a specific plane.
        /// </summary>
        /// <param name="plane">The plane identifier.</param>
        /// <returns>The layer index for the specified plane, or -1 if invalid.</returns>
        private int GetSlicingPlaneLayer(string plane)
        {
            // Lower-casing makes "XY" and "xy" equivalent; a null argument throws here.
            string normalizedPlane = plane.ToLower();

            switch (normalizedPlane)
            {
                case "xy":
                    return LayerMask.NameToLayer("SlicingPlaneXY");
                case "xz":
                    return LayerMask.NameToLayer("SlicingPlaneXZ");
                case "yz":
                    return LayerMask.NameToLayer("SlicingPlaneYZ");
                // "custom" also lands here, so it produces a warning and -1.
                default:
                    Debug.LogWarning($"Invalid plane identifier: {plane}");
                    return -1; // Invalid layer
            }
        }

        /// <summary>The pane (splitscreen component) that shows this volume.</summary>
        private SplitscreenComponentController FindPaneController() =>
            Object.FindObjectsOfType<SplitscreenComponentController>().FirstOrDefault(c => c.SplitscreenViewModel == volumetricAssetViewModel.ParentSplitscreenViewModel);

        private void OnFullButtonClicked(string plane)
        {

            // Both view models must exist before any branch runs.
            if (volumetricAssetViewModel == null)
            {
                Debug.LogError("VolumetricAssetViewModel is null. Cannot process full button click.");
                return;
            }

            if (volumetricAssetViewModel.ParentSplitscreenViewModel == null)
            {
                Debug.LogError("ParentSplitscreenViewModel is null on VolumetricAssetViewModel. Cannot process full button click.");
                return;
            }

            string normalizedPlane = plane.ToLower();
            if (normalizedPlane == "xy" || normalizedPlane == "xz" || normalizedPlane == "yz")
            {
                // A pane sharing this asset's splitscreen view model gets the region-growing
                // preview and the method returns; otherwise the splitscreen view model's own
                // full-screen display is used.
                SplitscreenComponentController splitController = FindPaneController();
                if (splitController != null && splitController.SplitscreenViewModel == volumetricAssetViewModel.ParentSplitscreenViewModel)
                {
                    splitController.ShowOrthoPreviewWithRegionGrowing(normalizedPlane);
                    return; // Exit after handling with region growing
                }
                // Fallback to original immersive viewer if region-growing handler path isn't applicable
                volumetricAssetViewModel.ParentSplitscreenViewModel.DisplaySlicingPlaneFullScreen(volumetricAssetViewModel, normalizedPlane);
            }
            else if (normalizedPlane == "custom")
            {

                // Check if CustomSlicingPlane layer exists
                int customLayer = LayerMask.NameToLayer("CustomSlicingPlane");
                // The custom plane is only shown full screen when the CustomSlicingPlane layer is
                // defined in the project.
                if (customLayer != -1)
                {
                    SplitscreenComponentController splitController = FindPaneController();
                    if (splitController != null && splitController.SplitscreenViewModel == volumetricAssetViewModel.ParentSplitscreenViewModel)
                    {
                        splitController.ShowOrthoPreviewWithRegionGrowing(normalizedPlane);
                        return; // Exit after handling with region growing
                    }
                    // Fallback to original immersive viewer if region-growing handler path isn't applicable
                    volumetricAssetViewModel.ParentSplitscreenViewModel.DisplaySlicingPlaneFullScreen(volumetricAssetViewModel, normalizedPlane);
                }
                else
                {
                    Debug.LogWarning("CustomSlicingPlane layer not found. Cannot display custom plane in full screen.");
                }
            }
            else
            {
                // Unknown keys only log a warning.
                Debug.LogWarning($"OnFullButtonClicked received an unknown or unhandled plane: {plane}");
            }
        }

        /// <summary>
        /// Handles the dot button click - places a green dot at the rotation center.
        /// </summary>
        private void OnDotButtonClicked()
        {
            // Dot placement belongs to the pane controller, which also keeps the dots that
            // OnPlaneButtonClicked later reads.
            Debug.Log("[VolumetricOrthographicController] Dot button clicked - placing green dot at rotation center");

            // Find the SplitscreenComponentController to place the green dot
            SplitscreenComponentController splitController = FindPaneController();
            if (splitController != null)
            {
                splitController.PlaceGreenDot();
            }
            else
            {
                Debug.LogWarning("[VolumetricOrthographicController] Could not find SplitscreenComponentController for dot placement");
            }
        }


        /// <summary>
        /// Removes all earlier custom planes first, then needs exactly three green dots, builds one
        /// slicing plane per VolumeRenderedObject at the dots' centroid, prepares its material,
        /// stores the base point and normal, resets the plane slider and sets up the custom ortho
        /// camera and culling layers. Teardown runs before the dot check, so a click with the wrong
        /// number of dots still removes existing planes.
        /// </summary>
        private void OnPlaneButtonClicked()
        {
            // First destroy all existing slicing planes and custom points before creating new ones
            foreach (var plane in slicingPlaneTransforms)
            {
                if (plane != null && plane.gameObject != null)
                {
                    // Destroy takes effect at the end of the frame; the list is cleared right
                    // after so no handler reaches the doomed objects.
                    UnityEngine.Object.Destroy(plane.gameObject);
                }
            }
            slicingPlaneTransforms.Clear();

            // Also destroy custom points
            foreach (var point in customPlanes)
            {
                if (point != null && point.gameObject != null)
                {
                    UnityEngine.Object.Destroy(point.gameObject);
                }
            }
            customPlanes.Clear();

            if (volumetricAssetViewModel != null)
            {
                // The asset view model's cleanup also runs before new planes are built.
                volumetricAssetViewModel.OnDestroyCleanup();
            }

            Debug.Log("[VolumetricOrthographicController] Plane button clicked - attempting to create cross section plane through 3 green dots");

            int customLayer = LayerMask.NameToLayer("CustomSlicingPlane");

            // Get the splitscreen controller to access green dots
            SplitscreenComponentController splitController = FindPaneController();
            if (splitController == null)
            {
                Debug.LogWarning("Could not find SplitscreenComponentController");
                return;
            }

            // Get green dots
            IReadOnlyList<GameObject> dots = splitController.GetGreenDots();
            // e.g. two dots log "Current count: 2" and stop; no new plane is created.
            if (dots == null || dots.Count != 3)
            {
                Debug.LogWarning("Need exactly 3 green dots to define a plane. Current count: " + (dots != null ? dots.Count : 0));
                return;
            }

            // Calculate points and normal
            Vector3 p0 = dots[0].transform.position;
            Vector3 p1 = dots[1].transform.position;
            Vector3 p2 = dots[2].transform.position;
            // The cross product of two triangle edges gives the plane normal, e.g. p0=(0,0,0),
            // p1=(1,0,0), p2=(0,1,0) gives (0,0,1); colinear or coincident dots give a near-zero
            // vector that normalized turns into zero.
            Vector3 normal = Vector3.Cross(p1 - p0, p2 - p0).normalized;
            if (normal == Vector3.zero)
            {
                Debug.LogWarning("Green dots are colinear; cannot define a plane.");
                return;
            }

            // Find all VolumeRenderedObjects to create one slicing plane per volume
            VolumeRenderedObject[] volumes = UnityEngine.Object.FindObjectsOfType<VolumeRenderedObject>();
            this.customPlanes.Clear(); // Clear existing planes

            // Centroid of the three green dots
            Vector3 center = (p0 + p1 + p2) / 3f;
            // Centroid example: dots (0,0,0), (1,0,0), (0,1,0) give (1/3, 1/3, 0); every volume
            // gets a plane with this same pose.
            foreach (var vol in volumes)
            {
                // The prefab is loaded from Resources on each pass; when it is missing, an error
                // is logged once per volume and no plane is made.
                GameObject prefab = Resources.Load<GameObject>("SlicingPlane");
                if (prefab != null)
                {
                    GameObject planeObj = UnityEngine.Object.Instantiate(prefab);
                    planeObj.transform.position = center;
                    // LookRotation points the object's +Z along the normal, and the extra 90°
                    // about X first turns local up onto +Z, so the plane's local up ends up along
                    // the normal.
                    planeObj.transform.rotation = Quaternion.LookRotation(normal) * Quaternion.Euler(90, 0, 0);
                    // Every custom plane uses a uniform 0.2 scale.
                    planeObj.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);

                    // Detaches with worldPositionStays true, so the pose set above is kept and the
                    // plane becomes a root object.
                    planeObj.transform.SetParent(null, true);

                    // Tracking it lets hide, focus-out, the plane slider and the next plane click
                    // reach this plane.
                    slicingPlaneTransforms.Add(planeObj.transform);

                    planeObj.name = "SlicingPlane(Clone)";
                    // Only the root object's layer is changed; children keep their own layers.
                    int customSlicingLayer = LayerMask.NameToLayer("CustomSlicingPlane");
                    if (customSlicingLayer != -1)
                    {
                        planeObj.layer = customSlicingLayer;
                        Debug.Log($"Set SlicingPlane layer to CustomSlicingPlane (layer {customSlicingLayer})");
                    }
                    else
                    {
                        Debug.LogWarning("CustomSlicingPlane layer not found! Please add this layer in the Layer settings.");
                    }

                    SlicingPlane slicingPlane = planeObj.GetComponent<SlicingPlane>();
                    if (slicingPlane != null)
                    {
                        // Links the plane to this volume; the lookup further down uses this link
                        // to find the plane of this controller's own volume.
                        slicingPlane.targetObject = vol;

                        MeshRenderer meshRenderer = planeObj.GetComponent<MeshRenderer>();
                        if (meshRenderer != null)
                        {
                            // Use reflection to set the private meshRenderer field
                            var meshRendererField = typeof(SlicingPlane).GetField("meshRenderer",
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            if (meshRendererField != null)
                            {
                                // Stores the renderer found on the same GameObject into the
                                // component.
                                meshRendererField.SetValue(slicingPlane, meshRenderer);
                            }

                            // Call Start method to initialize properly
                            slicingPlane.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
                        }
                    }

                    // Material setup runs only when the plane has a MeshRenderer.
                    MeshRenderer mr = planeObj.GetComponent<MeshRenderer>();
                    if (mr != null)
                    {
                        planeObj.SetActive(true);

                        // Ensure the shader is accessible
                        if (mr.sharedMaterial == null || mr.sharedMaterial.shader == null)
                        {
                            Debug.LogError("SlicingPlane material or shader is missing!");
                        }
                        else
                        {
                            Debug.Log($"SlicingPlane shader: {mr.sharedMaterial.shader.name}");
                        }

                        // Assigning to material gives this renderer its own instance, so the
                        // textures and matrices set below affect only this plane.
                        mr.material = new Material(mr.sharedMaterial); // Use a copy to avoid modifying the shared material
                        Material mat = mr.material;

                        // Ensure the material uses the correct shader
                        if (!mat.shader.name.Contains("Slice"))
                        {
                            Shader sliceShader = Shader.Find("VolumeRendering/SliceRenderingShader");
                            if (sliceShader != null)
                            {
                                mat.shader = sliceShader;
                                Debug.Log("Assigned SliceRenderingShader to material");
                            }
                            else
                            {
                                Debug.LogError("Could not find VolumeRendering/SliceRenderingShader!");
                            }
                        }

                        // The data texture and transfer function texture come from the volume this
                        // plane slices; either is skipped when absent.
                        if (vol.dataset != null)
                        {
                            Texture3D dataTex = vol.dataset.GetDataTexture();
                            mat.SetTexture("_DataTex", dataTex);
                        }
                        if (vol.transferFunction != null)
                        {
                            Texture2D tfTex = vol.transferFunction.GetTexture();
                            mat.SetTexture("_TFTex", tfTex);
                        }
                        // The volume container object's transform is preferred over the volume's
                        // own when it exists.
                        Transform targetTransform = (vol.volumeContainerObject != null) ? vol.volumeContainerObject.transform : vol.transform;
                        mat.SetMatrix("_parentInverseMat", targetTransform.worldToLocalMatrix);
                        // _planeMat takes the plane pose at creation and _parentInverseMat the
                        // volume's world-to-local matrix.
                        mat.SetMatrix("_planeMat", planeObj.transform.localToWorldMatrix);

                        // Force the SlicingPlane component to update immediately
                        slicingPlane.SendMessage("Update", SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    Debug.LogError("SlicingPlane prefab not found in Resources");
                }
            }

            // Check if we have any slicing planes
            if (slicingPlaneTransforms.Count == 0)
            {
                // No volumes or a missing prefab leave the list empty; the slider is left as it
                // was and basePoint and planeNormal keep their earlier values.
                Debug.LogWarning("No slicing planes created - aborting slider setup");
                return;
            }


            // Store base point and normal for slider-controlled plane movement
            basePoint = center;
            // Stored only once at least one plane exists, and used by OnPlaneSliderChanged.
            planeNormal = normal;

            // The slider is shown and set to 0 without notification, so OnPlaneSliderChanged does
            // not fire; 0 matches the planes already sitting on the centroid.
            View.SetPlaneSliderVisible(true);
            View.UpdatePlaneSliderWithoutNotify(0f);

            // Set up custom ortho camera for rendering the slicing plane
            if (volumetricAssetViewModel != null && slicingPlaneTransforms.Count > 0)
            {
                // Create custom ortho camera for this volume's own slicing plane
                var plane = slicingPlaneTransforms.Find(p => p.GetComponent<SlicingPlane>()?.targetObject == volumetricAssetViewModel.VolObj);
                // Null when this asset's VolObj is not among the found volumes; the camera setup
                // is then skipped, but the delayed coroutine still starts.
                if (plane != null)
                {
                    var slicingPlane = plane.GetComponent<UnityVolumeRendering.SlicingPlane>();
                    if (slicingPlane != null)
                    {
                        // The camera and texture are built and the view refreshed at once; the
                        // coroutine below updates the camera again at the end of the frame.
                        volumetricAssetViewModel.CreateCustomOrthoCameraAndTexture(slicingPlane);
                        Debug.Log("Created custom ortho camera and texture for custom plane viewing");

                        // Force immediate update of the CustomOrtho display to show the plane
                        if (currentVolumetricAssetSettingViewModel != null)
                        {
                            View.Display(currentVolumetricAssetSettingViewModel);
                            Debug.Log("Immediately updated view to show custom plane");
                        }
                    }
                }

                // Delay the custom ortho camera setup to allow all components to initialize
                StartCoroutine(SetupCustomOrthoCameraDelayed());
            }

            // Ensure main camera displays all slicing plane layers for immersive full-screen view
            if (Camera.main != null && customLayer != -1)
            {
                // OR-ing the layer bit adds it to the main camera's mask, e.g. layer 8 sets bit
                // 1<<8 = 256; setting a bit that is already set leaves the mask unchanged.
                Camera.main.cullingMask |= (1 << customLayer);
            }
            // Ensure main camera always displays both slicing plane layers
            int customSlicingLayerMask = LayerMask.NameToLayer("CustomSlicingPlane");
            if (Camera.main != null && customSlicingLayerMask != -1)
            {
                // Sets the same CustomSlicingPlane bit on the main camera.
                Camera.main.cullingMask |= (1 << customSlicingLayerMask);
            }

            // Ensure custom slicing plane layers are always layered for rendering
            if (volumetricAssetViewModel != null && volumetricAssetViewModel.ParentSplitscreenViewModel != null)
            {
                // Add custom layers to the slicing visualization pipeline
                if (customLayer != -1)
                {
                    // Adds the CustomSlicingPlane layer to the parent splitscreen's culling.
                    volumetricAssetViewModel.ParentSplitscreenViewModel.AddCullingLayer(customLayer);
                }

                // Also add the dedicated CustomSlicingPlane layer if it exists
                int actualCustomLayer = LayerMask.NameToLayer("CustomSlicingPlane");
                if (actualCustomLayer != -1)
                {
                    // Same CustomSlicingPlane layer, looked up again by name.
                    volumetricAssetViewModel.ParentSplitscreenViewModel.AddCullingLayer(actualCustomLayer);
                }
            }
        }


        /// <summary>
        /// Handles the apply button click - applies stored 3D rendering values to slice renderings.
        /// </summary>
        private void OnApplyButtonClicked()
        {
            // The work is done by the asset view model; this handler only guards against a missing
            // view model.
            Debug.Log("[VolumetricOrthographicController] Apply button clicked - applying 3D rendering values to all orthoslice renderings");

            if (volumetricAssetViewModel == null)
            {
                Debug.LogWarning("[VolumetricOrthographicController] Apply clicked but ViewModel is null");
                return;
            }

            // Call the ViewModel method to apply the stored 3D rendering settings to all slice renderings
            volumetricAssetViewModel.ApplyVisualSettingsToSlicePlanes();
        }


        /// <summary>
        /// Handles the plane slider value change - moves all slicing planes up/down the normal.
        /// </summary>
        private void OnPlaneSliderChanged(float value)
        {
            // If planes are hidden (button pressed), hide the standard planes and show the custom slicing planes
            if (arePlanesHidden)
            {
                // With no key, all three standard planes and their layers are hidden, and the
                // spawned custom planes are reactivated.
                SetStandardPlaneVisibility();
                foreach (var plane in slicingPlaneTransforms)
                {
                    if (plane?.gameObject != null)
                        plane.gameObject.SetActive(true);
                }
            }

            // Update all slicing planes in real-time as slider changes
            Vector3 offset = planeNormal * value;
            // Positions are set from basePoint each time, not added up, e.g. base (1,1,1), normal
            // (0,0,1) and value -0.5 give (1,1,0.5) whatever the earlier values were; rotation is
            // untouched, and an empty list makes this a no-op.
            for (int i = 0; i < slicingPlaneTransforms.Count; i++)
            {
                var plane = slicingPlaneTransforms[i];
                if (plane != null && plane.gameObject != null)
                {
                    plane.position = basePoint + offset;
                }
            }

            // Update the ViewModel's custom ortho camera for real-time updates
            if (volumetricAssetViewModel != null && volumetricAssetViewModel.customOrthoCamera != null)
            {
                // The custom ortho camera follows the planes only when it was created by the plane
                // button.
                volumetricAssetViewModel.UpdateCustomOrthoCamera();
            }
        }

        /// <summary>
        /// Coroutine to set up custom ortho camera with proper timing after all components are ready.
        /// </summary>
        private System.Collections.IEnumerator SetupCustomOrthoCameraDelayed()
        {
            // Wait for the end of the frame to ensure all Update methods have run
            yield return new WaitForEndOfFrame();

            // Runs after the frame's rendering and re-checks the camera, since it may not exist
            // when this resumes.
            if (volumetricAssetViewModel != null && volumetricAssetViewModel.customOrthoCamera != null)
            {
                // Force an immediate update of the custom ortho camera
                volumetricAssetViewModel.UpdateCustomOrthoCamera();
                Debug.Log("Custom ortho camera setup completed with proper positioning and rendering");

                // Force the view to refresh and show the custom plane texture
                if (currentVolumetricAssetSettingViewModel != null)
                {
                    // Refreshes the view so the custom plane texture appears once the camera has
                    // been updated.
                    View.Display(currentVolumetricAssetSettingViewModel);
                    Debug.Log("Triggered view update to display custom plane");
                }
            }
        }
    }
}
