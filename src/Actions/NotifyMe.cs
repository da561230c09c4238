/*
 * Shows a notification through the logger for the rule's file, with the text built from Message
 * with its variables filled in, and reports the variables that Message uses.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System.Collections.Generic;

namespace FileJugglerCore.Actions
{
    [ClassName("Notify me")]
    [ClassGroupName("4")]
    [ClassOrder(11)]
    public class NotifyMe : Action, IUsesVariables
    {
        protected override ActionStatus RunInternal()
        {
            // A blank result falls back to the file's full path, and a blank rule description
            // falls back to the fixed title.
            var message = VariableHandler.InsertVariableContent(Message, FileInformation);
            if (string.IsNullOrWhiteSpace(message))
                message = FileInformation.FullName;

            var title = SourceRule.Description;
            if (string.IsNullOrWhiteSpace(title))
                title = "File Juggler";

            // The status covers only the Notification call; the action returns Success in every
            // case.
            SourceRule.Status.BeginAction(FileInformation.FullName);
            Logger.Notification(title, message, false);
            SourceRule.Status.EndAction();
            
            return ActionStatus.Success;
        }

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
    }
}
