
namespace Dravinor.Networking
{
    /// <summary>
    /// Endpoint catalogue for the quiz service, with its own base URL and version. Its constructor
    /// is protected rather than private, so a subclass can add entries.
    /// </summary>
    public class QuizApi : WebApi
    {
        // Constants
        protected override string BaseUrl => System.Environment.GetEnvironmentVariable("OBVANEX_QUIZ_API_URL") ?? "https://quiz.service.example/api/v1";

        // Constructor
        // The 3rd argument is used to indicate whether the user has logged in or not.
        //   Each controller is always able to be accessed, "true" means before accessing the endpoint you need to login first.
        protected QuizApi(WebRequestType requestType, string resourcePath, bool authenticationRequired = true) : base(requestType, resourcePath, authenticationRequired)
        {
        }

        public static class Workspace
        {
            public static readonly QuizApi ListQuizzes = new QuizApi(WebRequestType.Get, "quiz");
        }

        public static class Quiz
        {
            /// <summary>
            /// Same path as Trial.SubmitAnswers; only Get versus Post tells them apart.
            /// </summary>
            public static readonly QuizApi GetTrialHistory = new QuizApi(WebRequestType.Get, "take/quiz/{quiz_id}");
        }

        public static class Question
        {
            public static readonly QuizApi GetChoices = new QuizApi(WebRequestType.Get, "quiz_question/quiz/{quiz_id}/answer_with_correct");
        }

        public static class Trial
        {
            public static readonly QuizApi SubmitAnswers = new QuizApi(WebRequestType.Post, "take/quiz/{quiz_id}");
            public static readonly QuizApi DownloadReport = new QuizApi(WebRequestType.Post, "take/{take_id}/quiz/{quiz_id}/report");
            public static readonly QuizApi GetDetails = new QuizApi(WebRequestType.Get, "take-answer/take/{take_id}");
        }
    }

}
