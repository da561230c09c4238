/*
 * Holds an evaluation's boolean outcome and an optional retry time, which stays null unless a
 * caller sets it.
 */
using System;

namespace FileJugglerCore.RuleExecution
{
    public class EvaluationResult
    {
        public bool Result { get; set; }

        public DateTime? RetryAfter { get; set; }

        public EvaluationResult()
        {
            RetryAfter = null;
        }
    }
}
