/*
 * Matches every file: Evaluate logs true and returns a passing result without a RetryAfter, so a
 * rule that uses only this condition applies to each file it sees.
 */
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Attributes;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    [ClassName("All files")]
    [ClassGroupName("")]
    [ClassOrder(1)]
    public class AllFiles : Condition
    {
        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            logger.Debug("All files must be processed = {result}", true);
            return new EvaluationResult() { Result = true };
        }
    }
}
