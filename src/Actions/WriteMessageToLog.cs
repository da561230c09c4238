/*
 * Writes a log message for the rule's file, built from Message with its variables filled in, and
 * reports the variables that Message uses.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System.Collections.Generic;

namespace FileJugglerCore.Actions
{
    [ClassName("Write message to log")]
    [ClassGroupName("4")]
    [ClassOrder(12)]
    public class WriteMessageToLog : Action, IUsesVariables
    {
        public string Message { get; set; }

        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            foreach (var variableId in VariableHandler.ParseVariablesInString(Message))
            {
                yield return new VariableUsage()
                {
                    VariableId = variableId,
                    ContentRequired = true
                };
            }
        }

        protected override ActionStatus RunInternal()
        {
            var message = VariableHandler.InsertVariableContent(Message, FileInformation);

            // The status shows the path and the message even when the message is blank.
            SourceRule.Status.BeginAction(FileInformation.FullName + " " + message);
            if (string.IsNullOrWhiteSpace(message))
            {
                // A blank message falls back to logging the file's full path.
                Logger.Information("Write message to log: {file}", FileInformation.FullName);
            }
            else
            {
                // The filled-in text goes to the logger as the message itself, with no further
                // arguments.
                Logger.Information(message);
            }

            SourceRule.Status.EndAction();
            return ActionStatus.Success;
        }
    }
}
