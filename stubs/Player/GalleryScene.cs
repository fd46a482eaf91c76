// Stand-in for the Unity player's DravinorGallery scene: the GameObjects the scene holds (the
// gallery's primary UIDocument, the card template documents, the account settings document and the
// controllers that nothing creates), with their [SerializeField] fields. No app logic here.
using Dravinor.Controllers;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.StandIn.Player
{
    public static class GalleryScene
    {
        public static void Build()
        {
            // Built first, so the gallery's document and its modal dialogs are drawn above it.
            var accountSetting = SceneBuilder.Document("AccountSettingUIDocument");
            // Every gallery panel, the left menu, the drawers and the quiz list query this one
            // document; its root is "GalleryUIDocument-container".
            var gallery = SceneBuilder.Document("GalleryUIDocument");

            var galleryController = Controller<GalleryWorkspaceController>("GalleryWorkspaceController", gallery);
            // UiManager finds the scene's root element (for its dialogs) through this tag.
            galleryController.gameObject.tag = "SceneController";
            SceneBuilder.SetField(galleryController, "projectButtonUIDocument", Template("ProjectButtonUIDocument"));
            SceneBuilder.SetField(galleryController, "curriculaCardUIDocument", Template("CurriculaCardUIDocument"));
            SceneBuilder.SetField(galleryController, "curriculaProjectCardUIDocument", Template("CurriculaProjectCardUIDocument"));

            Controller<LeftMenuPanelController>("LeftMenuPanelController", gallery);
            Controller<DrawerContainerController>("DrawerContainerController", gallery);
            var quizController = Controller<QuizController>("QuizController", gallery);
            SceneBuilder.SetField(quizController, "quizCardUIDocument", Template("QuizCardUIDocument"));

            Controller<AccountSettingController>("AccountSettingController", accountSetting);
        }

        private static T Controller<T>(string name, UIDocument document) where T : Component
        {
            var controller = new GameObject(name).AddComponent<T>();
            SceneBuilder.SetField(controller, "primaryUIDocument", document);
            return controller;
        }

        /// <summary>
        /// A card template: a UIDocument whose source asset each card clones. Its GameObject is
        /// inactive, so the template itself is not shown. A missing UXML leaves it without an asset.
        /// </summary>
        private static UIDocument Template(string name)
        {
            var document = SceneBuilder.Document(name);
            document.gameObject.SetActive(false);
            return document;
        }
    }
}
