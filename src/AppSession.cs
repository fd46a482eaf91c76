/*
 * Holds the signed-in session as one shared component and exposes the current user, workspace,
 * project and collection through static properties that give null when there is no instance or
 * user. It also hands Unity layers from a fixed pool to asset ids and keeps a lookup between them.
 * It intercepts application quit so that pending uploads prompt a confirmation first. SetSession
 * fills in the user, the authentication result and fresh gallery and assessment state, and Clear
 * empties them again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Base;
using Dravinor.Models;
using Dravinor.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using TaskStatus = Dravinor.Tasks.TaskStatus;

namespace Dravinor
{
    public class AppSession : SingletonBehaviour<AppSession>
    {
        public static UserModel CurrentUser =>
            Instance != null
            ? Instance.user
            : null;

        public static WorkspaceModel CurrentWorkspace => CurrentUser?.ActiveWorkspace;

        public static ProjectModel CurrentProject => CurrentWorkspace?.ActiveProject;

        public static CollectionModel CurrentCollection => CurrentWorkspace?.ActiveCollection;

        public static bool IsOnline => Instance.authenticationResult != null;
        /// <summary>
        /// Maps each asset id to the layer it currently holds, and is created lazily by
        /// AssignedAssetLayers.
        /// </summary>
        private Dictionary<string, int> assginedAssetLayers;
        /// <summary>
        /// Holds the layers not yet handed out; LayerPool seeds it with 10 through 19, and
        /// returning or drawing a layer moves it between this list and the map, so ten layers exist
        /// across both.
        /// </summary>
        private List<int> layerPool;
        public static Dictionary<string, int> AssignedAssetLayers => Instance != null
            ? Instance.assginedAssetLayers ??=
                new Dictionary<string, int>()
            : null;
        private static List<int> LayerPool => Instance != null
            ? Instance.layerPool ??= new List<int> { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 }
            : null;

        /// <summary>
        /// Set only after the user confirms, so the Application.Quit call that follows passes
        /// through TryQuit instead of prompting again.
        /// </summary>
        private static bool quitConfirmed;

        private UserModel user;

        public static bool IsLoggedOutFromGallery;

        /// <summary>
        /// Runs once at startup without needing an instance, loading configuration and hooking
        /// TryQuit into Unity's quit request.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void RunOnStart()
        {
            AppConfig.Load();
            quitConfirmed = false;
            Application.wantsToQuit += TryQuit;
        }

        private AuthenticationResult authenticationResult;

        /// <summary>
        /// Assigns a Unity layer to a given asset.
        /// </summary>
        /// <param name="assetId">The asset id to assign by.</param>
        /// <param name="gameObject">The game object to assign to.</param>
        /// <returns>The Unity layer number assigned.</returns>
        public static int AssignLayerToAsset(string assetId, in GameObject gameObject)
        {
            // Returns -1 and leaves the object untouched when the pool is empty and the asset has
            // no layer yet.
            if (!TryGetLayerFromPool(assetId, out var layer))
                return -1;
            gameObject.RecurseAssignLayer(layer);
            return layer;
        }

        /// <summary>
        /// Does nothing for an unknown id, so releasing one asset twice cannot put its layer into
        /// the pool twice.
        /// </summary>
        public static void ReturnAssignedLayerToPool(string assetId)
        {
            if (AssignedAssetLayers == null ||
                !AssignedAssetLayers.ContainsKey(assetId))
                return;
            LayerPool.Add(AssignedAssetLayers[assetId]);
            AssignedAssetLayers.Remove(assetId);
        }

        /// <summary>
        /// Reuses an existing assignment before drawing from the end of the pool: with a fresh
        /// pool, the first new asset gets 19 and the next gets 18, and a returned layer is
        /// appended, so it is handed out next.
        /// </summary>
        public static bool TryGetLayerFromPool(string assetId, out int layer)
        {
            // A new asset fails on an empty pool, but an asset that already holds a layer still
            // succeeds.
            if (AssignedAssetLayers == null ||
                (LayerPool.Count == 0 && !AssignedAssetLayers.ContainsKey(assetId)))
            {
                layer = -1;
                return false;
            }

            if (AssignedAssetLayers.ContainsKey(assetId))
            {
                layer = AssignedAssetLayers[assetId];
                return true;
            }
            var index = LayerPool.Count - 1;
            layer = LayerPool[index];
            LayerPool.RemoveAt(index);
            AssignedAssetLayers.Add(assetId, layer);
            return true;
        }

        /// <summary>
        /// Scans the map by value; a missing layer yields the default pair whose key is null, which
        /// is how a miss is detected.
        /// </summary>
        public static bool TryGetAssetIdFromLayer(int layer, out string assetId)
        {
            if (AssignedAssetLayers == null)
            {
                assetId = string.Empty;
                return false;
            }

            var match = AssignedAssetLayers.FirstOrDefault(kvp => kvp.Value == layer);
            if (match.Key == null)
            {
                assetId = string.Empty;
                return false;
            }

            assetId = match.Key;
            return true;
        }

        public static string GetAccessToken()
        {
            if (Instance.authenticationResult != null)
                return Instance.authenticationResult.GetAccessToken();
            return null;
        }

        /// <summary>
        /// A coroutine that asks user to confirm end session. This will check if there are
        /// ongoing upload tasks.
        /// </summary>
        /// <param name="progressTracker">The progress tracker.</param>
        public static IEnumerator ConfirmEndSession(
            ProgressTracker progressTracker = null)
        {
            // A tracker is created when none is passed, and it is yielded first so whoever drives
            // the coroutine receives it before any waiting.
            progressTracker ??= new ProgressTracker();
            yield return progressTracker;

            // Stays null until the dialog callback answers, which the loop below polls for.
            bool? proceedToEnd = null;
            if (TaskManager.GetIncompletedTasks(TaskType.Upload).Count != 0)
            {
                UiManager.PromptDialogWithMessage("Your data may be lost",
                    "Your data are being uploaded. If you end the session " +
                    "now, your data will not be synced to the server. " +
                    "Do you want to proceed with quitting?",
                    (userReplies) =>
                    {
                        proceedToEnd = userReplies;
                    },
                    UiManager.DialogLevel.Warning);
                while (!proceedToEnd.HasValue)
                    yield return null;
            }
            else
            {
                proceedToEnd = true;
            }

            if (proceedToEnd.Value)
                progressTracker.TryMarkSuccessful();
            else
                progressTracker.MarkFailed();
        }

        /// <summary>
        /// Returning false cancels Unity's quit request; if the confirmation task succeeds, it sets
        /// quitConfirmed and quits again, and that second request returns true.
        /// </summary>
        private static bool TryQuit()
        {
            if (quitConfirmed)
                return true;
            new SequentialTask(
                ConfirmEndSession()
            ).Then((taskStatus) =>
            {
                if (taskStatus == TaskStatus.Successful)
                {
                    quitConfirmed = true;
                    Application.Quit();
                }
            }).Start();
            return false;
        }

        public static GallerySceneData GallerySceneData => Instance.gallerySceneData;

        public GallerySceneData gallerySceneData;

        public static AssessmentModel Assessment => Instance.assessment;

        public AssessmentModel assessment;

        public void SetSession(UserModel user, AuthenticationResult authResult)
        {
            this.user = user;
            authenticationResult = authResult;
            gallerySceneData = new GallerySceneData();
            assessment = new AssessmentModel();
        }

        /// <summary>
        /// With the authentication result dropped, IsOnline is false and GetAccessToken returns
        /// null.
        /// </summary>
        public void Clear()
        {
            user = null;
            authenticationResult = null;
            gallerySceneData = null;
            assessment = null;
        }
    }
}
