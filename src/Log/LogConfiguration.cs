using System.Collections.Generic;

namespace FileJugglerCore.Log
{
    public static class LogConfiguration
    {
        /// <summary>
        /// Raise this when IndexedFields changes, so the sink builds the indexes again.
        /// </summary>
        public static int LogDbIndexVersion => 1;

        /// <summary>
        /// Time, level and rule: the fields the log is searched and purged by.
        /// </summary>
        public static IEnumerable<string> IndexedFields => new[] { "_t", "_l", "Rule" };
    }
}
