using System;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.ViewModels;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

namespace Dravinor
{
    /// <summary>
    /// Label View Model
    /// </summary>
    /// <seealso cref="Dravinor.ViewModels.ViewModel" />
    /// <seealso cref="Dravinor.ViewModels.ILoadableViewModel" />
    public class LabelViewModel : ViewModel, ILoadableViewModel
    {
        /// <summary>
        /// Values are converted with Convert.ToBoolean when a label is created, so HIDDEN must stay
        /// 0 (false) and SHOW must stay 1 (true). Reordering these values would invert the
        /// background and text visibility.
        /// </summary>
        public enum LABEL_STATUS
        {
            HIDDEN,
            SHOW
        }

        public enum PIN_LABEL_EVENT
        {
            CLICK,
            HOVER,
        }

        public const string PIN_TEXT_GAME_OBJECT = "pinMesh";
        public const string PIN_BACKGROUND_GAME_OBJECT = "pinQuad";

        public const string LABEL_TEXT_GAME_OBJECT = "textMesh";
        public const string LABEL_BACKGROUND_GAME_OBJECT = "Quad";

        public const string LINE_RENDERER_GAME_OBJECT = "LineRenderer";

        private const string LABEL_PARENT_TAG = "LabelParent";

        /// <summary>
        /// The active tag doubles as the "label shown" flag. ToggleLabel, ShowLabelText and
        /// ResetMaterialForLabel read it to decide whether text and background stay visible.
        /// </summary>
        private const string LABEL_ACTIVE_TAG = "ActiveLabel";
        private const string LABEL_INACTIVE_TAG = "InactiveLabel";

        private const int DEFAULT_PIN_INDEX = 0;

        /// <summary>
        /// The label parent gameobject which is the parent of the associated GameObjects.
        /// </summary>
        private GameObject labelParent;

        /// <summary>
        /// The label parent component
        /// </summary>
        private LabelParent labelParentComponent;

        private TextMeshPro textComponent; // This stores the instantiated label text component

        /// <summary>
        /// Gets the label model.
        /// </summary>
        /// <value>
        /// The label model.
        /// </value>
        public LabelModel LabelModel { get; private set; }

        /// <summary>
        /// Gets the game object.
        /// </summary>
        /// <value>
        /// The game object.
        /// </value>
        public GameObject GameObject { get; private set; }


        /// <summary>
        /// The index of the pin, shown in the label (also when the label is collapsed into a pin)
        /// </summary>
        public int PinIndex { get; set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public string Text {
            get => LabelModel.Name;
            set {
                // Check if the text needs to be updated
                if (textComponent == null)
                {
                    // Before Load the text component does not exist, so assignments are dropped
                    // and LabelModel.Name is left unchanged as well.
                    return;
                }

                // The value is compared against the displayed text, so setting the same name again
                // neither writes the model nor raises a change.
                if(textComponent.text != value)
                {
                    // Update the text in the component and the LabelModel
                    textComponent.text = value;
                    LabelModel.Name = value;

                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether gets or sets the visibility.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public bool Visibility
        {
            get => LabelModel.Visibility;
            set
            {
                //update only when model is loaded and value changed
                if (LabelModel.Visibility != value && IsLoaded)
                {
                    GameObject.SetActive(value);
                    LabelModel.Visibility = value;
                    RegisterChange();

                }
            }
        }

        /// <summary>
        /// The label asset load status
        /// </summary>
        private LoadStatus assetLoadStatus;

        /// <summary>
        /// Gets the asset load status.
        /// </summary>
        /// <value>
        /// The asset load status.
        /// </value>
        public LoadStatus AssetLoadStatus
        {
            get => assetLoadStatus;
            protected set
            {
                // Only real transitions raise a change notification.
                if (assetLoadStatus != value)
                {
                    assetLoadStatus = value;
                    RegisterChange();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loaded; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoaded {
            get
            {
                var assetLoadStatus = this.AssetLoadStatus;
                // Loads from the cache and from the server both count as loaded; NotLoaded and
                // Loading do not.
                return !(assetLoadStatus != LoadStatus.LoadedFromCache && assetLoadStatus != LoadStatus.LoadedFromServer);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is loading.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is loading; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoading => this.AssetLoadStatus == LoadStatus.Loading;

        /// <summary>
        /// Gets the look at component.
        /// </summary>
        /// <value>
        /// The look at component.
        /// </value>
        public LookAt LookAtComponent { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelViewModel"/> class.
        /// </summary>
        /// <param name="LabelModel">The label model.</param>
        public LabelViewModel(LabelModel LabelModel)
        {
            Id = LabelModel.Id;
            this.LabelModel = LabelModel;
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public void Load()
        {
            // Don't load if this load is already in progress or was already loaded
            if (this.IsLoaded || this.IsLoading)
            {
                return;
            }

            // This is set before any objects are created, so a second Load call during this one
            // returns early instead of instantiating a duplicate label.
            AssetLoadStatus = LoadStatus.Loading;
      
            // Find the GameObject in scene to parent the new one
            labelParent = GameObject.FindGameObjectWithTag(LABEL_PARENT_TAG);
            labelParentComponent = labelParent.GetComponent<LabelParent>();                   // Get the LabelParent component
            CreateLabelObject(labelParentComponent.GetLabelPrefab(), LABEL_STATUS.SHOW);      // Create new Label
            // Load is the only place the model's initial visibility reaches the object, because
            // the Visibility setter ignores changes until the label is loaded.
            GameObject.SetActive(LabelModel.Visibility);                                      // Set Visibility
            // SetParent keeps world position by default, so the position computed in
            // CreateLabelObject survives the reparenting.
            GameObject.transform.SetParent(labelParent.transform);                            // Set Parent

            // From here on IsLoaded is true, which enables the Visibility setter and Unload.
            AssetLoadStatus = LoadStatus.LoadedFromCache;
        }

        /// <summary>
        /// Handles the creation of the label from the prefab. Sets the text and position
        /// </summary>
        /// <param name="labelPrefab">The label prefab game object</param>
        /// <param name="currentLabelStatus">The current label status, to set the initial visibility of the background objects</param>
        private void CreateLabelObject(GameObject labelPrefab, LABEL_STATUS currentLabelStatus = LABEL_STATUS.SHOW)
        {
            // If no label is given, skip it
            if (labelPrefab == null)
            {
                return;
            }

            // Insantiate the label prefab
            GameObject = GameObject.Instantiate(labelPrefab);

            // Get the TextMeshPro components
            TextMeshPro[] textMuestPros = GameObject.GetComponentsInChildren<TextMeshPro>();

            // This padding is added to both text measurements below before they are scaled to
            // world units.
            Vector2 padding = new Vector2(5f, 5f);

            // Iterate over the children (only including the child labels)
            Vector2 labelNamePadding = new Vector2(0f, 0f);
            Vector2 pinIndexPadding = new Vector2(0f, 0f);
            foreach (TextMeshPro textMeshPro in textMuestPros)
            {
                if (textMeshPro.name == PIN_TEXT_GAME_OBJECT)
                {
                    // PIN COMPONENT:
                    // Set the pin text to the pin index
                    textMeshPro.text = this.PinIndex.ToString();

                    // Calculate the light background width
                    pinIndexPadding = GameObject.GetComponentInChildren<TextMeshPro>().GetPreferredValues(textMeshPro.text) + padding;
                } else
                {
                    // LABEL TEXT COMPONENT:
                    // Set the label name text
                    textMeshPro.text = this.LabelModel.Name;

                    // The text component of the label was instantiated, save for later access
                    textComponent = textMeshPro;

                    // Calculate the label background width
                    labelNamePadding = GameObject.GetComponentInChildren<TextMeshPro>().GetPreferredValues(textMeshPro.text) + padding;
                }
            }
            
            Transform[] children = GameObject.GetComponentsInChildren<Transform>(true);

            // Variables for enlargement of the backgrounds
            const float scaleFactorNameLabel = 0.009f;
            const float scaleFactorPinLabel = 0.004f;

            // This converts text units to local scale. Example: a preferred width of 95 plus 5
            // padding gives 100, and 100 times 0.009 gives a background 0.9 wide.
            float width = labelNamePadding.x * scaleFactorNameLabel;
            float height = labelNamePadding.y * scaleFactorNameLabel;
            // The pin background is square, so both of its sides come from this one value.
            // Example: a preferred height of 20 plus 5 padding, times 0.004, gives 0.1.
            float pinIndexWidth = pinIndexPadding.y*scaleFactorPinLabel;

            foreach (Transform child in children)
            {
                if (child.name == LABEL_BACKGROUND_GAME_OBJECT)
                {
                    // LABEL LABEL BACKGROUND:
                    // Calculate the text width and increase the scale to better display the text
                    child.transform.localScale = new Vector3(width, height, child.transform.localScale.z * 0.01f);
                    // The centre offset puts the background beside the pin: half its own width,
                    // plus half the pin width, plus a 0.005 gap. Example: 0.45 + 0.05 + 0.005 =
                    // 0.505.
                    child.transform.localPosition = new Vector3(width/2 + pinIndexWidth/2 + 0.005f, 0, 0);

                    // Set the visibility of the object
                    child.gameObject.SetActive(System.Convert.ToBoolean(currentLabelStatus));
                }
                else if (child.name == LABEL_TEXT_GAME_OBJECT)
                {
                    // LABEL TEXT COMPONENT POSITION:
                    child.transform.localPosition = new Vector3(width / 2 + pinIndexWidth / 2 + 0.005f, 0, -0.001f);

                    // Set the visibility of the object
                    child.gameObject.SetActive(System.Convert.ToBoolean(currentLabelStatus));;
                } else if (child.name == PIN_BACKGROUND_GAME_OBJECT)
                {
                    // LABEL ENLARGEMENT OF PIN BACKGROUND:
                    child.transform.localScale = new Vector3(pinIndexWidth, pinIndexWidth, child.transform.localScale.z * 0.01f);
                }
            }
            
            // Set the label's position in the world space
            GameObject.transform.position = new Vector3(LabelModel.EndPos.x, LabelModel.EndPos.y, LabelModel.EndPos.z);
            
            // Negating X and Z equals half a turn about Y, so the label faces the other way
            // without being mirrored.
            GameObject.transform.localScale = new Vector3(-1, 1, -1);

            // Get line renderer and setting up the material
            LineRenderer lineRenderer = GameObject.GetComponentInChildren<LineRenderer>();
            lineRenderer.material.color = new Color(0.8f, 0.05f, 0f, 0.6f);
            // Each label gets its own material, so the colour changes on hover affect only this
            // line.
            Material newMat = new Material(Shader.Find("Unlit/Color"));
            newMat.color = new Color(0.8f, 0.05f, 0f, 0.6f);
            lineRenderer.material = newMat;

            // Set the positions of the line renderer component
            lineRenderer.SetPosition(0, this.LabelModel.StartPos);
            // The leader line runs from StartPos to 1.4 of the way toward EndPos and stops short
            // of the label, which sits at 1.5. Example: StartPos (0,0,0) and EndPos (0,1,0) give a
            // line end at (0,1.4,0) and the label at (0,1.5,0).
            lineRenderer.SetPosition(1,this.LabelModel.StartPos + 1.4f*(LabelModel.EndPos - LabelModel.StartPos));
            lineRenderer.startWidth = 0.002f;
            lineRenderer.endWidth = 0.002f;

            // This final position replaces the one set from EndPos above.
            GameObject.transform.position = LabelModel.StartPos + 1.5f*(LabelModel.EndPos - LabelModel.StartPos);

            // When the pool has no layer for this asset, the prefab's own layers are kept.
            if (AppSession.TryGetLayerFromPool(this.LabelModel.AssetId, out int layer))
            {
                GameObject.RecurseAssignLayer(layer);
            }

            // *** Some Special Actions to make Labal Clickable *** 
            // Set Tag to LabelObject, so measurement ray will not intercept it on click
            // Actually below tag will enable clicking on label.
            GameObject.tag = LABEL_ACTIVE_TAG;

            // Add the look at component, to let the labels adjust their orientation
            LookAtComponent = GameObject.AddComponent<LookAt>();

            // Set the name of the label to the Id
            GameObject.name = Id;
        }

        /// <summary>
        /// Unloads this instance
        /// </summary>
        public void Unload()
        {
            // If not loaded, skip
            if(!IsLoaded)
            {
                return;
            }

            // Destroy the GameObject
            GameObject.Destroy(GameObject);

            // Reset Pin Index
            PinIndex = DEFAULT_PIN_INDEX;

            // Update load status
            AssetLoadStatus = LoadStatus.NotLoaded;
        }

        /// <summary>
        /// Sets the hover material for pin.
        /// </summary>
        /// <param name="labelObject">The label game object.</param>
        public static void SetHoverMaterialForLabel(GameObject labelObject)
        {
            GameObject pinBackground = null;
            GameObject lineRenderer = null;

            // Find all required objects
            foreach (Transform child in labelObject.transform)
            {
                if (child.name == LabelViewModel.PIN_BACKGROUND_GAME_OBJECT)
                {
                    pinBackground = child.gameObject;
                }
                else if (child.name == LabelViewModel.LINE_RENDERER_GAME_OBJECT)
                {
                    lineRenderer = child.gameObject;
                }
            }

            // Return on null components
            if (pinBackground == null || lineRenderer == null)
            {
                // Without both children, nothing changes, not even the visibility of the label
                // text.
                return;
            }

            // Get components
            MeshRenderer meshRenderer = pinBackground.GetComponent<MeshRenderer>();
            LineRenderer lineRendererComponent = lineRenderer.GetComponent<LineRenderer>();

            // Reset all materials of the label before changing in order to apply the right material
            ResetMaterialForLabel(labelObject);
            ToggleLabel(labelObject, LabelViewModel.PIN_LABEL_EVENT.HOVER);

            // Set pin material
            meshRenderer.sharedMaterial = labelObject.GetComponentInParent<LabelParent>().GetPinBackgroundActiveMaterial();

            // Set line renderer color to red - also change the line size (thickness)
            lineRendererComponent.material.color = new Color(1f, 0f, 0f, 1f);
            // Only the end width grows, so the line thickens toward the label;
            // ResetMaterialForLabel restores 0.002.
            lineRendererComponent.endWidth = 0.01f;
        }

        /// <summary>
        /// Sets the original material for label.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        public static void ResetMaterialForLabel(GameObject labelObject)
        {
            GameObject pinBackground = null;
            GameObject lineRenderer = null;
            GameObject labelText = null;
            GameObject labelBackground = null;

            // Iterate over childs of the label game object to find relevant components
            foreach (Transform child in labelObject.transform)
            {
                if (child.name == PIN_BACKGROUND_GAME_OBJECT)
                {
                    pinBackground = child.gameObject;
                }
                else if (child.name == LINE_RENDERER_GAME_OBJECT)
                {
                    lineRenderer = child.gameObject;
                }
                else if (child.name == LABEL_TEXT_GAME_OBJECT)
                {
                    labelText = child.gameObject;
                }
                else if (child.name == LABEL_BACKGROUND_GAME_OBJECT)
                {
                    labelBackground = child.gameObject;
                }
            }

            // Return on null components
            if (pinBackground == null || lineRenderer == null || labelText == null || labelBackground == null)
            {
                // All four children must exist; otherwise neither the materials nor the visibility
                // are reset.
                return;
            }

            // Get components
            MeshRenderer meshRenderer = pinBackground.GetComponent<MeshRenderer>();
            LineRenderer lineRendererComponent = lineRenderer.GetComponent<LineRenderer>();

            // Assign materials to components
            if (meshRenderer != null && meshRenderer.material != null)
            {
                meshRenderer.sharedMaterial = labelObject.GetComponentInParent<LabelParent>().GetPinBackgroundMaterial();
            }

            // Test for line renderer just to make sure 
            if (lineRendererComponent != null && lineRendererComponent.material != null)
            {
                lineRendererComponent.material.color = new Color(0.8f, 0.05f, 0f, 0.6f);
                lineRendererComponent.endWidth = 0.002f;
            }

            // If its not active hide both
            if (!labelObject.CompareTag(LABEL_ACTIVE_TAG))
            {
                labelText.SetActive(false);
                labelBackground.SetActive(false);
            }
        }

        /// <summary>
        /// Toggles the pin label content, e.g. text and the labelBackground in normal and hover mode.
        /// </summary>
        /// <param name="labelObject">The label object.</param>
        /// <param name="pinLabelEvent">The pin label event.</param>
        public static void ToggleLabel(GameObject labelObject, PIN_LABEL_EVENT pinLabelEvent = PIN_LABEL_EVENT.CLICK)
        {
            GameObject labelBackground = null;
            GameObject labelText = null;

            // Iterate over all childs and find the components
            foreach (Transform child in labelObject.transform)
            {
                if (child.name == LABEL_BACKGROUND_GAME_OBJECT)
                {
                    labelBackground = child.gameObject;
                }
                else if (child.name == LABEL_TEXT_GAME_OBJECT)
                {
                    labelText = child.gameObject;
                }
            }

            // Return on null components
            if (labelBackground == null || labelText == null)
            {
                return;
            }

            // A click flips between the active and inactive tag and shows or hides the text and
            // background to match.
            if (pinLabelEvent == PIN_LABEL_EVENT.CLICK)
            {
                // If label is not active, set it active
                if (!labelObject.CompareTag(LABEL_ACTIVE_TAG))
                {
                    labelObject.tag = LABEL_ACTIVE_TAG;
                    labelBackground.SetActive(true);
                    labelText.SetActive(true);
                }
                else
                {
                    labelObject.tag = LABEL_INACTIVE_TAG;
                    labelBackground.SetActive(false);
                    labelText.SetActive(false);
                }

            }
            else if (pinLabelEvent == PIN_LABEL_EVENT.HOVER && !labelObject.CompareTag(LABEL_ACTIVE_TAG))
            {
                // If label is not displayed, show it and return to previous state after hover ends
                if (!labelBackground.activeInHierarchy)
                {
                    labelBackground.SetActive(true);
                }
                
                if(!labelText.activeInHierarchy)
                {
                    labelText.SetActive(true);
                }

            }
        }

        /// <summary>
        /// Shows the label text and background
        /// </summary>
        /// <param name="labelObject">The label game object</param>
        public static void ShowLabelText(GameObject labelObject)
        {
            // If it is already active there is no reason to call this function
            if (labelObject.CompareTag(LABEL_ACTIVE_TAG))
            {
                return;
            }

            GameObject labelBackground = null;
            GameObject labelText = null;

            // Iterate over all childs and find the components
            foreach (Transform child in labelObject.transform)
            {
                if (child.name == LABEL_BACKGROUND_GAME_OBJECT)
                {
                    labelBackground = child.gameObject;
                }
                else if (child.name == LABEL_TEXT_GAME_OBJECT)
                {
                    labelText = child.gameObject;
                }
            }

            // Return on null components
            if (labelBackground == null || labelText == null)
            {
                return;
            }

            // The tag is set together with the objects, so a later click on this label hides it
            // again.
            labelObject.tag = LABEL_ACTIVE_TAG;
            labelBackground.SetActive(true);
            labelText.SetActive(true);
        }

        /// <summary>
        /// Shows the label text and background
        /// </summary>
        public void ShowLabelText()
        {
            LabelViewModel.ShowLabelText(this.GameObject);
        }
    } // public class LabelViewModel

} //namespace "Dravinor"
