/*
 * Binds one project card in a UI Toolkit layout to either a ProjectModel or a ProgressTracker, and
 * turns the card's clicks into events or opened URLs. Init looks up the card's elements by name
 * and RegisterCallbacks wires handlers onto those fields, so Init must have filled them first.
 * Display dispatches on the runtime type of its argument. A project fills the name, capture ID,
 * counts, thumbnails, action buttons, asset-type icons and social links; a tracker drives the
 * download progress section instead. Social URLs gathered during Display are kept in a dictionary
 * that the social buttons read when clicked, and the name tooltip is moved into the parent view
 * while hovered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;
using Application = UnityEngine.Application;
using Label = UnityEngine.UIElements.Label;

namespace Dravinor.Views
{
    public class ProjectCardView : View
    {
        /// <summary>
        /// Element names looked up with Q in Init; each must match a name in the card's layout, or
        /// the lookup returns null and the next call on that field throws.
        /// </summary>
        private const string PROJECT_CARD = "project-card";
        private const string PROJECT_NAME = "project-name";
        private const string PROJECT_DOWNLOAD = "project-download";
        private const string PROJECT_ACTION = "project-action";
        private const string PROJECT_THUMBNAIL = "thumbnail";
        private const string LAUNCH_PROJECT = "launch-button";
        private const string DOWNLOAD_PROJECT = "download-button";
        private const string SURFACE_ASSET_ICON = "surface-asset-icon";
        private const string MULTIMEDIA_ASSET_ICON = "multimedia-asset-icon";
        private const string VOLUMETRIC_ASSET_ICON = "volumetric-asset-icon";
        private const string LABEL_ICON = "label-asset-icon";
        private const string CAPTURE_ID_LABEL = "capture-id-label";
        private const string RADIAL_PROGRESS = "radial-progress";
        private const string FAVORITE_NUMBER = "favorite-number";
        private const string VIEW_NUMBER = "view-number";
        private const string WORKSPACE_THUMBNAIL = "workspace-thumbnail";
        private const string DOWNLOAD_PROGRESS_SIZE = "download-progress-size";
        private const string DOWNLOAD_TOTAL_SIZE = "download-total-size";
        private const string PROJECT_NAME_TOOLTIP = "project-name-tooltip";
        private const string PROJECT_NAME_TOOLTIP_LABEL = "project-name-tooltip-label";

        /// <summary>
        /// Used both as the tooltip fade-in delay and as the pause between a launch click and
        /// EvtLaunchButtonClicked.
        /// </summary>
        private const long TOOLTIP_DELAY_MS = 500L;

        /// <summary>
        /// Matches a whole word made of one of the five prefixes followed by digits. The \b anchors
        /// reject a prefix glued to other letters, so "XACH12" does not match while "ach12" does
        /// (Display passes IgnoreCase).
        /// </summary>
        public const string ID_TAG_REGEX_PATTERN = @"\b(ACH|BCH|I\-|CHLA|LCH)\d+\b";

        private const string FACEBOOK_BUTTON = "facebook-button";
        private const string INSTAGRAM_BUTTON = "instagram-button";
        private const string YOUTUBE_BUTTON = "youtube-button";
        private const string GITHUB_BUTTON = "github-button";
        private const string LINKEDIN_BUTTON = "linkedin-button";
        private const string TIKTOK_BUTTON = "tiktok-button";
        private const string X_BUTTON = "x-button";
        private const string CUSTOM_LINK_BUTTON = "custom-link-button";

        private Label projectNameLabel;
        private VisualElement projectActionSection;
        private VisualElement projectDownloadSection;
        private VisualElement projectCard;
        private VisualElement projectThumbnail;
        private CustomButton launchButton;
        private CustomButton downloadButton;
        private RadialProgress radialProgress;
        private Label radialProgressLabel;
        private VisualElement surfaceAssetIcon;
        private VisualElement multimediaAssetIcon;
        private VisualElement labelIcon;
        private VisualElement volumetricAssetIcon;
        private CustomLabel captureIdLabel;
        private CustomLabel favoriteNumber;
        private CustomLabel viewCount;
        private VisualElement workspaceThumbnail;
        private CustomLabel progressCompletionSize;
        private CustomLabel progressTotalSize;
        /// <summary>
        /// Not read or written anywhere in this class.
        /// </summary>
        private bool isAssetTypesDefined;
        public readonly string Name;
        private Label projectNameTooltipLabel;
        private VisualElement projectNameTooltip;
        private CustomButton facebookButton;
        private CustomButton instagramButton;
        private CustomButton youtubeButton;
        private CustomButton githubButton;
        private CustomButton linkedInButton;
        private CustomButton tiktokButton;
        private CustomButton xButton;
        private CustomButton customLinkButton;

        public event Action EvtRefreshId;
        public event Action<string> EvtViewButtonClicked;

        /// <summary>
        /// These three events start with a no-op handler, so they can be raised without
        /// subscribers; EvtRefreshId and EvtViewButtonClicked have no default and rely on the
        /// null-conditional call.
        /// </summary>
        public event Action<ClickEvent> EvtLaunchButtonClicked = (_) => { };
        public event Action<ClickEvent> EvtDownloadButtonClicked = (_) => { };
        public event Action EvtProjectCardFinishedLoading = () => { };

        public bool isFeatured { get; private set; }
        /// <summary>
        /// Filled by DisplaySocialLinks and read by OpenSocialUrlFromWebsite. It is never cleared,
        /// so a website keeps its last URL across Display calls.
        /// </summary>
        private readonly Dictionary<ProjectModel.SocialWebsite, string> urls = new Dictionary<ProjectModel.SocialWebsite, string>();

        /// <summary>
        /// Union of the project's asset types, plus Labelled when the project has a label setting;
        /// recomputed on every project Display.
        /// </summary>
        public AssetType AssetTypeBitmask { get; private set; }

        /// <summary>
        /// The optional name is stored in the read-only Name field; the root element and view ID go
        /// to the base View.
        /// </summary>
        public ProjectCardView(VisualElement rootVisualElement, string viewId = null, string name = null) : base(
            rootVisualElement, viewId)
        {
            Name = name;
        }

        protected override void Init()
        {
            projectActionSection = RootVisualElement.Q<VisualElement>(PROJECT_ACTION);
            projectDownloadSection = RootVisualElement.Q<VisualElement>(PROJECT_DOWNLOAD);
            // The card starts with the action section showing and the download section hidden;
            // ShowDownloadProgress swaps them while a download runs.
            projectDownloadSection.Hide();
            projectNameLabel = RootVisualElement.Q<Label>(PROJECT_NAME);
            projectNameLabel.pickingMode = PickingMode.Position;
            projectCard = RootVisualElement.Q<VisualElement>(PROJECT_CARD);
            projectThumbnail = RootVisualElement.Q<VisualElement>(PROJECT_THUMBNAIL);
            downloadButton = RootVisualElement.Q<CustomButton>(DOWNLOAD_PROJECT);
            downloadButton.EnableTooltip();
            launchButton = RootVisualElement.Q<CustomButton>(LAUNCH_PROJECT);
            launchButton.EnableTooltip();
            radialProgress = RootVisualElement.Q<RadialProgress>(RADIAL_PROGRESS);
            // Takes the first Label found inside the radial progress element and hides it, so only
            // the ring itself is shown.
            radialProgressLabel = radialProgress.Q<Label>();
            radialProgressLabel.Hide();
            surfaceAssetIcon = RootVisualElement.Q<VisualElement>(SURFACE_ASSET_ICON);
            multimediaAssetIcon = RootVisualElement.Q<VisualElement>(MULTIMEDIA_ASSET_ICON);
            labelIcon = RootVisualElement.Q<VisualElement>(LABEL_ICON);
            volumetricAssetIcon = RootVisualElement.Q<VisualElement>(VOLUMETRIC_ASSET_ICON);
            captureIdLabel = RootVisualElement.Q<CustomLabel>(CAPTURE_ID_LABEL);
            favoriteNumber = RootVisualElement.Q<CustomLabel>(FAVORITE_NUMBER);
            viewCount = RootVisualElement.Q<CustomLabel>(VIEW_NUMBER);
            workspaceThumbnail = RootVisualElement.Q<VisualElement>(WORKSPACE_THUMBNAIL);
            progressCompletionSize = RootVisualElement.Q<CustomLabel>(DOWNLOAD_PROGRESS_SIZE);
            progressTotalSize = RootVisualElement.Q<CustomLabel>(DOWNLOAD_TOTAL_SIZE);
            projectNameTooltip = RootVisualElement.Q<VisualElement>(PROJECT_NAME_TOOLTIP);
            projectNameTooltipLabel = RootVisualElement.Q<Label>(PROJECT_NAME_TOOLTIP_LABEL);
            facebookButton = RootVisualElement.Q<CustomButton>(FACEBOOK_BUTTON);
            facebookButton.EnableTooltip();
            instagramButton = RootVisualElement.Q<CustomButton>(INSTAGRAM_BUTTON);
            instagramButton.EnableTooltip();
            youtubeButton = RootVisualElement.Q<CustomButton>(YOUTUBE_BUTTON);
            youtubeButton.EnableTooltip();
            githubButton = RootVisualElement.Q<CustomButton>(GITHUB_BUTTON);
            githubButton.EnableTooltip();
            linkedInButton = RootVisualElement.Q<CustomButton>(LINKEDIN_BUTTON);
            linkedInButton.EnableTooltip();
            tiktokButton = RootVisualElement.Q<CustomButton>(TIKTOK_BUTTON);
            tiktokButton.EnableTooltip();
            xButton = RootVisualElement.Q<CustomButton>(X_BUTTON);
            xButton.EnableTooltip();
            customLinkButton = RootVisualElement.Q<CustomButton>(CUSTOM_LINK_BUTTON);
            customLinkButton.EnableTooltip();
        }

        private IEnumerator LaunchProjectDelayTime(ClickEvent evt)
        {
            // 500 ms / 1000f gives a 0.5 second wait before the launch event is raised.
            yield return new WaitForSeconds(TOOLTIP_DELAY_MS / 1000f);
            
            EvtLaunchButtonClicked?.Invoke(evt);
        }

        protected override void RegisterCallbacks()
        {
            launchButton.Button.RegisterCallback<ClickEvent>(evt =>
            {
                // Stops the click from bubbling further, so an ancestor such as the card does not
                // also receive it and run ViewButtonClicked.
                evt.StopPropagation();
                // The button is put into its loading state at once, before the 0.5 s delay;
                // nothing in this class sets it back.
                launchButton.Loading = true;
                LaunchProjectDelayTime(evt).StartAsCoroutine();
            });

            downloadButton.Button.RegisterCallback<ClickEvent>(evt => { EvtDownloadButtonClicked?.Invoke(evt); });
            projectCard.RegisterCallback<ClickEvent>(_ => { ViewButtonClicked(); });
            
            // The tooltip follows the pointer at a fixed offset: a pointer at (200, 50) places it
            // at (210, 70).
            projectNameLabel.RegisterCallback<MouseEnterEvent>(evt => { ShowProjectNameTooltip(evt.mousePosition + TOOLTIP_POSITION_OFFSET); });
            projectNameLabel.RegisterCallback<MouseMoveEvent>(evt => { UpdateProjectNameTooltipPosition(evt.mousePosition + TOOLTIP_POSITION_OFFSET); });
            projectNameLabel.RegisterCallback<MouseLeaveEvent>(evt => { HideProjectNameTooltip(); });
            
            // Each social button looks up its own website in urls at click time, so the handlers
            // can be registered before any project is displayed.
            facebookButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Facebook);
            instagramButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Instagram);
            youtubeButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Youtube);
            githubButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Github);
            linkedInButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.LinkedIn);
            tiktokButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Tiktok);
            xButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.X);
            customLinkButton.Button.clicked += () => OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite.Custom);
        }

        private static readonly Vector2 TOOLTIP_POSITION_OFFSET = new Vector2(10, 20);

        /// <summary>
        /// Fills the name, view count and thumbnails, then picks which action button to show from
        /// the project's download and load state, and ends with the asset-type icons.
        /// </summary>
        private void ShowAssetTypeIndicator(ProjectModel project)
        {
            projectNameLabel.text = project.Name;
            // A negative view count is shown as "0".
            viewCount.Text = project.ViewCount >= 0 ? project.ViewCount.ToString() : "0";
            // The original workspace takes precedence; the current workspace is used only when no
            // original is set.
            var workspace = project.OriginalWorkspace ?? project.Workspace;
            var workspaceThumbnailTexture = workspace?.ThumbnailFile?.Load<Texture2D>(AppResource.DefaultWorkspaceThumbnail);
            // If the workspace or its thumbnail file is null, the texture is null and the
            // workspace badge is hidden.
            if (workspaceThumbnailTexture != null)
            {
                workspaceThumbnail.style.backgroundImage = workspaceThumbnailTexture;
                workspaceThumbnail.Show();
            }
            else
            {
                workspaceThumbnail.Hide();
            }
            projectThumbnail.style.backgroundImage = project.ThumbnailFile.Load<Texture2D>(AppResource.DefaultProjectThumbnail);
            // Display project actions (download & launch) depending on project download status.
            if (project.IsDownloaded)
            {
                launchButton.Show();
                downloadButton.Hide();
                projectCard.SetEnabled(true);
            }
            else if (project.LoadStatus == LoadStatus.Loading || project.SaveStatus == SaveStatus.Saving)
            {
                launchButton.Hide();
                downloadButton.Hide();
            }
            else
            {
                launchButton.Hide();
                downloadButton.Show();
                projectCard.SetEnabled(true);
            }
            
            DisplayAssetTypeIndicator(in project);
        }

        /// <summary>
        /// The first call while the download section is hidden swaps it in for the action section
        /// and resets the ring to 0. Later calls only refresh the sizes and the ring.
        /// </summary>
        private void ShowDownloadProgress(ProgressTracker progressTracker)
        {
            if (!projectDownloadSection.IsVisible())
            {
                projectActionSection.Hide();
                projectDownloadSection.Show();
                radialProgress.UpdateProgress(0f, 0L);
            }

            progressCompletionSize.Text = Formatter.FormatFileSize(progressTracker.GetCompletionSize());
            // The total is prefixed with "/ " so that the two labels together read like "12 MB /
            // 40 MB".
            progressTotalSize.Text = $"/ {Formatter.FormatFileSize(progressTracker.GetMaxCompletionSize())}";
            radialProgress.UpdateProgress((float)progressTracker.GetCompletionPercent(), 1000);

            // Once the tracker has ended, both sections swap back after one second, so the final
            // progress stays visible briefly.
            if (progressTracker.IsEnded)
            {
                projectActionSection.ShowAfterMiliseconds(1000L);
                projectDownloadSection.HideAfterMiliseconds(1000L);
            }
        }

        public override void Display(in object obj)
        {
            // Any object that is neither a ProgressTracker nor a ProjectModel is ignored.
            if (obj is ProgressTracker progressTracker)
            {
                ShowDownloadProgress(progressTracker);
            }
            else if (obj is ProjectModel project)
            {
                if (project.Notes != null)
                {
                    // Only the last match is shown, in upper case. For notes "see ach12, then
                    // BCH7" there are two matches and the label shows "BCH7". When nothing
                    // matches, the label keeps whatever text it had before.
                    MatchCollection matches = Regex.Matches(project.Notes, ID_TAG_REGEX_PATTERN, RegexOptions.IgnoreCase);

                    // Display the last match if there are any.
                    if (matches.Count > 0)
                    {
                        string capture_id = matches[matches.Count-1].Value;

                        if (capture_id.Length > 0)
                        {
                            captureIdLabel.Text = capture_id.ToUpper();
                        }
                    }
                }

                projectNameLabel.text = project.Name;
                projectNameTooltipLabel.text = project.Name;
                // Copied from the project so that callers can read it from the card.
                isFeatured = project.IsFeatured;

                ShowAssetTypeIndicator(project);
                DisplaySocialLinks(project);
            }
        }

        /// <summary>
        /// All social buttons are hidden first, so only the websites listed on this project end up
        /// visible.
        /// </summary>
        private void DisplaySocialLinks(ProjectModel projectModel)
        {
            youtubeButton.Hide();
            xButton.Hide();
            facebookButton.Hide();
            instagramButton.Hide();
            githubButton.Hide();
            tiktokButton.Hide();
            linkedInButton.Hide();
            customLinkButton.Hide();
            foreach (var socialLink in projectModel.SocialLinks)
            {
                // Each link is a dictionary that needs both a "website" and a "url" key, and the
                // website text must parse as a SocialWebsite name. Any link failing one of these
                // checks is skipped without error.
                if (socialLink.TryGetValue("website", out var websiteString) &&
                    socialLink.TryGetValue("url", out var url) &&
                    Enum.TryParse(websiteString, out ProjectModel.SocialWebsite website))
                {
                    switch (website)
                    {
                        case ProjectModel.SocialWebsite.Youtube:
                            youtubeButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.X:
                            xButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.Facebook:
                            facebookButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.Instagram:
                            instagramButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.Github:
                            githubButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.Tiktok:
                            tiktokButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.LinkedIn:
                            linkedInButton.Show();
                            break;
                        case ProjectModel.SocialWebsite.Custom:
                            customLinkButton.Show();
                            break;
                        default:
                            // Reached only for a parsed value that is not one of the eight named
                            // cases, which aborts the rest of the loop with an exception.
                            throw new ArgumentOutOfRangeException();
                    }

                    // When two links name the same website, the later URL replaces the earlier
                    // one.
                    urls[website] = url;
                }
            }
        }

        private void OpenSocialUrlFromWebsite(ProjectModel.SocialWebsite website)
        {
            // A website with no recorded URL does nothing when its button is clicked.
            if (urls.TryGetValue(website, out var url))
            {
                Application.OpenURL(url);
            }
        }

        public void SetId(string id)
        {
            Id = id;
        }

        /// <summary>
        /// After the icons are updated, EvtProjectCardFinishedLoading is raised only for a project
        /// whose IsLoaded is true. It fires again on each later Display of a loaded project.
        /// </summary>
        private void DisplayAssetTypeIndicator(in ProjectModel project)
        {
            DisplayAssetTypeIcons(in project);
            
            if (project.IsLoaded)
            {
                EvtProjectCardFinishedLoading?.Invoke();
            }
        }

        private void DisplayAssetTypeIcons(in ProjectModel project)
        {
            var assetTypes = project.AssetTypes;
            // Combines every asset type of the project into one flag set. A project with Surface
            // and Multimedia assets gets both icons, while the volumetric icon is left as it was.
            AssetTypeBitmask = assetTypes.UnionAssetTypes();
            
            // Icons are only ever shown here and never hidden, so an icon made visible by an
            // earlier Display call stays visible.
            if (AssetTypeBitmask.HasFlag(AssetType.Surface))
            {
                ShowSurfaceAssetIcon();
            }

            if (AssetTypeBitmask.HasFlag(AssetType.Volumetric))
            {
                ShowVolumetricIcon();
            }

            if (AssetTypeBitmask.HasFlag(AssetType.Multimedia))
            {
                ShowMultimediaAssetIcon();
            }

            // Label icon is not mapped to a direct asset type (Surface, Volumetric, etc...) so we need to make an exception
            if (project.HasAssetSettingLabel)
            {
                ShowLabelIcon();
                // Adding Labelled to the mask lets readers of AssetTypeBitmask treat labels like
                // any other asset flag. For example, Surface plus a label setting gives
                // Surface|Labelled.
                AssetTypeBitmask |= AssetType.Labelled;
            }
        }

        private void ShowVolumetricIcon()
        {
            volumetricAssetIcon.Show();
        }

        private void ShowSurfaceAssetIcon()
        {
            surfaceAssetIcon.Show();
        }

        private void ShowMultimediaAssetIcon()
        {
            multimediaAssetIcon.Show();
        }

        private void ShowLabelIcon()
        {
            labelIcon.Show();
        }

        /// <summary>
        /// EvtRefreshId is raised before Id is read, so a handler that calls SetId changes the ID
        /// that EvtViewButtonClicked receives.
        /// </summary>
        private void ViewButtonClicked()
        {
            EvtRefreshId?.Invoke();
            EvtViewButtonClicked?.Invoke(Id);
        }

        public void ShowProjectNameTooltip(Vector2 position)
        {
            // The tooltip is moved out of the card and into the parent view, then brought to the
            // front of it. HideProjectNameTooltip undoes the move.
            ParentView.AddVisualElement(projectNameTooltip);
            projectNameTooltip.BringToFront();
            projectNameTooltip.style.left = position.x;
            projectNameTooltip.style.top = position.y;
            // The position is applied immediately, but the tooltip only appears after the 500 ms
            // delay.
            projectNameTooltip.ShowAfterMiliseconds(TOOLTIP_DELAY_MS);
        }

        /// <summary>
        /// Detaches the tooltip from the parent view that ShowProjectNameTooltip moved it into; a
        /// tooltip still inside the card stays where it is. In every case it ends up hidden.
        /// </summary>
        public void HideProjectNameTooltip()
        {
            // The tooltip is detached only when it currently sits in the parent view's root;
            // without a parent view there is nothing to detach from.
            if (ParentView != null && projectNameTooltip.parent == ParentView.RootVisualElement)
            {
                ParentView.RemoveVisualElement(projectNameTooltip);
            }
            
            projectNameTooltip.Hide();
        }

        /// <summary>
        /// Only the position changes; visibility and parent stay as ShowProjectNameTooltip left
        /// them.
        /// </summary>
        public void UpdateProjectNameTooltipPosition(Vector2 position)
        {
            projectNameTooltip.style.left = position.x;
            projectNameTooltip.style.top = position.y;
        }
        
        /// <summary>
        /// Hiding the tooltip here also removes it from the parent view if it is still there, so it
        /// is not left behind in the parent after the card is gone.
        /// </summary>
        public void Cleanup()
        {
            HideProjectNameTooltip();
        }
    }
}
