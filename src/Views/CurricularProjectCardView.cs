/*
 * Renders one project as a card. Display stores the ProjectModel and then fills the name, creator,
 * viewed badge, asset-type icons, owner and workspace thumbnails, and an image slider of the
 * project's assets. Display relies on the fields bound in Init. A click on the wrapper element
 * raises EvtProjectClick with the stored project's Id.
 */
using System;
using System.Collections.Generic;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.UIComponent;

using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    public class CurricularProjectCardView : View
    {
        //consts
        private const string CURRICULA_CONTAINER_IN_CARD = "curricula-wrapper";
        private const string CURRICULA_CARD_UXML_PATH = "Uxml/CurriculaCard";
        private const string CURRICULA_PROJECT_NAME_IN_CARD = "curricula-project-name";
        private const string CURRICULA_PROJECT_CREATOR_IN_CARD = "curricula-project-creator";
        private const string CURRICULA_DOWNLOADING_STATUS_IN_CARD = "curricular-downloading-status";
        private const string CURRICULA_RADIAL_PROGRESS = "curricula-radial-progress";
        private const string CURRICULA_COMPLETED_DOWNLOAD_STATUS_IN_CARD = "curricular-completed-download-status";
        private const string CURRICULA_SURFACE_ICON_IN_CARD = "curricula-surface-asset-icon";
        private const string CURRICULA_VOLUMETRIC_ICON_IN_CARD = "curricula-volumetric-asset-icon";
        private const string CURRICULA_LABEL_ICON_IN_CARD = "curricula-label-asset-icon";
        private const string CURRICULA_MULTIMEDIA_ICON_IN_CARD = "curricula-multimedia-asset-icon";
        private const string CURRICULA_OWER_THUMBNAIL_IN_CARD = "curricula-owner-thumbnail";
        private const string CURRICULA_WORKSPACE_THUMBNAIL_IN_CARD = "curricula-workspace-thumbnail";
        private const string CURRICULA_OWER_NAME_IN_CARD = "curricula-owner-name";
        private const string CURRICULA_IMAGE_SLIDER_IN_CARD = "curricula-image-slider";

        //events
        public event Action<string> EvtProjectClick = (projectId) => { };

        //var
        private CustomLabel name;
        private CustomLabel creatorName;

        private VisualElement container;

        private VisualElement completedDownloadStatus;

        private VisualElement surfaceAssetIcon;
        private VisualElement volumetricAssetIcon;
        private VisualElement labelAssetIcon;
        private VisualElement multimediaAssetIcon;

        private Icon ownerThumbnail;
        private Icon originalWorkspaceThumbnail;

        private ImageSlider imageSlide;

        /// <summary>
        /// These two lists run in parallel: index i in images and in imageNotes belongs to the same
        /// asset.
        /// </summary>
        private List<Texture2D> images;
        private List<string> imageNotes;

        /// <summary>
        /// Set by Display and read by the click handler, so a card is expected to be displayed
        /// before it is clicked.
        /// </summary>
        private Models.ProjectModel _project;

        public CurricularProjectCardView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public CurricularProjectCardView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public CurricularProjectCardView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        /// <summary>
        /// Binds the elements by name. It also creates the two image lists once; DisplayProject
        /// clears and refills them each time.
        /// </summary>
        protected override void Init()
        {
            name = RootVisualElement.Q<CustomLabel>(CURRICULA_PROJECT_NAME_IN_CARD);
            creatorName = RootVisualElement.Q<CustomLabel>(CURRICULA_PROJECT_CREATOR_IN_CARD);
            surfaceAssetIcon = RootVisualElement.Q<VisualElement>(CURRICULA_SURFACE_ICON_IN_CARD);
            volumetricAssetIcon = RootVisualElement.Q<VisualElement>(CURRICULA_VOLUMETRIC_ICON_IN_CARD);
            labelAssetIcon = RootVisualElement.Q<VisualElement>(CURRICULA_LABEL_ICON_IN_CARD);
            multimediaAssetIcon = RootVisualElement.Q<VisualElement>(CURRICULA_MULTIMEDIA_ICON_IN_CARD);

            container = RootVisualElement.Q<VisualElement>(CURRICULA_CONTAINER_IN_CARD);
            completedDownloadStatus = RootVisualElement.Q<VisualElement>(CURRICULA_COMPLETED_DOWNLOAD_STATUS_IN_CARD);

            ownerThumbnail = RootVisualElement.Q<Icon>(CURRICULA_OWER_THUMBNAIL_IN_CARD);
            originalWorkspaceThumbnail = RootVisualElement.Q<Icon>(CURRICULA_WORKSPACE_THUMBNAIL_IN_CARD);

            imageSlide = RootVisualElement.Q<ImageSlider>(CURRICULA_IMAGE_SLIDER_IN_CARD);
            images = new List<Texture2D>();
            imageNotes = new List<string>();
        }

        private void DisplayProject(ProjectModel project)
        {
            name.Text = project.Name;
            // The creator label uses the owner's name first, then the creator's name, then an
            // empty string.
            creatorName.Text = project.Owner?.Name ?? project.Creator?.Name ?? "";

            if (project.UserViewed)
            {
                completedDownloadStatus.Show();
            }
            else
            {
                completedDownloadStatus.Hide();
            }

            // reset to default hidden
            surfaceAssetIcon.Hide();
            volumetricAssetIcon.Hide();
            labelAssetIcon.Hide();
            multimediaAssetIcon.Hide();
            // All four icons are hidden first because a card can be displayed again.
            // DisplayAssetTypeIcons only ever shows icons.
            DisplayAssetTypeIcons(project);

            // The thumbnail is set only when its file exists locally. Otherwise the icon keeps
            // whatever texture it already had.
            if (project.Owner?.ThumbnailFile != null && project.Owner.ThumbnailFile.LocalFileExists)
            {
                ownerThumbnail.IconTexture = project.Owner.ThumbnailFile.GetContentAsBytes().ToTexture2D();
            }

            // The original workspace takes precedence over the current one.
            WorkspaceModel wsModel = project.OriginalWorkspace ?? project.Workspace;
            if (wsModel?.ThumbnailFile != null && wsModel.ThumbnailFile.LocalFileExists)
            {
                originalWorkspaceThumbnail.IconTexture = wsModel.ThumbnailFile.GetContentAsBytes().ToTexture2D();
            }

            images.Clear();
            imageNotes.Clear();
            // Each asset adds its name and a texture in the same order.
            // AppResource.DefaultAssetThumbnail is passed to Load as the default.
            project.AssetList.ForEach(asset =>
            {
                imageNotes.Add(asset.Name);
                images.Add(asset.ThumbnailFile.Load<Texture2D>(AppResource.DefaultAssetThumbnail));
            });

            imageSlide.SetImages(images, imageNotes);
        }


        protected override void RegisterCallbacks()
        {
            container.RegisterCallback<ClickEvent>(e =>
            {
                // Stops the click from reaching ancestor elements, so only this card's project id
                // is reported.
                e.StopPropagation();
                EvtProjectClick.Invoke(_project.Id);
            });
        }

        /// <summary>
        /// UnionAssetTypes merges the project's asset types into one flags value, and each flag is
        /// checked on its own. Several icons can therefore show together. The label icon depends on
        /// HasAssetSettingLabel, not on a flag.
        /// </summary>
        private void DisplayAssetTypeIcons(in ProjectModel project)
        {
            AssetType assetType = project.AssetTypes.UnionAssetTypes();

            if (assetType.HasFlag(AssetType.Surface))
            {
                surfaceAssetIcon.Show();
            }

            if (assetType.HasFlag(AssetType.Volumetric))
            {
                volumetricAssetIcon.Show();
            }

            if (assetType.HasFlag(AssetType.Multimedia))
            {
                multimediaAssetIcon.Show();
            }

            if (project.HasAssetSettingLabel)
            {
                labelAssetIcon.Show();
            }
        }

        /// <summary>
        /// Only a ProjectModel is handled. Any other object leaves the card unchanged.
        /// </summary>
        public override void Display(in object obj)
        {
            if (obj is ProjectModel project)
            {
                _project = project;
                DisplayProject(project);
            }
        }
    }
}
