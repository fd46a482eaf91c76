/*
 * Shows a scrollable grid of quiz cards with a loading spinner. Init finds the container, the grid
 * and the spinner by element name, and it hides the spinner. AddSubView accepts only QuizCardView
 * subviews. Each one makes the container visible and is appended both to the grid and to a typed
 * list. ClearAssessmentCards empties the list and the grid, then hides the container. The
 * callback, display and subview-event hooks are left empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Dravinor.UIComponent;

namespace Dravinor.Views
{
    public class AssessmentView : View, ICompositeView
    {
        private const string ASSESSMENT_GRIDVIEW_CONTAINER = "assessment-scroll-view";
        private const string ASSESSMENT_GRIDVIEW = "gallery-assessment-gridview";
        private const string ASSESSMENT_SPINNER = "assessment-spinning";


        private VisualElement assessmentCardGridContainer;
        private VisualElement assessmentGridView;
        private SpinningWheel spinner;
        /// <summary>
        /// Tracks the same cards that AddSubView puts into the grid. ClearAssessmentCards empties
        /// it at the same time as the grid so the two stay in step.
        /// </summary>
        private readonly List<QuizCardView> assessmentCardViews = new List<QuizCardView>();

        public AssessmentView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public AssessmentView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public AssessmentView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            assessmentCardGridContainer = RootVisualElement.Q<VisualElement>(ASSESSMENT_GRIDVIEW_CONTAINER);
            assessmentGridView = RootVisualElement.Q<VisualElement>(ASSESSMENT_GRIDVIEW);
            spinner = RootVisualElement.Q<SpinningWheel>(ASSESSMENT_SPINNER);
            // The spinner starts hidden and appears only when ShowSpinner is called.
            spinner.Hide();
        }

        public void ShowSpinner()
        {
            spinner.Show();
        }

        public void HideSpinner()
        {
            spinner.Hide();
        }

        protected override void RegisterCallbacks()
        {
        }

        public override void Display(in object obj)
        {
        }

        public void ClearAssessmentCards()
        {
            assessmentCardViews.Clear();
            assessmentGridView.Clear();
            assessmentCardGridContainer.Hide();
        }

        public void AddSubView(View subView)
        {
            // Subviews of any other type are ignored, and the container stays as it was.
            if (subView is QuizCardView)
            {
                assessmentCardGridContainer.Show();
                assessmentGridView.Add(subView);
                assessmentCardViews.Add((QuizCardView)subView);
            }
        }

        public void RegisterSubviewEvents(View subView)
        {
        }
    }

}
