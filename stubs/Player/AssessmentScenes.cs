// Stand-in for the Unity player's quiz scenes (AssessmentPreview, AssessmentGame): the GameObjects each holds
// (UIDocuments on their UXML, controllers with their [SerializeField] fields). No app logic here.
using Dravinor.Controllers;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.StandIn.Player
{
    public static class AssessmentScenes
    {
        private const string SCENE_CONTROLLER_TAG = "SceneController";
        private const string ASSET_PARENT_TAG = "AssetParent";

        /// <summary>
        /// The quiz overview: AssessmentPreviewController on its document.
        /// </summary>
        public static void BuildPreview()
        {
            var document = SceneBuilder.Document("AssessmentPreviewUIDocument");
            var controller = SceneController<AssessmentPreviewController>();
            SceneBuilder.SetField(controller, "primaryUIDocument", document);
        }

        /// <summary>
        /// Taking a quiz: AssessmentPlayController on its document, with the splitscreen, video player and surface
        /// asset documents it registers by root name, the main camera its pane copies, and the parent the question's asset is
        /// loaded under.
        /// </summary>
        public static void BuildGame()
        {
            var document = SceneBuilder.Document("AssessmentPlayUIDocument");
            var splitscreen = Template("SplitscreenUIDocument");
            var videoPlayer = Template("VideoPlayerUIDocument");
            var surfaceAsset = Template("SurfaceAssetUIDocument");
            SceneBuilder.MainCamera();
            new GameObject("AssetParent") { tag = ASSET_PARENT_TAG };

            var controller = SceneController<AssessmentPlayController>();
            SceneBuilder.SetField(controller, "primaryUIDocument", document);
            SceneBuilder.SetField(controller, "splitscreenUIDocument", splitscreen);
            SceneBuilder.SetField(controller, "videoPlayerUIDocument", videoPlayer);
            SceneBuilder.SetField(controller, "surfaceAssetUIDocument", surfaceAsset);
        }

        /// <summary>
        /// A document the code only clones (its visualTreeAsset), on an inactive GameObject so that it shows nothing
        /// itself; its root is still "NAME-container".
        /// </summary>
        private static UIDocument Template(string name)
        {
            var gameObject = new GameObject(name);
            gameObject.SetActive(false);
            var document = gameObject.AddComponent<UIDocument>();
            document.visualTreeAsset = Resources.Load<VisualTreeAsset>("Uxml/" + name);
            return document;
        }

        private static T SceneController<T>() where T : Component
        {
            var gameObject = new GameObject(typeof(T).Name) { tag = SCENE_CONTROLLER_TAG };
            return gameObject.AddComponent<T>();
        }
    }
}
