/*
 * Four values for an action's outcome: success, failure, retry, pending.
 */
namespace FileJugglerCore.RuleExecution
{
    public enum ActionStatus
    {
        Success,
        Fail,
        Retry,
        Pending
    }
}
