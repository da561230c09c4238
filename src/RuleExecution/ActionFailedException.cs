/*
 * Wraps an action's exception with the message "<action name> failed", keeping the cause as the
 * inner exception.
 */
using System;

namespace FileJugglerCore.RuleExecution
{
    public class ActionFailedException : Exception
    {
        public ActionFailedException(Actions.Action action, Exception inner)
            :base(action.Name + " failed", inner)
        {
        }
    }
}
