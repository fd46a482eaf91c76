using System;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Base;
using Dravinor.Models;
using Dravinor.Views;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Base for controllers. It links to a parent, keeps a tree of child controllers and refreshes
    /// its view and children only when a subscribed observable reports a change.
    /// </summary>
    public abstract class Controller : Observer
    {
        /// <summary>
        /// Children are keyed by their runtime type. Each key holds a set, so the same child is
        /// stored and wired up only once.
        /// </summary>
        private readonly Dictionary<Type, HashSet<Controller>> subcontrollers = new();
        private ISceneController sceneController = null;

        /// <summary>
        ///     Used for finding the child models this controller requires using N links up the hierarchy.
        /// </summary>
        public Controller ParentController { get; private set; } = null;
        public ISceneController SceneController { 
            get {
                // Only a non-null result is cached, so when no scene controller is found the
                // parent chain is walked again on every access.
                if(sceneController == null) 
                    sceneController = GetSceneController(this);

                return sceneController;
            }
        }
        /// <summary>
        ///     Set this in the inspector to tell the view what UI document this controller's view should add to.
        /// </summary>
        [SerializeField]
        protected UIDocument primaryUIDocument = null;
        
        private bool isConstructed = false;
        private int lastPerFrameUpdateFrame = -1;

        public abstract View GetView();

        protected abstract void RegisterModels();
        
        /// <summary>
        /// Factory method used mainly during default scene creation, used to simplify construction and avoid messy calls to gameObject.AddComponent<>, etc.
        /// </summary>
        public static T Create<T>(Controller parentController = null, UIDocument primaryUIDocument = null, IEnumerable<Observable> observableList = null, bool observablesAreUniquePerType = false) where T : Controller {
            // Parent, document and subscriptions are all set before Construct runs, because
            // Construct reads the parent and the document.
            GameObject gameObject = new GameObject(typeof(T).Name);
            T controller = gameObject.AddComponent<T>();
            controller.ParentController = parentController;
            controller.primaryUIDocument = primaryUIDocument;
            if(parentController != null)
                controller.transform.SetParent(parentController.transform);
            if(observableList != null)
                foreach(Observable observable in observableList) {
                    controller.SubscribeTo(observable, observablesAreUniquePerType);
                }
            // Construct runs here at once. The later Unity Start call does nothing, because of the
            // isConstructed guard.
            controller.Construct();

            return controller;
        }
        
        /// <summary>
        /// Elides collection creation for the collection-based Create method.
        /// </summary>
        public static T Create<T>(Controller parentController = null, UIDocument primaryUIDocument = null, Observable observable = null, bool observableIsUniquePerType = false) where T : Controller {
            return Create<T>(parentController, primaryUIDocument, new List<Observable>(){observable}, observableIsUniquePerType);
        }


        /// <summary>
        /// True while any subscribed Model is loading. With no subscribed models it is false.
        /// </summary>
        protected bool ModelDataIsLoading => ListSubscribed<Model>().Any(x => x.LoadStatus == LoadStatus.Loading);


        /// <summary>
        /// Controllers serve as the middleware between a view and model and handle pulling updated data from the model objects and piping it into the view. 
        /// </summary>
        protected Controller() {}

        /// <summary>
        /// Calls the parent controller's GetSubscribed method. Makes it easier to pull parent data and helps prevent errors from manually building paths to high-up parent controllers and their subscribed observables. Prefer calling
        /// this over GetSubscribed when reusing models up the controller hierarchy.
        /// </summary>
        protected T GetObservableFromParent<T>() where T : Observable {
            // Only the direct parent is asked. This returns null when there is no parent.
            if (ParentController != null)
                return ParentController.GetSubscribed<T>();
            else
                return null;
        }
        
        protected List<ObservableType> ListObservablesFromParent<ObservableType>() where ObservableType : Observable {
            // With no parent this returns an empty list rather than null.
            if(ParentController != null)
                return ParentController.ListSubscribed<ObservableType>();
            else
                return new List<ObservableType>();
        }

        /// <summary>
        /// Called only from a child's Construct. A child that is already present is ignored, so its
        /// events and view connection are set up once.
        /// </summary>
        private void AddSubController(Controller subcontroller, bool autoAddSubView = true) {
            Type type = subcontroller.GetType();
            if(!subcontrollers.ContainsKey(type))
                subcontrollers.Add(type, new HashSet<Controller>());
            
            if(!subcontrollers[type].Contains(subcontroller)) {
                subcontrollers[type].Add(subcontroller);
                RegisterSubControllerEvents(subcontroller);
                
                if(autoAddSubView) {
                    View view = GetView();
                    View subView = subcontroller.GetView();
                    // Views connect only when both exist. Composite views also take the subview
                    // and its events.
                    if(view != null && subView != null) {
                        view.ConnectSubview(subView);
                        if(view is ICompositeView parent) {
                            parent.AddSubView(subView);
                            parent.RegisterSubviewEvents(subView);
                        }
                    }
                }
            }
        }
        
        protected virtual void RegisterSubControllerEvents(Controller controller) {
            
        }

        /// <summary>
        /// Only the set keyed by exactly T is touched. A subclass of T is stored under its own type
        /// and stays alive.
        /// </summary>
        protected void DestroySubcontrollers<T>() where T : Controller {
            Type type = typeof(T);
            if (subcontrollers.ContainsKey(type)) {
                foreach (T subcontroller in subcontrollers[type]) {
                    // Children that Unity has already destroyed are skipped.
                    if (!subcontroller.IsDestroyed())
                        Destroy(subcontroller);
                }
                subcontrollers[type].Clear();
            }
        }

        protected void DestroySubcontrollers() {
            // Clearing a value set does not change the dictionary's keys, so this loop stays
            // valid. The dictionary itself is cleared after the loop.
            foreach(var (type, subcontrollerList) in subcontrollers) {
                foreach(var subcontroller in subcontrollerList) {
                    if (!subcontroller.IsDestroyed())
                        Destroy(subcontroller);
                }
                subcontrollers[type].Clear();
            }
            
            subcontrollers.Clear();
        }

        /// <summary>
        /// This returns a new set, so changing it leaves the stored children alone. It is keyed by
        /// exactly T, as above.
        /// </summary>
        protected HashSet<T> GetSubcontrollersOfType<T>() where T : Controller {
            HashSet<T> converted = new HashSet<T>();
            if (!subcontrollers.ContainsKey(typeof(T)))
                return converted;
            
            foreach(var controller in subcontrollers[typeof(T)].Cast<T>()) {
                converted.Add(controller);
            }
            
            return converted;
        }

        protected void DestroySubcontroller<T>(T subcontroller) where T : Controller {
            Type type = subcontroller.GetType();
            // The lookup uses the child's runtime type, the key it is stored under. If that type
            // has no entry, nothing is removed or destroyed.
            if(!subcontrollers.ContainsKey(type))
                return;
            
            subcontrollers[type].Remove(subcontroller);
            Destroy(subcontroller);
        }

        protected virtual void Init() { }

        /// <summary>
        /// Init runs before RegisterModels. The document fallbacks below run before registering
        /// with the parent, which asks for this controller's view.
        /// </summary>
        protected virtual void Construct() {
            if (!isConstructed) {
                Init();
                RegisterModels();

                // Document precedence: the value set in the inspector or by Create, then a
                // UIDocument on this object, then the parent's document.
                if (primaryUIDocument == null && TryGetComponent<UIDocument>(out UIDocument doc)) {
                    primaryUIDocument = doc;
                }

                if(primaryUIDocument == null && ParentController != null) {
                    if (ParentController.primaryUIDocument != null) {
                        primaryUIDocument = ParentController.primaryUIDocument;
                    }
                }
                if (ParentController != null) {
                    ParentController.AddSubController(this);
                }
                isConstructed = true;
            }
        }

        protected virtual void Start() {
            Construct();
        }

        /// <summary>
        /// Children are destroyed first, then this GameObject, then every subscription is dropped.
        /// </summary>
        protected virtual void OnDestroy() {
            DestroySubcontrollers();
            if (gameObject != null)
                Destroy(gameObject);
            
            UnsubscribeAll();
        }

        /// <summary>
        /// Runs every frame, whether or not any data changed.
        /// </summary>
        protected virtual void UpdatePerFrame() {}

        /// <summary>
        ///     We use Update() since Unity forces Update() on us as a way of late binding initializiation code.
        ///     Controllers system works as follows:
        ///     1. Check each subscribed to observable for an update time that tells us if the underlying data object has been changed.
        ///     2. If any object has a change, flag UpdateOnChange to true and call update logic for this controller.
        ///     3. The controller will need to cache change data or loop over observables to check for changes and handle it accordingly.
        ///     4. Once change logic is handled, display values in a view and then update child controllers.
        /// </summary>
        private void Update() {
            if (lastPerFrameUpdateFrame != Time.frameCount) {
                lastPerFrameUpdateFrame = Time.frameCount;
                UpdatePerFrame();
            }
            
            if(AnyObservableHasUpdate()) {
                // The stamp is taken before the handlers run, so it never postdates changes made
                // while they run.
                long currentTime = DateTime.Now.Ticks;
                UpdateOnChange();
                UpdateView();
                // Children refresh after this view is displayed and before UpdateAfterView.
                UpdateSubControllers();
                UpdateAfterView();
                LastUpdatedTime = currentTime;
            }
        }

        protected override void UpdateOnChange() { }
        
        protected virtual void UpdateAfterView() { }

        /// <summary>
        /// Iterates over all subscribed models and asks the view to display their value.
        /// </summary>
        protected virtual void UpdateView() {
            var view = GetView();
            // Nothing is displayed when there is no view or the view has been deleted.
            if (view == null || view.IsDeleted)
                return;
            
            // The outer collection is copied, so subscriptions added or removed during Display do
            // not break this loop.
            foreach(var observableList in SubscribedObservables.Values.ToArray()) {
                foreach(Observable observable in observableList) {
                    view.Display(observable);
                }
            }
        }

        private void UpdateSubControllers() {
            // The outer collection is copied, so children added or removed during the update do
            // not break this loop.
            foreach(var controllerSet in subcontrollers.Values.ToArray()) {
                foreach(Controller controller in controllerSet) {
                    if(!controller.IsDestroyed()) {
                        // Each refresh of this controller makes children register their models
                        // again. Each child's Update then refreshes only if its own observables
                        // changed.
                        controller.RegisterModels();
                        controller.Update();
                    }
                }
            }
        }

        private ISceneController GetSceneController(Controller controller) {
            // The search starts at the controller itself, so a scene controller resolves to
            // itself.
            for (var current = controller; current != null; current = current.ParentController) {
                if (current is ISceneController sceneController) {
                    return sceneController;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false, with a null document, when there is no scene controller or the name is
        /// not present.
        /// </summary>
        protected bool TryGetUIDocumentByName(string name, out UIDocument uIDocument) {
            if(SceneController == null) {
                uIDocument = null;
                return false;
            }

            if (SceneController.UiDocumentReferences.TryGetValue(name, out uIDocument)) {
                return true;
            }
            return false;
            
        }
    }
}
