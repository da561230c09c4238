/*
 * Copies version 2 binary state into the LiteDB stores. Evernote notebooks and the auth token go
 * first, then the processed and evaluated files of each rule, for every rule directory named by a
 * GUID. Each step opens its own LiteDB state object and disposes it when the step ends. Any
 * exception ends the whole migration at that point; it is reported and not rethrown, so steps
 * already done stay done.
 */
using System;
using System.IO;
using FileJugglerCore.Actions.Evernote;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.State.LiteDb.Rules;

namespace FileJugglerCore.State.LiteDb
{
    public static class StateMigration
    {
        /// <summary>
        /// The caller never sees an exception from here; failures go to the ExceptionReporter
        /// instead.
        /// </summary>
        public static void MigrateV2State()
        {
            try
            {
                RunMigration();
            }
            catch (Exception e)
            {
                var reporter = new ExceptionReporter();
                reporter.ReportException(e, true);
            }
        }

        /// <summary>
        /// Evernote is migrated first, so a failure there skips every rule.
        /// </summary>
        private static void RunMigration()
        {
            MigrateEvernoteState();
            var rulesStatePath = Configuration.ConfigurationPathV2 + @"\State\Rules";
            if (Directory.Exists(rulesStatePath))
            {
                // Directories whose names do not parse as a GUID are skipped.
                foreach (var directoryName in Directory.EnumerateDirectories(rulesStatePath))
                {
                    var directory = Path.GetFileName(directoryName);
                    if (Guid.TryParse(directory, out var guid))
                    {
                        MigrateRuleState(guid);
                    }
                }
            }
        }

        private static void MigrateEvernoteState()
        {
            var filePath = Path.Combine(Configuration.ConfigurationPathV2, "State", "Evernote.dat");
            // StateFile yields an empty object when the file is absent, so an empty notebook list
            // is then saved, and that clears any notebooks already in LiteDB.
            var stateFile = new StateFile<EvernoteStatePrivate>(filePath);
            var evernoteStateV2 = new EvernoteState(stateFile.Data);
            using var liteDbState = new LiteDbControllerState();
            var notebookList = new System.Collections.Generic.List<NotebookIdentifier>();
            foreach (var keyValuePair in evernoteStateV2.EvernoteNoteNotebooks)
            {
                notebookList.Add(new NotebookIdentifier
                {
                    Name = keyValuePair.Value,
                    Guid = keyValuePair.Key,
                    Default = keyValuePair.Key == evernoteStateV2.EvernoteDefaultNotebookGuid
                });
            }
            liteDbState.Evernote.SaveNotebooks(notebookList);
            var protectedV2EvernoteData = new ProtectedV2EvernoteData();
            var authToken = protectedV2EvernoteData.GetProtectedString("EvernoteAuthToken");
            // Null or empty tokens are not saved, so any token already stored is kept.
            if (!string.IsNullOrEmpty(authToken))
            {
                liteDbState.Evernote.SaveAuthToken(authToken);
            }
        }

        /// <summary>
        /// Constructing RuleStateV2 reads both v2 files of the rule; a missing file gives empty
        /// data, so nothing is added for it.
        /// </summary>
        private static void MigrateRuleState(Guid ruleId)
        {
            var ruleStateV2 = new RuleStateV2(ruleId);
            using var liteDbState = new CachedLiteDbRuleState(ruleId);
            foreach (var keyValuePair in ruleStateV2.UserIgnoreStateFile.Data.UserIgnoreFiles)
            {
                liteDbState.AddProcessedFile(keyValuePair.Key, 0, keyValuePair.Value.FileCreatedDate,
                    keyValuePair.Value.FileModificationDate);
            }

            foreach (var keyValuePair in ruleStateV2.EvaluatedIgnoreStateFile.Data.EvaluatedIgnoreFiles)
            {
                liteDbState.AddEvaluatedFile(keyValuePair.Key, keyValuePair.Value.FileCreatedDate,
                    keyValuePair.Value.FileModificationDate);
            }
        }
    }
}
