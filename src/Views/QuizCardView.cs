/*
 * Drives a quiz summary card. Init looks up the card's elements by name, and RegisterCallbacks
 * turns clicks on the wrapper into EvtQuizClick. Display routes incoming data by its runtime type:
 * a QuizModel fills the title, duration and relative creation time and takes the card out of its
 * empty state, while a WorkspaceModel is only passed on through EvtQuizCardEnable. Callers switch
 * the placeholder with ShowEmptyQuiz and HideEmptyQuiz, and set the enabled state and thumbnail
 * with SetEnableCardAndThumbnail.
 */
using System;
using Dravinor.Collections;
using Dravinor.Models;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = Dravinor.Logger;

namespace Dravinor.Views
{
    public class QuizCardView : View
    {
        /// <summary>
        /// Element names queried in Init; each must match a name in the card's layout, or Q returns
        /// null for that field.
        /// </summary>
        private const string QUIZ_WRAPPER           = "quiz-wrapper";
        private const string QUIZ_CONTAINER         = "quiz-container";
        private const string QUIZ_CONTENT           = "quiz-content";
        private const string QUIZ_THUMBNAIL         = "quiz-thumbnail";
        private const string QUIZ_DURATION          = "quiz-duration";
        private const string QUIZ_DURATION_TEXT     = "quiz-duration-text";
        private const string QUIZ_TITLE             = "quiz-title-text";
        private const string QUIZ_CREATED           = "quiz-created";
        private const string QUIZ_EMPTY             = "quiz-empty";

        private VisualElement quizWrapper;
        private VisualElement quizContainer;
        private VisualElement quizContent;
        private VisualElement quizThumbnail;
        private VisualElement quizDuration;
        private Label quizDurationText;
        private Label quizTitle;
        private Label quizCreated;
        private VisualElement quizEmpty;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised with no subscribers and
        /// no null check.
        /// </summary>
        public event Action EvtQuizClick = () => { };
        public event Action<SelectionList<ProjectModel>> EvtQuizCardEnable = a => { };

        public QuizCardView( UIDocument uiDocument
                            , string rootVisualElementId = null
                            , string viewId = null
                            ) : 
            base( uiDocument
                , rootVisualElementId
                , viewId
                )
        {
        }

        public QuizCardView( VisualElement rootVisualElement
                            , string viewId = null
                            ) : 
            base( rootVisualElement
                , viewId
                )
        {
        }

        public QuizCardView( VisualTreeAsset visualTreeAsset
                            , string viewId = null
                            ) : 
            base( visualTreeAsset
                , viewId
                )
        {
        }

        /// <summary>
        /// RegisterCallbacks and the public methods use these fields, so they depend on this lookup
        /// having run.
        /// </summary>
        protected override void Init()
        {
            // Query the elements using the indicated id's into the text fields
            quizWrapper = RootVisualElement.Q<VisualElement>( QUIZ_WRAPPER );
            quizContainer = RootVisualElement.Q<VisualElement>( QUIZ_CONTAINER );
            quizContent = RootVisualElement.Q<VisualElement>( QUIZ_CONTENT );
            quizThumbnail = RootVisualElement.Q<VisualElement>( QUIZ_THUMBNAIL );
            quizDuration = RootVisualElement.Q<VisualElement>( QUIZ_DURATION );
            quizDurationText = RootVisualElement.Q<Label>( QUIZ_DURATION_TEXT );
            quizTitle = RootVisualElement.Q<Label>( QUIZ_TITLE );
            quizCreated = RootVisualElement.Q<Label>( QUIZ_CREATED );
            quizEmpty = RootVisualElement.Q<VisualElement>( QUIZ_EMPTY );
        }

        protected override void RegisterCallbacks()
        {
            quizWrapper.RegisterCallback<ClickEvent>( evt => EvtQuizClick() );
        }

        // this is default function if user doesn't have quiz
        public void ShowEmptyQuiz()
        {   
            quizCreated.Hide();
            quizContent.Hide();
            quizEmpty.Show();
            // Removing hover-effect drops the hover styling while only the placeholder shows;
            // HideEmptyQuiz adds it back.
            quizWrapper.RemoveFromClassList("hover-effect");
        }

        public void HideEmptyQuiz()
        {
            quizEmpty.Hide();
            quizContent.Show();
            quizCreated.Show();
            quizWrapper.AddToClassList("hover-effect");
        }

        /// <summary>
        /// A null quiz returns before anything changes, so the card keeps whatever it showed
        /// before.
        /// </summary>
        private void DisplayQuizCard( QuizModel quiz )
        {
            if ( quiz == null ) 
            {
                return;
            }

            // set text that display quiz_title and quiz_duration
            quizTitle.text = quiz.Title;
            // Duration is divided by 60 and shown as minutes, e.g. 300 gives "5 mins".
            quizDurationText.text = $"{ quiz.Duration / 60} mins" ;

            // getting how long the quiz has created
            DateTime createDateTime;
            // Parse throws if CreatedAt is not a recognizable date; the result is converted to UTC
            // so it can be subtracted from DateTime.UtcNow below.
            DateTime pDateTime = DateTime.Parse( quiz.CreatedAt );
            createDateTime = pDateTime.ToUniversalTime();

            // Brings the content back into view before the created text is written.
            HideEmptyQuiz();

            // Arms are tried top to bottom and the first match wins: 45 minutes gives "45 minutes
            // ago", 3 h 10 min gives "3 hours ago" from the Hours component, 30 hours gives
            // "yesterday" because TotalDays is 1.25, and 5.5 days gives "5 days ago".
            quizCreated.text = ( DateTime.UtcNow - createDateTime ) switch
            {
                var ts when ts.TotalHours < 1 => $"{ ts.Minutes } minutes ago",
                var ts when ts.TotalDays < 1 =>  $"{ ts.Hours } hours ago",
                var ts when ts.TotalDays < 2 =>  $"yesterday",
                var ts                       =>  $"{ ts.Days } days ago"
            };
        }

        /// <summary>
        /// Only raises EvtQuizCardEnable with the workspace's project list; what to enable is up to
        /// the subscribers.
        /// </summary>
        private void QuizCardEnable( SelectionList<ProjectModel> projectList )
        {
            EvtQuizCardEnable( projectList );
        }

        public void SetEnableCardAndThumbnail( bool status, ProjectModel project )
        {
            // enable quiz wrapper 
            quizWrapper.SetEnabled( status );

            // The enabled state is applied before this check, so it still changes when there is no
            // project or thumbnail; only the thumbnail update is skipped.
            if ( project == null || project.ThumbnailFile == null )
            {
                return;
            }
            
            // set thumnail of the newest project
            quizThumbnail.style.backgroundImage = project.ThumbnailFile?.Load<Texture2D>( AppResource.DefaultProjectThumbnail );
            // The image is sized to fill its parent and the tint reset to white so the texture
            // shows in its own colours.
            quizThumbnail.style.width = Length.Percent( 100 );
            quizThumbnail.style.height = Length.Percent( 100 );
            quizThumbnail.style.unityBackgroundImageTintColor = Color.white;           
        }

        public override void Display( in object obj )
        {
            // Any other type is ignored.
            switch ( obj )
            {
                case QuizModel quiz          :  DisplayQuizCard( quiz );          break;
                case WorkspaceModel workspace:  QuizCardEnable( workspace.ProjectList ); break;
            }
        }
    }
}
