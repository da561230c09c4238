/*
 * Passes each log call to a Serilog logger, with the template and values unchanged. It prints
 * notifications to the console and keeps a status text that SetStatus sets for a scope. The
 * controller creates one per evaluated rule, over a Serilog logger given the rule as context, so
 * every entry written through it carries that rule.
 */
using System;
using Serilog;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// The log over Serilog. Notifications go to the console, the desktop's own notifications
    /// being out of reach.
    /// </summary>
    public class FileJugglerLogger : IFileJugglerLogger
    {
        private readonly ILogger logger;

        public FileJugglerLogger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Not synchronized; each instance keeps its own status.
        /// </summary>
        public string Status { get; private set; }

        public void Debug(string messageTemplate, params object[] propertyValues)
        {
            logger.Debug(messageTemplate, propertyValues);
        }

        public void Information(string messageTemplate, params object[] propertyValues)
        {
            logger.Information(messageTemplate, propertyValues);
        }

        public void Warning(string messageTemplate, params object[] propertyValues)
        {
            logger.Warning(messageTemplate, propertyValues);
        }

        public void Error(string messageTemplate, params object[] propertyValues)
        {
            logger.Error(messageTemplate, propertyValues);
        }

        public void Error(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            logger.Error(exception, messageTemplate, propertyValues);
        }

        public void Notification(string title, string message, bool isError)
        {
            Console.WriteLine((isError ? "[Error notification] " : "[Notification] ") + title + ": " + message);
        }

        public void RuleErrorNotification(string message, string ruleDescription)
        {
            // The rule's description becomes the title, and the notification is always printed as
            // an error.
            Notification(ruleDescription, message, true);
        }

        public IDisposable SetStatus(string status)
        {
            // The previous text is captured now, so nested calls undo in reverse order. Example:
            // status null, SetStatus("A"), then SetStatus("B"); disposing B's object gives "A",
            // then disposing A's gives null. Disposing them in the other order leaves "A".
            var previousStatus = Status;
            Status = status;
            return new StatusRestorer(() => Status = previousStatus);
        }

        private class StatusRestorer : IDisposable
        {
            private readonly Action restore;

            public StatusRestorer(Action restore)
            {
                this.restore = restore;
            }

            public void Dispose()
            {
                restore();
            }
        }
    }
}
