/*
 * Data holders for a quiz submission: a duration, a comment and, for each question, a list of
 * answer IDs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubmitQuizPayloadAnswers
{
    public string[] answer_id;
    public string question_id;
}

public class SubmitAnswerPayload
{
    public string duration;
    public string comment;
    public List<SubmitQuizPayloadAnswers> answers = new List<SubmitQuizPayloadAnswers>();
}
