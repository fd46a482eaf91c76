/*
 * Backs one quiz card, observing a QuizModel and the user's active workspace. Without a quiz, the
 * card shows an empty state. Clicking a card with a quiz makes it the session's active quiz and
 * loads the assessment preview scene. When the view reports enabling with the project list, the
 * card is enabled with a thumbnail only if the quiz's project is in that list.
 */
using Dravinor.Controllers;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.Views;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using UnityEngine;
using Dravinor.Collections;

namespace Dravinor.Controllers
{
    /// <summary>
    /// Controller supporting gallery quiz card view.
    /// </summary>
    public class QuizCardController : Controller <QuizCardView>
    {
        protected override void Init()
        {
            // Checked once at Init; the empty state is not revisited later.
            if (GetSubscribed<QuizModel>() == null)
                View.ShowEmptyQuiz();
        }

        protected override void RegisterModels()
        {
            // Subscribing again from UpdateOnChange lets the card follow a change of active
            // workspace.
            SubscribeTo(AppSession.CurrentUser.ActiveWorkspace);
        }

        protected override QuizCardView InstantiateView()
        {
            return new QuizCardView(primaryUIDocument.visualTreeAsset.Instantiate());
        }


        private void NavigateAssessmentPreview()
        {
            var quiz = this.GetSubscribed<QuizModel>();
            if (quiz != null)
            {
                AppSession.Assessment.SetActiveQuiz(quiz);
                SceneManager.LoadScene("AssessmentPreview");
            }
        }

        protected override void RegisterViewEvents() 
        {
            View.EvtQuizClick += NavigateAssessmentPreview;
            View.EvtQuizCardEnable += QuizCardEnable;
        }

        private void QuizCardEnable(SelectionList<ProjectModel> projectList)
        {
            var quiz = this.GetSubscribed<QuizModel>();
            if (quiz != null)
            {
                string projectID = quiz.ProjectID;
                // Find the correct project in the list by matching projects IDs
                ProjectModel projectModel = projectList.Find(project => project.Id == projectID);

                // The matched project is subscribed, so its changes reach this card.
                if (projectModel != null)
                    SubscribeTo(projectModel);
                
                // Example: a quiz whose ProjectID is absent from the list, or an empty list,
                // disables the card and passes a null project to the view.
                if (projectList.Count > 0 && projectModel != null)
                    View.SetEnableCardAndThumbnail(true, projectModel);    
                else
                    View.SetEnableCardAndThumbnail(false, projectModel);  
            }
        }

        protected override void UpdateOnChange() 
        {
            RegisterModels();
        }

        protected override void UpdatePerFrame()
        {
        }
    }
}
