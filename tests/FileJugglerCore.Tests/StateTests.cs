/*
 * Exercises the stores behind rules and the controller: per-rule file records, the log database
 * sink and purger, migration of version 2 configuration and state, exception reports and the
 * notebook list. Most tests write data through one instance, dispose it, then read it back through
 * a new instance or raw database access. This checks what was persisted, not only what was held in
 * memory.
 */
using System;
using System.IO;
using System.Linq;
using FileJugglerCore.Actions.Evernote;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.Log;
using FileJugglerCore.State;
using FileJugglerCore.State.LiteDb;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.State.LiteDb.Rules;
using FileJugglerCore.Variables;
using Serilog;
using Serilog.Events;
using Serilog.Parsing;
using Serilog.Sinks.PeriodicBatching;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class StateTests : TestEnvironment
    {
        [Fact]
        public void RuleStateSkipsRecordedFilesUntilModified()
        {
            var ruleId = Guid.NewGuid();
            var processed = WriteFile("processed.txt", "a");
            var turnedDown = WriteFile("turned-down.txt", "b");
            var archivePart = new FileInfo(WriteFile("archive.part01.rar", "c"));
            // The state is keyed by rule id, so a second instance with the same id reads what the
            // first one stored.
            using (var state = new CachedLiteDbRuleState(ruleId))
            {
                var info = FileInformation(processed);
                // A file that was never recorded is not ignored.
                Assert.False(state.ShouldIgnoreFile(info));
                state.AddProcessedFile(processed, info.Length, info.Created, info.Modified);
                // AddEvaluatedFile records a file whose condition was false, separately from the
                // processed record above it.
                state.AddEvaluatedFile(turnedDown, File.GetCreationTime(turnedDown), File.GetLastWriteTime(turnedDown));
                state.AddProcessedMultipartArchive(archivePart);
            }

            using (var state = new CachedLiteDbRuleState(ruleId))
            {
                Assert.True(state.ShouldIgnoreFile(FileInformation(processed)));
                // Processed and evaluated-false records are kept apart, so the processed file is
                // not reported as evaluated false.
                Assert.False(state.FileHasBeenEvaluatedFalse(FileInformation(processed)));
                Assert.True(state.FileHasBeenEvaluatedFalse(FileInformation(turnedDown)));
                Assert.True(state.IsMultipartArchiveExtracted(archivePart));
                // Only the recorded archive part counts as extracted.
                Assert.False(state.IsMultipartArchiveExtracted(new FileInfo(processed)));
                Assert.Equal(1, state.ProcessedFileCount());

                // Changing the modification time makes the record stale, so the processed file is
                // no longer ignored.
                File.SetLastWriteTime(processed, DateTime.Now.AddHours(-1));
                Assert.False(state.ShouldIgnoreFile(FileInformation(processed)));
                // ClearEvaluatedFiles drops the evaluated-false records.
                state.ClearEvaluatedFiles();
                Assert.False(state.FileHasBeenEvaluatedFalse(FileInformation(turnedDown)));
            }
        }

        [Fact]
        public void LogSinkWritesAndPurgerDeletesOldEntriesAndCompacts()
        {
            // The sink sits behind a batching sink. Disposing the logger at the end of the using
            // flushes the batch before the database is read.
            using (var logger = new LoggerConfiguration().WriteTo.Sink(new PeriodicBatchingSink(new FileJugglerLiteDbSink(), new PeriodicBatchingSinkOptions())).CreateLogger())
            {
                // ForContext adds a Rule property, which is stored as its own field.
                logger.ForContext("Rule", "Tidy").Information("Moved {file}", "a.txt");
                var oldTemplate = new MessageTemplateParser().Parse("Long ago, a message long enough to fill some pages");
                // 1001 warnings dated ten days back give enough old data for the purge to shrink
                // the file noticeably.
                for (var i = 0; i < 1001; i++)
                    logger.Write(new LogEvent(DateTimeOffset.Now.AddDays(-10), LogEventLevel.Warning, null, oldTemplate, Enumerable.Empty<LogEventProperty>()));
            }

            var entries = LogDatabase.Execute(true, db => db.GetCollection("log").FindAll().ToList());
            // 1001 old entries plus the one information entry make 1002.
            Assert.Equal(1002, entries.Count);
            // _m holds the rendered message with the string value quoted, _l the level name and _t
            // the timestamp.
            var moved = entries.Single(e => e["_m"] == "Moved \"a.txt\"");
            Assert.Equal("Tidy", moved["Rule"].AsString);
            Assert.Equal("Information", moved["_l"].AsString);
            Assert.True(moved["_t"].IsDateTime);

            var logDb = new FileInfo(Path.Combine(Configuration.ConfigurationPath, "State", "Log.db"));
            var fullLength = logDb.Length;
            // The ten-day-old entries are removed and the fresh entry stays. The wait ends once
            // compaction brings the file below half its earlier size.
            new LiteDbLogPurger(5, new FileJugglerLogger(new LoggerConfiguration().CreateLogger())).Start();
            WaitUntil(() => { logDb.Refresh(); return logDb.Exists && logDb.Length < fullLength / 2; });
            LogDatabase.Execute(true, db =>
            {
                Assert.Equal(moved, db.GetCollection("log").FindAll().Single());
                // After the purge the index version is set and the indexes are rebuilt: one per
                // IndexedFields entry, plus the _id index LiteDB keeps on every collection.
                Assert.Equal(LogConfiguration.LogDbIndexVersion, db.UserVersion);
                Assert.Equal(LogConfiguration.IndexedFields.Count() + 1, db.GetCollection("$indexes").Count());
            });
            // Only Log.db is left, with no other files starting with Log in the State folder.
            Assert.Equal(new[] { logDb.FullName }, Directory.GetFiles(logDb.DirectoryName, "Log*"));
        }

        [Fact]
        public void StartMigratesVersion2ConfigurationAndState()
        {
            var ruleId = Guid.NewGuid();
            var handled = WriteFile("handled.txt", "a");
            var turnedDown = WriteFile("turned-down.txt", "b");
            var rule = NewRule(Work, new Conditions.AllFiles());
            rule.RuleId = ruleId;
            SaveConfiguration(rule);
            // The saved Config.xml is moved into the version 2 folder. The current folder then has
            // no configuration, and start must migrate it.
            Directory.CreateDirectory(Configuration.ConfigurationPathV2);
            File.Move(Path.Combine(Configuration.ConfigurationPath, "Config.xml"), Path.Combine(Configuration.ConfigurationPathV2, "Config.xml"));

            var stateV2 = new RuleStateV2(ruleId);
            // Version 2 rule state keeps user-ignored and evaluated-ignored files in dictionaries
            // keyed by path, each with its modification date.
            stateV2.UserIgnoreStateFile.Data.UserIgnoreFiles[handled] = new IgnoreFileDates { FileModificationDate = File.GetLastWriteTime(handled) };
            stateV2.UserIgnoreStateFile.Data.OnPropertyChanged();
            stateV2.EvaluatedIgnoreStateFile.Data.EvaluatedIgnoreFiles[turnedDown] = new IgnoreFileDates { FileModificationDate = File.GetLastWriteTime(turnedDown) };
            stateV2.EvaluatedIgnoreStateFile.Data.OnPropertyChanged();
            // Version 2 notebook state is read from State/Evernote.dat under the old folder.
            var notebooksV2 = new EvernoteState(new StateFile<EvernoteStatePrivate>(Path.Combine(Configuration.ConfigurationPathV2, "State", "Evernote.dat")).Data);
            notebooksV2.AddNoteBook("guid-1", "Receipts");
            notebooksV2.AddNoteBook("guid-2", "Work");
            notebooksV2.EvernoteDefaultNotebookGuid = "guid-2";

            using (var running = new RunningController())
            {
                // After start, the migrated rule keeps its id. Its state treats the handled file
                // as processed and the other one as evaluated false.
                var migrated = running.Controller.Rules.Single();
                Assert.Equal(ruleId, migrated.RuleId);
                Assert.True(migrated.State.ShouldIgnoreFile(FileInformation(handled)));
                Assert.True(migrated.State.FileHasBeenEvaluatedFalse(FileInformation(turnedDown)));
            }

            using var controllerState = new LiteDbControllerState();
            // The notebooks and the default notebook guid were copied into the LiteDB controller
            // state.
            Assert.Equal(new[] { "Receipts", "Work" }, controllerState.Evernote.Notebooks.Select(n => n.Name).OrderBy(n => n));
            Assert.Equal("guid-2", controllerState.Evernote.DefaultNoteBookGuid);
        }

        [Fact]
        public void ExceptionReporterSavesReportFileAndDatabaseEntry()
        {
            // ReportException writes a local file containing the exception message and an
            // Errors.db entry with the same UniqueId.
            var report = new ExceptionReporter().ReportException(new InvalidOperationException("broken state"));
            Assert.True(report.SavedLocal);
            Assert.Contains("broken state", File.ReadAllText(report.FilePath));
            using var errors = new LiteDbFile(Path.Combine(Configuration.ConfigurationPath, "State", "Errors.db"));
            Assert.Equal(report.UniqueId, errors.GetCollection<ExceptionReportDbEntry>().FindAll().Single().UniqueId);
        }

        [Fact]
        public void NotebookListReadsTheAccount()
        {
            var name = "Notebook " + Guid.NewGuid();
            Directory.CreateDirectory(Path.Combine(Root, "evernote", name));
            // With a token, the list shows each folder under Root/evernote as a notebook whose
            // name and guid are both the folder name. An empty token sets Error and yields no
            // notebooks.
            var list = new EvernoteNotebookList("token");
            Assert.False(list.Error);
            Assert.Contains(list.Notebooks, n => n.Name == name && n.Guid == name);
            var refused = new EvernoteNotebookList("");
            Assert.True(refused.Error);
            Assert.Empty(refused.Notebooks);
        }
    }
}
