using Dravinor.Views;
using UnityEngine;
using Observable = Dravinor.Base.Observable;

namespace Dravinor.Controllers
{
    /// <summary>
    ///     Strongly typed abstract class for modular view invocation. I.e - In Awake, Start, or Update, you can reference
    ///     View.Method() instead of calling GetMethodFromView.Method().
    /// </summary>
    /// <typeparam name="ViewType"></typeparam>
    public abstract class Controller<ViewType> : Controller where ViewType : View
    {
        /// <summary>
        /// A view assigned in the inspector is used as is. Otherwise InstantiateView is asked for
        /// one on first access.
        /// </summary>
        [SerializeField]
        private ViewType _view;
        
        private bool isViewConstructed = false;
        public ViewType View { 
            get {
                TryCreateView();

                return _view;
            }
            protected set {
                _view = value;
            }
        }

        /// <summary>
        /// Runs once. The flag is set even when no view was produced, so InstantiateView is not
        /// retried, and RegisterViewEvents runs only when a view exists.
        /// </summary>
        private void TryCreateView() {
            if (!isViewConstructed) {
                if (_view == null) {
                    _view = InstantiateView();
                }
                isViewConstructed = true;
                if(_view != null)
                    RegisterViewEvents();
            }
        }

        /// <summary>
        /// Sealed, so subclasses hook in through Init and RegisterModels. The view may already
        /// exist if the parent asked for it during base.Construct.
        /// </summary>
        protected sealed override void Construct() {
            base.Construct();
            TryCreateView();
        }

        protected abstract void RegisterViewEvents();
        /// <summary>
        /// Tries to create a view instance for this controller type during construction, if one isn't already set in the inspector.
        /// </summary>
        protected virtual ViewType InstantiateView() => default(ViewType);

        public override View GetView() {
            return View;
        }

        protected override void OnDestroy() {
            // Reading View here can still create the view if it was never built. It is deleted
            // before the base destroys the children and the GameObject.
            View?.Delete();
            base.OnDestroy();
        }
    }
}
