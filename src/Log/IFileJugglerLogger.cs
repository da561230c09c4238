using System;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// The log that rules, conditions and actions write to.
    /// </summary>
    public interface IFileJugglerLogger
    {
        void Debug(string messageTemplate, params object[] propertyValues);
        void Information(string messageTemplate, params object[] propertyValues);
        void Warning(string messageTemplate, params object[] propertyValues);
        void Error(string messageTemplate, params object[] propertyValues);
        void Error(Exception exception, string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Tells the user something outside the log.
        /// </summary>
        void Notification(string title, string message, bool isError);

        void RuleErrorNotification(string message, string ruleDescription);

        /// <summary>
        /// Sets the status text until the returned object is disposed, which puts the previous
        /// text back.
        /// </summary>
        IDisposable SetStatus(string status);
    }
}
