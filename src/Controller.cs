/*
 * Loads the saved rules and user variables, opens the state and log databases, and starts the
 * global monitor, whose file and directory events go into a queue. A single background thread
 * takes events from that queue. For each file it checks the condition of each source rule and then
 * runs that rule's actions in order, recording processed, rejected and retried files in the rule's
 * state. Changes to the rule list or to a rule save the configuration and update the set of
 * enabled rules, which the monitor follows through the IRuleStorage events. Start must come before
 * anything else, and Dispose stops the thread before closing the databases.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.CustomCollections;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;
using FileJugglerCore.Monitor;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.State.LiteDb;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.State.LiteDb.RuleDescriptions;
using FileJugglerCore.Variables;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.PeriodicBatching;

namespace FileJugglerCore
{
    /// <summary>
    /// Joins the parts: loads the rules, keeps the configuration saved, starts the folder monitors
    /// and runs each rule on the files they report, on one evaluation thread.
    /// </summary>
    public class Controller : IRuleStorage, IDisposable
    {
        /// <summary>
        /// How long a file waits for another try after an action answered Retry.
        /// </summary>
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Static, so that EvernoteAuthToken can reach it without an instance. Start sets it, a
        /// second Start replaces it, and Dispose clears it.
        /// </summary>
        private static LiteDbControllerState controllerState;

        private readonly Configuration configuration = new Configuration(new VariableEnumerator(), new ConditionEnumerator(), new ActionEnumerator());
        /// <summary>
        /// Filled from the monitor events through QueueChange and drained only by the evaluation
        /// thread.
        /// </summary>
        private readonly NoDuplicatesConcurrentQueue<FileSystemItemChanged> changes = new NoDuplicatesConcurrentQueue<FileSystemItemChanged>();
        /// <summary>
        /// Files waiting for a retry time. Every access locks the list itself.
        /// </summary>
        private readonly List<ReEvaluationFile> reEvaluationFiles = new List<ReEvaluationFile>();
        /// <summary>
        /// Wakes the evaluation thread when a change is queued or on Dispose; without it the loop
        /// only looks again after its one-second wait.
        /// </summary>
        private readonly AutoResetEvent workAdded = new AutoResetEvent(false);
        private readonly GlobalMonitor globalMonitor = new GlobalMonitor();
        private readonly object enabledRulesLock = new object();
        /// <summary>
        /// The enabled rules as last announced through the events. The evaluation thread reads it
        /// and the rule change handlers replace it, both under enabledRulesLock.
        /// </summary>
        private HashSet<Rule> enabledRules = new HashSet<Rule>();
        private RuleDescriptionsState ruleDescriptionsState;
        private List<Variable> userVariables = new List<Variable>();
        private Serilog.Core.Logger serilogLogger;
        private IFileJugglerLogger logger;
        private Thread evaluationThread;
        /// <summary>
        /// Volatile, so the evaluation thread sees the write made by Dispose without taking a lock.
        /// </summary>
        private volatile bool stopping;

        public event PropertyChangedEventHandler EnabledRuleChanged;
        public event EventHandler EnabledRuleAdded;
        public event EventHandler EnabledRuleRemoved;

        /// <summary>
        /// The token saved in the running controller's state; null when there is none.
        /// </summary>
        public static string EvernoteAuthToken => controllerState?.Evernote.GetAuthToken();

        public AsyncObservableCollection<RuleItem> RuleItems { get; } = new AsyncObservableCollection<RuleItem>();

        /// <summary>
        /// Flattens groups: a group gives its rules, and any other item is cast to Rule, so an item
        /// that is neither throws here.
        /// </summary>
        public IEnumerable<Rule> Rules => RuleItems.SelectMany(item => item is RuleGroup group ? group.Rules : (IEnumerable<Rule>)new[] { (Rule)item });

        /// <summary>
        /// Returns a list taken at the time of the call, so later changes to the rules do not alter
        /// what a caller holds.
        /// </summary>
        public IEnumerable<Rule> EnabledRules => Rules.Where(rule => rule.Enabled).ToList();

        /// <summary>
        /// Must run on a thread that runs a dispatcher loop: the controller state saves through
        /// it.
        /// </summary>
        public void Start()
        {
            // V2 data is moved before any LiteDB file of this version is opened.
            if (!configuration.ConfigurationExists)
            {
                // The migration may create the configuration, which the check that follows then
                // loads.
                configuration.MigrateFromV2();
                StateMigration.MigrateV2State();
            }

            if (configuration.ConfigurationExists)
            {
                var configurationData = configuration.Load();
                foreach (var ruleItem in configurationData.Rules)
                    RuleItems.Add(ruleItem);
                userVariables = configurationData.UserVariables;
            }

            controllerState = new LiteDbControllerState();
            var logSettings = controllerState.LogSettings;
            serilogLogger = new LoggerConfiguration()
                .MinimumLevel.Is(logSettings.LogDebug ? LogEventLevel.Debug : LogEventLevel.Information)
                .WriteTo.Sink(new PeriodicBatchingSink(new FileJugglerLiteDbSink(), new PeriodicBatchingSinkOptions { Period = TimeSpan.FromSeconds(1) }))
                .WriteTo.Console(outputTemplate: "{Timestamp:HH:mm:ss} [{Level:u3}] {Rule} {Message:lj}{NewLine}{Exception}")
                .CreateLogger();
            logger = new FileJugglerLogger(serilogLogger);
            // Passes zero days when purging is turned off.
            new LiteDbLogPurger(logSettings.PurgeLog ? logSettings.LogPurgeAfterDays : 0, logger).Start();

            ruleDescriptionsState = new RuleDescriptionsState();
            foreach (var rule in Rules)
            {
                ruleDescriptionsState.AddRuleDescription(rule.RuleId, rule.Description);
                // Restores the processed counters shown in each rule's status from the rule's
                // saved state.
                rule.Status.SetProcessed(rule.State.ProcessedFileCount(), rule.State.ProcessedFilesBytes());
            }

            // The first snapshot of enabled rules; UpdateEnabledRules compares every later
            // snapshot with it.
            enabledRules = new HashSet<Rule>(EnabledRules);
            var changeMonitor = new RuleCollectionChangeMonitor(RuleItems);
            changeMonitor.CollectionChanged += RuleCollectionChanged;
            changeMonitor.RuleChanged += RuleChanged;

            // The thread starts before the monitor, so events from the monitor's first scans are
            // taken as they arrive. Being a background thread, it does not keep the process alive.
            evaluationThread = new Thread(EvaluateChanges) { IsBackground = true, CurrentUICulture = new CultureInfo("en-US") };
            evaluationThread.Start();
            globalMonitor.FileChanged += QueueChange;
            globalMonitor.DirectoryChanged += QueueChange;
            // The monitor gets this controller as its IRuleStorage, which gives it the enabled
            // rules and the added, removed and changed events.
            globalMonitor.Start(this);
        }

        #region Rule changes

        private void RuleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove, move or reset saves the whole list, then works out which rules
            // became enabled or disabled.
            SaveConfiguration();
            UpdateEnabledRules();
        }

        private void RuleChanged(object sender, PropertyChangedEventArgs e)
        {
            var rule = (Rule)sender;
            SaveConfiguration();
            ruleDescriptionsState.AddRuleDescription(rule.RuleId, rule.Description);
            // Toggling Enabled only changes the enabled set. Any other change to an enabled rule
            // clears the files it rejected and raises EnabledRuleChanged.
            if (e.PropertyName == nameof(Rule.Enabled))
            {
                UpdateEnabledRules();
            }
            else if (rule.Enabled)
            {
                // Files the old condition turned down get another look.
                rule.State.ClearEvaluatedFiles();
                EnabledRuleChanged?.Invoke(rule, e);
            }
        }

        /// <summary>
        /// Compares the enabled rules with those last seen, so that every kind of list change,
        /// a reset included, raises the right events.
        /// </summary>
        private void UpdateEnabledRules()
        {
            // The lock keeps IsEnabled on the evaluation thread from reading the set while it is
            // replaced. Example: last seen {A, B}, now {B, C}; A is reported removed, then C
            // added, and the set becomes {B, C}.
            lock (enabledRulesLock)
            {
                var currentRules = new HashSet<Rule>(EnabledRules);
                foreach (var rule in enabledRules.Except(currentRules))
                    EnabledRuleRemoved?.Invoke(rule, EventArgs.Empty);
                foreach (var rule in currentRules.Except(enabledRules))
                {
                    // A newly enabled rule has its description stored before the listeners hear of
                    // it.
                    ruleDescriptionsState.AddRuleDescription(rule.RuleId, rule.Description);
                    EnabledRuleAdded?.Invoke(rule, EventArgs.Empty);
                }
                enabledRules = currentRules;
            }
        }

        private void SaveConfiguration()
        {
            try
            {
                configuration.Save(new ConfigurationData { Rules = RuleItems.ToList(), UserVariables = userVariables });
            }
            catch (Exception e)
            {
                // A failed save is logged and swallowed, so the change to the rules still stands
                // in memory.
                logger.Error(e, "Could not save the configuration: {error}", e.Message);
            }
        }

        #endregion

        #region Evaluation

        private void QueueChange(object sender, FileSystemItemChanged change)
        {
            // TryAdd's result is ignored; the thread is woken either way.
            changes.TryAdd(change);
            workAdded.Set();
        }

        private void EvaluateChanges()
        {
            while (!stopping)
            {
                // Queued changes come first: each pass takes one and loops straight back, so
                // retries wait until the queue is empty.
                if (changes.TryTake(out var change))
                {
                    Evaluate(change);
                    continue;
                }

                foreach (var reEvaluationFile in TakeDueReEvaluationFiles())
                    EvaluateFile(reEvaluationFile.FilePath, reEvaluationFile.FileSystemItemChangedEvent);

                // Waits at most a second, so due retries are still checked about once a second
                // when no change arrives.
                workAdded.WaitOne(1000);
            }
        }

        private IEnumerable<ReEvaluationFile> TakeDueReEvaluationFiles()
        {
            lock (reEvaluationFiles)
            {
                // Example: a file queued at 10:00:00 with the ten-second RetryDelay is due from
                // 10:00:10 on.
                var due = reEvaluationFiles.Where(file => file.ReEvaluationTime <= DateTime.Now).ToList();
                // Removes what was taken, so each due entry is evaluated once.
                reEvaluationFiles.RemoveAll(due.Contains);
                return due;
            }
        }

        private void QueueReEvaluation(string filePath, DateTime reEvaluationTime, FileSystemItemChanged change)
        {
            lock (reEvaluationFiles)
            {
                reEvaluationFiles.Add(new ReEvaluationFile(filePath, reEvaluationTime, change));
            }
        }

        /// <summary>
        /// A directory event evaluates every file in it, and below it when asked, then tells its
        /// monitors that it is done.
        /// </summary>
        private void Evaluate(FileSystemItemChanged change)
        {
            if (change is DirectoryEvaluationEvent directoryEvent)
            {
                if (Directory.Exists(change.Path))
                {
                    var searchOption = directoryEvent.EvaluateSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    // Directory.GetFiles builds the whole list before the first file is evaluated.
                    foreach (var filePath in Directory.GetFiles(change.Path, "*", searchOption))
                        EvaluateFile(filePath, change);
                }

                // The callbacks run even when the directory is missing, so its monitors still
                // learn that the scan has ended.
                foreach (var monitor in directoryEvent.CallbackFileSystemMonitors)
                    monitor.CompleteReevaluationDone();
            }
            else
            {
                EvaluateFile(change.Path, change);
            }
        }

        private void EvaluateFile(string filePath, FileSystemItemChanged change)
        {
            // Only the rules whose monitor reported the change are tried. Each is checked again,
            // because it may have been disabled after the change was queued.
            foreach (var rule in change.SourceRules)
            {
                // Checking stopping lets Dispose end a long directory scan between two rules.
                if (stopping || !IsEnabled(rule) || !Watches(rule, filePath))
                    continue;
                try
                {
                    EvaluateRule(rule, filePath, change);
                }
                catch (Exception e)
                {
                    // One rule's failure is reported and logged, and the next rule still gets the
                    // file.
                    new ExceptionReporter().ReportException(e);
                    logger.Error(e, "Could not evaluate {file} for rule {rule}", filePath, rule);
                }
            }
        }

        private bool IsEnabled(Rule rule)
        {
            lock (enabledRulesLock)
            {
                return enabledRules.Contains(rule);
            }
        }

        /// <summary>
        /// A monitor may serve several rules, some watching only a part of its folder.
        /// </summary>
        private static bool Watches(Rule rule, string filePath)
        {
            // Example: for C:\In\Sub\a.txt the folder is C:\In\Sub. A watch on C:\In\Sub matches;
            // a watch on C:\In matches only when WatchSubDirs is set; a watch with a blank path
            // never matches.
            var folder = Path.GetDirectoryName(filePath);
            return rule.WatchDirectories.Any(w => !string.IsNullOrWhiteSpace(w.Path)
                && (folder.IsSameDirAs(w.Path) || (w.WatchSubDirs && folder.IsSubdirOfOrEqualTo(w.Path))));
        }

        private void EvaluateRule(Rule rule, string filePath, FileSystemItemChanged change)
        {
            // An earlier rule's action may have moved or deleted the file.
            if (!File.Exists(filePath))
                return;

            var fileInformation = new RuleFileInformation(filePath, userVariables);
            // Files the rule ignores, and files it has already rejected, are skipped before the
            // condition runs.
            if (rule.State.ShouldIgnoreFile(fileInformation) || rule.State.FileHasBeenEvaluatedFalse(fileInformation))
                return;

            // A logger tagged with the rule, giving the Rule field that the log indexes and that
            // the console template prints.
            var ruleLogger = new FileJugglerLogger(serilogLogger.ForContext("Rule", rule.ToString()));
            ruleLogger.Debug("Evaluating {file} ({trigger})", filePath, change.ChangedTriggerDescription);
            var result = rule.Condition.Evaluate(fileInformation, ruleLogger);
            if (!result.Result)
            {
                // A false result with a retry time queues the file again. Otherwise the rejection
                // is remembered, so the file is skipped until ClearEvaluatedFiles runs.
                if (result.RetryAfter.HasValue)
                    QueueReEvaluation(filePath, result.RetryAfter.Value, change);
                else
                    rule.State.AddEvaluatedFile(fileInformation.OriginalFullName, fileInformation.Created, fileInformation.Modified);
                return;
            }

            // Taken before any action runs, so the processed record holds the file as it was
            // found.
            var length = fileInformation.Length;
            var created = fileInformation.Created;
            var modified = fileInformation.Modified;
            // Actions run in order. The first one that does not report Success stops the rest, and
            // the file is not recorded as processed.
            foreach (var action in rule.Actions)
            {
                ActionStatus status;
                try
                {
                    status = action.Run(rule, fileInformation, ruleLogger);
                }
                catch (Exception e)
                {
                    // An exception ends this rule for this file, and the file is not queued for a
                    // retry.
                    var actionFailedException = new ActionFailedException(action, e);
                    new ExceptionReporter().ReportException(actionFailedException);
                    ruleLogger.Error(actionFailedException, "{action} failed on {file}", action.Name, fileInformation.FullName);
                    return;
                }

                // On Retry the whole rule, condition included, runs again from the start once
                // RetryDelay has passed.
                if (status == ActionStatus.Retry)
                    QueueReEvaluation(filePath, DateTime.Now + RetryDelay, change);
                if (status != ActionStatus.Success)
                    return;
            }

            // Reached only when every action succeeded.
            rule.State.AddProcessedFile(fileInformation.OriginalFullName, length, created, modified);
            // When an action moved or renamed the file, its new location is saved as a result
            // file.
            if (fileInformation.FullName != fileInformation.OriginalFullName && File.Exists(fileInformation.FullName))
                rule.State.AddResultFile(fileInformation.FullName, File.GetLastWriteTime(fileInformation.FullName));
            rule.Status.FileProcessed(length);
            // controllerState is static and shared; Dispose clears it only after the evaluation
            // thread has ended.
            controllerState.Incentives.FilesProcessed++;
            controllerState.Incentives.LastFileProcessed = DateTime.Now;
        }

        #endregion

        /// <summary>
        /// Stops the evaluation and the monitors, writes what the log still holds and closes the
        /// databases.
        /// </summary>
        public void Dispose()
        {
            // Order matters. The flag and the signal end the loop, and Join waits for the current
            // file; only then are the rules removed and the databases the thread uses closed.
            stopping = true;
            workAdded.Set();
            evaluationThread?.Join();
            lock (enabledRulesLock)
            {
                // Every enabled rule is announced as removed, so the listeners see each one leave.
                foreach (var rule in enabledRules)
                    EnabledRuleRemoved?.Invoke(rule, EventArgs.Empty);
                enabledRules.Clear();
            }

            // Disposing the Serilog logger flushes the batching sink while the databases are still
            // open.
            serilogLogger?.Dispose();
            foreach (var rule in Rules)
                rule.State.Dispose();
            ruleDescriptionsState?.Dispose();
            controllerState?.Dispose();
            // Cleared, so EvernoteAuthToken returns null after disposal.
            controllerState = null;
        }
    }
}
