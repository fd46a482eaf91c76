/*
 * Backs one project card in the gallery, observing the ProjectModel its parent passed in. It
 * watches for a running file-sync task on that project: it subscribes to that task's progress
 * tracker and drops it once the tracker reports ended, so a later task can be picked up. The
 * card's buttons either queue a download task or launch the project, which records a view, marks
 * the project active, disables the gallery scene data and loads the viewer scene. When the view
 * finishes loading, the card asks the gallery to refresh card order.
 */
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine;
using Dravinor.Collections;
using System.Collections.Generic;
using Dravinor.Networking;
using System;
using Dravinor.Base;
using System.Collections;
using TMPro;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller supporting gallery project card view. Created by GalleryWorkspaceController.
    /// </summary>
    public class ProjectCardController : Controller <ProjectCardView>
    {
        /// <summary>
        /// Null when the card was created by another kind of parent; the load callback below uses
        /// ?. for that case.
        /// </summary>
        GalleryWorkspaceController galleryWorkspaceParentController;
        ProjectModel project;
        ProgressTracker progressTracker;

        protected override void Init()
        {
            galleryWorkspaceParentController = ParentController as GalleryWorkspaceController;
            project = this.GetSubscribed<ProjectModel>();
        }

        protected override ProjectCardView InstantiateView()
        {
            // Id and name come from the observed project and are null if there is none.
            return new ProjectCardView(primaryUIDocument.visualTreeAsset.Instantiate(), project?.Id, project?.Name);
        }

        protected override void UpdateOnChange()
        {
            // Each change checks again for a file-sync task, so a sync started after the card was
            // built is tracked.
            RegisterProgressTracker();
        }

        protected override void UpdateAfterView()
        {
            // An ended tracker is cleared after the view update, so the next
            // RegisterProgressTracker call looks for a new running task.
            if (progressTracker != null && progressTracker.IsEnded)
            {
                UnsubscribeAll<ProgressTracker>();
                progressTracker = null;
            }
        }

        protected override void RegisterModels()
        {
            RegisterProgressTracker();
        }

        private void RegisterProgressTracker()
        {
            // An already subscribed tracker wins; only without one is the task manager asked for a
            // running FileSync task on this project.
            progressTracker = this.GetSubscribed<ProgressTracker>();
            if (progressTracker == null)
            {
                var task = TaskManager.GetRunningTask(project, TaskType.FileSync);
                if (task != null)
                {
                    progressTracker = task.Progress;
                    SubscribeTo(progressTracker);
                }
            }
        }

        protected override void RegisterViewEvents() 
        {
            View.EvtRefreshId += () => RefreshProjectId();
            View.EvtProjectCardFinishedLoading += () => galleryWorkspaceParentController?.RefreshProjectCardSortOrder();

            View.EvtLaunchButtonClicked += LaunchProject;
            View.EvtDownloadButtonClicked += DownloadProject;
        }

        private void DownloadProject(ClickEvent evt)
        {
            // StopPropagation keeps the button click from bubbling up to the elements that contain
            // the button.
            evt.StopPropagation();

            // The download is queued under TaskType.FileDownload, with a label built from the
            // project name.
            project.DownloadAssetsTask().Queue(project, TaskType.FileDownload, "Download project " + project.Name);
        }

        private void LaunchProject(ClickEvent evt)
        {
            evt.StopPropagation();

            // The view-count update runs as a coroutine, and the scene load below does not wait
            // for it.
            Extensions.StartAsCoroutine(project.UpdateViewCount());

            // Marks this card's project as the active one in the session's current workspace
            // before the scene is left.
            AppSession.CurrentWorkspace.SetActiveProjectById(project.Id);
            
            // The Enabled property must be switched to false before a LoadScene command, so the VisualElement callback is destroyed
            AppSession.GallerySceneData.SetEnabled(false);
            SceneManager.LoadScene("DravinorTheater");
        }

        private void RefreshProjectId()
        {
            // Enables the gallery scene data again, which LaunchProject disabled before loading
            // another scene.
            AppSession.GallerySceneData.SetEnabled(true);
            View.SetId(project.Id);
        }

        // We must clear the tooltip manually as the tooltip cannot figure out which element is being hidden from the scrolling animation
        public void ClearTooltip()
        {
            View.HideProjectNameTooltip();
        }
    }
}
