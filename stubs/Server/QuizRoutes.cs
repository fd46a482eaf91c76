// Stand-in for the Dravinor backend's quiz service (Q1-Q6): quizzes of a workspace, questions, takes scored from the answers, reports.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public static class QuizRoutes
    {
        public static void Map(Api api)
        {
            api.Map("GET", "quiz", c =>
            {
                var ws = c.Workspace();
                return Call.Ok("data", new JArray(c.Store.Quizzes.Where(q => Store.Matches(q, ws)).Select(q => c.Shapes.Quiz(q, ws))));
            });
            api.Map("GET", "quiz_question/quiz/{quiz_id}/answer_with_correct", c =>
            {
                var (q, ws) = Quiz(c);
                return Call.Ok("data", new JArray(q.Questions.Select(x => c.Shapes.Question(x, q, ws, x.Answers))));
            });
            api.Map("POST", "take/quiz/{quiz_id}", Submit);
            api.Map("GET", "take/quiz/{quiz_id}", c =>
            {
                var (q, _) = Quiz(c);
                return Call.Ok("data", new JArray(c.Store.Takes.Where(t => t.QuizId == q.Id && t.UserId == c.User.Id).Select(c.Shapes.Take)));
            });
            api.Map("POST", "take/{take_id}/quiz/{quiz_id}/report", Report);
            api.Map("GET", "take-answer/take/{take_id}", c =>
            {
                var t = Take(c);
                var q = Store.ById(c.Store.Quizzes, t.QuizId);
                var ws = c.Store.WorkspaceOf(q, c.User.Id);
                var rows = new JArray();
                foreach (var (questionId, chosen) in t.Answers)
                {
                    var question = Store.ById(q.Questions, questionId);
                    if (question != null) rows.Add(c.Shapes.Question(question, q, ws, chosen.Select(id => Store.ById(question.Answers, id)).Where(a => a != null)));
                }
                return Call.Ok("data", rows);
            });
        }

        private static (Quiz, Workspace) Quiz(Call c)
        {
            var q = Store.ById(c.Store.Quizzes, c.Arg("quiz_id"));
            var ws = q == null ? null : c.Store.WorkspaceOf(q, c.User.Id);
            return ws != null ? (q, ws) : throw new ApiError(404, "Quiz not found.");
        }

        private static QuizTake Take(Call c)
        {
            var id = c.Arg("take_id");
            return c.Store.Takes.FirstOrDefault(t => t.Id == id && t.UserId == c.User.Id) ?? throw new ApiError(404, "Take not found.");
        }

        /// <summary>Score = the percentage of the quiz's questions whose chosen answers are exactly the correct ones.</summary>
        private static JToken Submit(Call c)
        {
            var (q, _) = Quiz(c);
            if (c.Body["answers"] is JToken sent && sent.Type != JTokenType.Null && sent is not JArray)
                throw new ApiError(400, "answers must be a list of {question_id, answer_id[]}.");
            var chosen = new Dictionary<string, List<string>>();
            var order = new List<string>();
            foreach (var item in (c.Body["answers"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var questionId = (string)item["question_id"];
                if (Store.ById(q.Questions, questionId) == null) continue;
                var ids = item["answer_id"] is JArray list ? list.Select(t => (string)t).ToList()
                        : item["answer_id"] is JValue { Type: not JTokenType.Null } one ? new List<string> { (string)one } : new List<string>();
                if (!chosen.ContainsKey(questionId)) order.Add(questionId);
                chosen[questionId] = ids.Where(id => id != null).Distinct().ToList();
            }
            int.TryParse(c.Str("duration"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var duration);
            var now = DateTime.UtcNow;
            var t = new QuizTake
            {
                QuizId = q.Id, UserId = c.User.Id, Comment = c.Str("comment"), Duration = Math.Max(0, duration),
                ReferenceId = Convert.ToHexString(Guid.NewGuid().ToByteArray(), 0, 4), FinishedAt = Store.Stamp(now),
                StartAt = Store.Stamp(now.AddSeconds(-Math.Max(0, duration))),
                Times = c.Store.Takes.Count(x => x.QuizId == q.Id && x.UserId == c.User.Id) + 1,
            };
            foreach (var question in q.Questions)
            {
                var right = question.Answers.Where(a => a.Correct).Select(a => a.Id).ToHashSet();
                bool ok = chosen.TryGetValue(question.Id, out var picks) && picks.Count > 0 && right.SetEquals(picks);
                (ok ? t.CorrectQuestionIds : t.FailQuestionIds).Add(question.Id);
            }
            t.Score = q.Questions.Count == 0 ? 0 : (int)Math.Round(100.0 * t.CorrectQuestionIds.Count / q.Questions.Count, MidpointRounding.AwayFromZero);
            foreach (var id in order) t.Answers.Add(new KeyValuePair<string, List<string>>(id, chosen[id]));
            c.Store.Takes.Add(t);
            var take = c.Shapes.Take(t);
            var reply = (JObject)take.DeepClone();
            reply["message"] = $"Score: {t.Score}%";
            reply["data"] = take;
            return reply;
        }

        private static JToken Report(Call c)
        {
            var (q, _) = Quiz(c);
            var t = Take(c);
            if (t.QuizId != q.Id) throw new ApiError(404, "Take not found for this quiz.");
            var lines = new List<string>
            {
                $"Quiz: {q.Title}",
                $"Taken by: {c.User.DisplayName} ({c.User.Email})",
                $"Reference: {t.ReferenceId}   Attempt: {t.Times}",
                $"Started: {t.StartAt}   Finished: {t.FinishedAt}   Duration: {t.Duration / 60}:{t.Duration % 60:D2}",
                $"Score: {t.Score}% ({t.CorrectQuestionIds.Count} of {q.Questions.Count} questions answered correctly)",
                "",
            };
            int n = 0;
            foreach (var question in q.Questions)
            {
                var picks = t.Answers.FirstOrDefault(a => a.Key == question.Id).Value ?? new List<string>();
                var picked = string.Join(", ", question.Answers.Where(a => picks.Contains(a.Id)).Select(a => a.Option));
                var right = string.Join(", ", question.Answers.Where(a => a.Correct).Select(a => a.Option));
                lines.Add($"{++n}. {question.Title}");
                lines.Add($"    Your answer: {(picked.Length > 0 ? picked : "(none)")}   Correct answer: {right}   " +
                          (t.CorrectQuestionIds.Contains(question.Id) ? "RIGHT" : "WRONG"));
            }
            var pdf = Pdf.Make("Quiz report", lines.ToArray());
            return new JObject { ["status"] = "success", ["data"] = Convert.ToBase64String(pdf), ["file_name"] = $"report_{t.Id}.pdf" };
        }
    }
}
