/*
 * Base for UI Toolkit views. Each view wraps one root VisualElement, which comes from a
 * UIDocument, is passed in, or is instantiated from a VisualTreeAsset, and forwards visibility and
 * child changes to it. Views form a tree through SubviewList and ParentView, which ConnectSubview
 * links and Delete tears down from the top. Every constructor ends by running Init and then
 * RegisterCallbacks.
 */
using System.Collections.Generic;
using Dravinor.Base;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Views
{
    [System.Serializable]
    public abstract class View : IHasId
    {
        /// <summary>
        /// Inverse reference to <see cref="View"/> which references this one as a subview.
        /// </summary>
        public View ParentView { get; protected set; }
        private readonly List<View> _subviewList = new();
        public List<View> SubviewList => _subviewList;

        public string Id { get; protected set; }
        public VisualElement RootVisualElement { get; private set; }
        /// <summary>
        /// A deleted view reports false without querying its element.
        /// </summary>
        public bool IsVisible => !IsDeleted && RootVisualElement.IsVisible();
        
        public bool IsDeleted { get; protected set; } = false;


        protected View(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null)
        {
            // Without an explicit id the runtime type name is used, so views of the same type
            // share one Id.
            Id = viewId ?? GetType().Name;
            if (string.IsNullOrEmpty(rootVisualElementId))
                RootVisualElement = uiDocument.rootVisualElement;
            else
                RootVisualElement = uiDocument.rootVisualElement.Q(rootVisualElementId);
            // Init and RegisterCallbacks run inside the base constructor, before the derived
            // constructor body, so they cannot rely on state that body sets.
            Construct();
        }

        protected View(VisualElement rootVisualElement, string viewId = null)
        {
            Id = viewId ?? GetType().Name;
            RootVisualElement = rootVisualElement;
            Construct();
        }

        /// <summary>
        /// Instantiate builds a fresh element tree from the asset, which becomes this view's root.
        /// </summary>
        protected View(VisualTreeAsset visualTreeAsset, string viewId = null) : this(visualTreeAsset.Instantiate(),
            viewId)
        {
            
        }

        private void Construct()
        {
            Init();
            RegisterCallbacks();
        }

        protected abstract void Init();
        protected abstract void RegisterCallbacks();
        public abstract void Display(in object obj);

        public void ConnectSubview(View subview)
        {
            // Connecting the same subview again is ignored, so each appears in the list once.
            if (!SubviewList.Contains(subview))
            {
                SubviewList.Add(subview);
                subview.ParentView = this;
            }
        }


        public virtual void Show()
        {
            RootVisualElement.Show();
        }

        public virtual void ShowAfterMiliseconds(long miliseconds)
        {
            RootVisualElement.ShowAfterMiliseconds(miliseconds);
        }

        public virtual void Hide()
        {
            RootVisualElement.Hide();
        }

        public virtual void HideAfterMiliseconds(long miliseconds)
        {
            RootVisualElement.HideAfterMiliseconds(miliseconds);
        }

        public virtual void ToggleVisibility()
        {
            RootVisualElement.ToggleVisibility();
        }

        public virtual void SetVisibility(bool isVisible)
        {
            RootVisualElement.SetVisible(isVisible);
        }



        public virtual void Delete()
        {
            if (ParentView != null)
            {
                ParentView.SubviewList.Remove(this);
                ParentView = null;
            }

            if (SubviewList.Count > 0)
            {
                foreach (var subview in SubviewList)
                {
                    // Clearing ParentView first keeps the subview's Delete from removing it from
                    // this list while the list is enumerated, which would throw.
                    subview.ParentView = null;
                    subview.Delete();
                }
                
                SubviewList.Clear();
            }
            
            RootVisualElement.Delete();
            IsDeleted = true;
        }



        public virtual void AddVisualElement(VisualElement visualElement)
        {
            RootVisualElement.Add(visualElement);
        }

        public virtual void RemoveVisualElement(VisualElement visualElement)
        {
            RootVisualElement.Remove(visualElement);
        }

    }
}
