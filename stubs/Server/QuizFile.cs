// Stand-in for the Dravinor backend's quiz authoring: reads the --quizzes JSON file (format in quizzes.example.json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    /// <summary>
    /// The file is a JSON list of quizzes (or {"quizzes": [...]}). Each quiz: "workspace" (a workspace name or id, or "*" for
    /// every workspace), "project" (a project name or id in that workspace), "title", "description", "thumbnail" (optional
    /// text), "duration" (seconds), "id" (optional), "questions": [{"title", "description", "type" (default "single"),
    /// "asset" (optional asset name or id in the project; default its first asset), "id" (optional),
    /// "answers": [{"option", "correct", "id" (optional)}]}].
    /// </summary>
    public static class QuizFile
    {
        public static List<Quiz> Load(string path)
        {
            var root = Store.ParseJson(File.ReadAllText(path));
            var list = root as JArray ?? root["quizzes"] as JArray ?? throw new FormatException($"{path}: expected a list of quizzes or {{\"quizzes\": [...]}}.");
            var quizzes = new List<Quiz>();
            foreach (var item in list.OfType<JObject>())
            {
                var quiz = new Quiz
                {
                    WorkspaceRef = Text(item, "workspace", "workspace_id", "workspace_name") ?? "*",
                    ProjectRef = Text(item, "project", "project_id", "project_name"),
                    Title = Text(item, "title") ?? throw new FormatException($"{path}: a quiz has no title."),
                    Description = Text(item, "description") ?? "",
                    Thumbnail = Text(item, "thumbnail") ?? "",
                    Duration = int.TryParse(Text(item, "duration"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var d) ? d : 600,
                };
                quiz.Id = Text(item, "id") ?? quiz.Id;
                foreach (var q in (item["questions"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    var question = new QuizQuestion
                    {
                        Title = Text(q, "title") ?? "", Description = Text(q, "description") ?? "",
                        Type = Text(q, "type") ?? "single", AssetRef = Text(q, "asset", "asset_id", "asset_name"),
                    };
                    question.Id = Text(q, "id") ?? question.Id;
                    foreach (var a in (q["answers"] as JArray ?? new JArray()).OfType<JObject>())
                    {
                        var answer = new QuizAnswer { Option = Text(a, "option") ?? "", Correct = a["correct"]?.Type == JTokenType.Boolean && (bool)a["correct"] };
                        answer.Id = Text(a, "id") ?? answer.Id;
                        question.Answers.Add(answer);
                    }
                    quiz.Questions.Add(question);
                }
                quizzes.Add(quiz);
            }
            return quizzes;
        }

        private static string Text(JObject o, params string[] keys) =>
            keys.Select(k => o[k]).FirstOrDefault(t => t != null && t.Type != JTokenType.Null) is JToken t
                ? Convert.ToString(((JValue)t).Value, CultureInfo.InvariantCulture) : null;
    }
}
