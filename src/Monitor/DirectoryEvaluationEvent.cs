/*
 * Event arguments for a directory-wide evaluation. They add to the file-change data whether
 * subdirectories are included and why the evaluation was raised.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FileJugglerCore.Monitor {
    public class DirectoryEvaluationEvent : FileSystemItemChanged
    {

        public DirectoryEvaluationEvent(string path, IEnumerable<Rule> sourceRules, string changedTriggerDescription, bool evaluateSubdirs, DirectoryEvaluationType evaluationType)
			: base(path, sourceRules, changedTriggerDescription)
        {
            EvaluateSubdirectories = evaluateSubdirs;
            EvaluationType = evaluationType;
        }

        /// <summary>
        /// Set from the watch directory's WatchSubDirs, or true for a subdirectory that changed.
        /// </summary>
        public bool EvaluateSubdirectories { get; set; }

		public DirectoryEvaluationType EvaluationType { get; set; }
	}
}
