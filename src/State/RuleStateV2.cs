/*
 * Version 2 per-rule state, kept in two binary StateFiles under a directory named by the rule's
 * GUID: evaluated ignores and user ignores. Both are read when the object is constructed.
 * ClearFiles clears the evaluated files first and then the processed files.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using FileJugglerCore.State.LiteDb.Rules;

namespace FileJugglerCore.State
{
    public partial class RuleStateV2 : IRuleState
    {
        public event EventHandler<FileProcessEventArgs> FileProcessed;

        public StateFile<EvaluatedIgnoreState> EvaluatedIgnoreStateFile { get; set; }

        public StateFile<UserIgnoreState> UserIgnoreStateFile { get; set; }

        /// <summary>
        /// Built with a backslash separator. The field initializer runs before the constructor
        /// body, so the path is set when the files are opened.
        /// </summary>
        private readonly string statePath = Configuration.ConfigurationPathV2 + @"\State\Rules";

        /// <summary>
        /// Example path: ConfigurationPathV2\State\Rules\&lt;guid&gt;\EvaluatedIgnore.dat.
        /// </summary>
        public RuleStateV2(Guid ruleId)
        {
            EvaluatedIgnoreStateFile = new StateFile<EvaluatedIgnoreState>(Path.Combine(statePath, ruleId.ToString(), "EvaluatedIgnore.dat"));
            UserIgnoreStateFile = new StateFile<UserIgnoreState>(Path.Combine(statePath, ruleId.ToString(), "UserIgnore.dat"));
        }

        public void ClearFiles()
        {
            ClearEvaluatedFiles();
            ClearProcessedFiles();
        }
    }
}
