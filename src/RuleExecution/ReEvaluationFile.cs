using System;
using FileJugglerCore.Monitor;

namespace FileJugglerCore.RuleExecution
{
    /// <summary>
    ///     A File path and DateTime to add to a Queue of Files to recheck.
    /// </summary>
    public class ReEvaluationFile
    {
        /// <summary>
        /// All three values are fixed at construction; the properties have no setters, so a queued
        /// entry cannot be changed after it is added.
        /// </summary>
        public ReEvaluationFile(string filePath, DateTime reEvaluationTime,
            FileSystemItemChanged fileSystemItemChangedEvent)
        {
            FilePath = filePath;
            ReEvaluationTime = reEvaluationTime;
            FileSystemItemChangedEvent = fileSystemItemChangedEvent;
        }

        public string FilePath { get; }

        public DateTime ReEvaluationTime { get; }

        /// <summary>
        /// The original change event is kept so the re-check can be run with the same event data.
        /// </summary>
        public FileSystemItemChanged FileSystemItemChangedEvent { get; }
    }
}
