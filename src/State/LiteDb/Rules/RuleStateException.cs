/*
 * Exception for rule-state failures that keeps the underlying exception as its inner cause.
 */
namespace FileJugglerCore.State.LiteDb.Rules
{
    public class RuleStateException : System.Exception
    {
        public RuleStateException(string message, System.Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
