/*
 * Test condition that blocks the evaluating thread for SleepMs milliseconds and then always
 * passes. It is marked ClassDisabled.
 */
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Log;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Conditions
{
    [ClassDisabled]
    [ClassName("Sleep")]
    [ClassGroupName("Test")]
    [ClassOrder(1)]
    public class SleepCondition : Condition
    {
        public int SleepMs { get; set; }

        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            // Thread.Sleep treats -1 as an infinite wait and throws for any other negative value.
            System.Threading.Thread.Sleep(SleepMs);
            logger.Debug("Slept {ms} milliseconds = {result}", SleepMs, true);
            return new EvaluationResult() { Result = true };
        }

    }
}
