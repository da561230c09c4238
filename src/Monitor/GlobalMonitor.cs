/*
 * Keeps one set of file system monitors for all enabled rules and forwards their events. A
 * background thread loops: it applies queued rule additions, removals and edits, polls each
 * monitor's CheckStatus, then waits up to 5 seconds or until a rule event wakes it. Rules whose
 * directories match share one monitor, and shallower directories are placed first so deeper ones
 * can join them. Rule-storage events only enqueue work, and the monitor list is changed only on
 * the worker thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;

namespace FileJugglerCore.Monitor {
    /// <summary>
    /// Collects all active Rules with their Watchdirectories, maintains a proper list of FilesystemMonitors to check the directories of all rules and returns all relevant informations.
    /// Also takes care about overlapping monitors
    /// </summary>
    public class GlobalMonitor {

		/// <summary>
		/// Pairs a watch directory with its rule and its path depth, which sets the order in which
		/// directories are added.
		/// </summary>
		private class WatchDirectoryLevel {
            public WatchDirectory WatchDirectory { get; set; }
            public int Level { get; set; }
            public Rule Rule { get; set; }
        }

        public event EventHandler<FileSystemItemChanged> FileChanged;
        public event EventHandler<DirectoryEvaluationEvent> DirectoryChanged;
        public event EventHandler<Rule> RuleDisabled;

        private IRuleStorage ruleStorage;
		/// <summary>
		/// Set by Start so the first loop pass rebuilds every monitor from the enabled rules.
		/// </summary>
		private volatile bool ruleReset;
		private volatile bool killThread;
        /// <summary>
        /// These queues are filled by rule-storage event handlers on other threads and drained on
        /// the worker thread.
        /// </summary>
        private ConcurrentQueue<Rule> ruleChanges = new ConcurrentQueue<Rule>();
        private ConcurrentQueue<Rule> addedRules = new ConcurrentQueue<Rule>();
        private ConcurrentQueue<Rule> removedRules = new ConcurrentQueue<Rule>();
		/// <summary>
		/// Set by the rule handlers to end the worker's 5-second wait early.
		/// </summary>
		private readonly ManualResetEvent manualResetEvent = new ManualResetEvent(false);
		private List<FileSystemMonitorBase> fileSystemMonitors = new List<FileSystemMonitorBase>();

		#region Commands

		public void Start(IRuleStorage ruleStorage) {
			this.ruleStorage = ruleStorage;
            ruleReset = true;
            // The handlers are attached before the thread starts, so no change made after Start is
            // missed.
            ruleStorage.EnabledRuleChanged += EnabledRuleChanged;
            ruleStorage.EnabledRuleAdded += EnabledRuleAdded;
            ruleStorage.EnabledRuleRemoved += EnabledRuleRemoved;
			Thread thread = new Thread(Run);
            thread.CurrentCulture = thread.CurrentUICulture = new CultureInfo("en-US"); // Prevents not homogeneous decimal separator
            thread.IsBackground = true;
			thread.Priority = ThreadPriority.Lowest;
			thread.Start();
        }

		#endregion 

		private void Run()
		{
		    while (!killThread) {
                ProcessEnabledRulesChanges();
				FileSystemMonitorStatusCheck();
				// The event is reset after waking so the next pass waits again, whether it woke by
				// timeout or by a rule event.
				manualResetEvent.WaitOne(5000);
				manualResetEvent.Reset();
			}
        }

        private void EnabledRuleAdded(object sender, EventArgs e) {
            // The sender must be a Rule; any other sender throws on the cast.
            Rule rule = (Rule)sender;
            addedRules.Enqueue(rule);
            manualResetEvent.Set();
        }

        private void EnabledRuleRemoved(object sender, EventArgs e) {
            Rule rule = (Rule)sender;
            removedRules.Enqueue(rule);
            manualResetEvent.Set();
        }

        private void EnabledRuleChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            Rule rule = (Rule)sender;
            ruleChanges.Enqueue(rule);
            manualResetEvent.Set();
        }

        #region Process rule changes 
        private void ProcessEnabledRulesChanges() {
            Thread.Sleep(100); // Let all rules propagate their changes first

            // A full reset rebuilds everything from the enabled rules, so the queued changes are
            // dropped first.
            if (ruleReset) {
                while (removedRules.TryDequeue(out _)) { }
                while (addedRules.TryDequeue(out _)) { }
                while (ruleChanges.TryDequeue(out _)) { }
                // A reset stops every monitor and rebuilds from ruleStorage.EnabledRules without
                // raising RuleDisabled.
                RemoveAllWatchdirectories();
                AddAllWatchdirectories(ruleStorage.EnabledRules);
                ruleReset = false;
                return;
			}

			// remove
			HashSet<Rule> rulesToRemove = new HashSet<Rule>();
            while (removedRules.TryDequeue(out Rule removedRule)) {
                rulesToRemove.Add(removedRule);
            }

            // add
            HashSet<Rule> rulesToAdd = new HashSet<Rule>();
            while (addedRules.TryDequeue(out Rule addedRule)) {
				rulesToAdd.Add(addedRule);
			}

            // edit
            while (ruleChanges.TryDequeue(out Rule changedRule)) {
                // An edit is treated as remove plus add, so the rule's monitors are rebuilt from
                // its current watch directories.
                rulesToRemove.Add(changedRule);
                rulesToAdd.Add(changedRule);
			}

		    // Removal runs before addition, so monitors left without rules are stopped before new
		    // ones are grouped.
		    RemoveAllWatchdirectories(rulesToRemove);
		    AddAllWatchdirectories(rulesToAdd);
		}

		/// <summary>
		/// Walks the list backwards so RemoveAt keeps the remaining indices valid. Every listed
		/// rule is unsubscribed from every monitor, and each monitor left with no rules is stopped
		/// and dropped. RuleDisabled is then raised for each rule, including edited rules that are
		/// added back right after.
		/// </summary>
		private void RemoveAllWatchdirectories(IEnumerable<Rule> rules) {
			// Remove, Pass 1
			// -----------------------
			for (var i = fileSystemMonitors.Count - 1; i >= 0; i--) {
				FileSystemMonitorBase monitor = fileSystemMonitors[i];
				foreach (Rule rule in rules) {
					Console.WriteLine("Removing FileSystemMonitors for " + rule);
					monitor.RemoveSubscribedRule(rule);
				}
				if (!monitor.HasSubscribedRules) {
					monitor.Stop();
					fileSystemMonitors.RemoveAt(i);
				}
			}
			foreach (Rule rule in rules) {
				RuleDisabled?.Invoke(this, rule);
			}
		}

		/// <summary>
		/// Stops and forgets every monitor without unsubscribing rules from them.
		/// </summary>
		private void RemoveAllWatchdirectories()
		{
			// First remove all
            foreach (FileSystemMonitorBase monitor in fileSystemMonitors) {
                monitor.Stop();
            }

			fileSystemMonitors.Clear();
		}


		private void AddAllWatchdirectories(IEnumerable<Rule> rules) {
			// Build list
            List<WatchDirectoryLevel> watchDirectories = new List<WatchDirectoryLevel>();
		    foreach (Rule rule in rules) {
		        Console.WriteLine("Adding FileSystemMonitors for " + rule);
                foreach (WatchDirectory watchDirectory in rule.WatchDirectories) {
                    if (string.IsNullOrWhiteSpace(watchDirectory.Path))
                        continue; // Skip empty watch paths: happens if you select a webserver as watchpath
		            // Depth is the backslash-separated segment count after trailing backslashes
		            // are trimmed. Example: "C:\Data\In\" gives "C:\Data\In" and a level of 3.
		            int level = watchDirectory.Path.TrimEnd('\\').Split('\\').Length;
		            watchDirectories.Add(new WatchDirectoryLevel() {
                        WatchDirectory = watchDirectory, Level = level, Rule = rule
                    });
		        }
		    }

			// Sort: Big directories first
            foreach (WatchDirectoryLevel watchDirectoryLevel in watchDirectories.OrderBy(w => w.Level)) {
                // Ascending level puts parent folders first, so a deeper folder can join a parent
                // monitor that watches subdirectories.
                AddWatchDirectory(watchDirectoryLevel.WatchDirectory, watchDirectoryLevel.Rule);
            }

            // Clears the reset flag again after a full rebuild.
            ruleReset = false; // After reset and adding all the things
        }

		private void AddWatchDirectory(WatchDirectory watchDirectory, Rule rule) {
			bool foundLevelingDirectory = false;
			string newWatchedPath = watchDirectory.Path;
			foreach (FileSystemMonitorBase fileSystemMonitor in fileSystemMonitors)
			{
				// Example: a monitor on C:\A with subdirectories and Interval 0 takes a rule for
				// C:\A\B with subdirectories and Interval 0. If the C:\A\B rule lacks
				// subdirectories or has another interval, a new monitor is made. The first
				// matching monitor wins.
				bool rootDirEqual =
					PathHelper.IsSameDirAs(newWatchedPath, fileSystemMonitor.WatchDirectory.Path) ||
					(PathHelper.IsSubdirOfOrEqualTo(newWatchedPath, fileSystemMonitor.WatchDirectory.Path) && fileSystemMonitor.WatchDirectory.WatchSubDirs);
				bool subDirEqual = watchDirectory.WatchSubDirs == fileSystemMonitor.WatchDirectory.WatchSubDirs;
				bool intervalEqual = watchDirectory.Interval == fileSystemMonitor.WatchDirectory.Interval;

				if (rootDirEqual && subDirEqual && intervalEqual)
				{
					// The rule's own watch directory is passed, so the evaluation this raises
					// covers that path, not the monitor's root.
					fileSystemMonitor.AddSubscribedRule(rule, watchDirectory);
					foundLevelingDirectory = true;
					break;
				}
			}
            
			if (!foundLevelingDirectory) {
				FileSystemMonitorBase fileSystemMonitor;
				// Interval 0 on a local path gets real-time watching. Any interval, or any network
				// path, gets interval scans.
				if (watchDirectory.Interval == 0 && !PathHelper.IsNetworkPath(watchDirectory.Path)) {
					fileSystemMonitor = new FileSystemEventMonitor(watchDirectory);
				} else {
				    fileSystemMonitor = new IntervalMonitor(watchDirectory);
				}
				fileSystemMonitor.AddSubscribedRule(rule, watchDirectory);
                // The handlers are attached after AddSubscribedRule, so the evaluation that call
                // raises has no listener here. The first full evaluation comes from Start in
                // interval mode, or from the first CheckStatus that reaches Running in event mode.
                fileSystemMonitor.DirectoryEvaluation += FileSystemMonitorDirectoryChanged;
                fileSystemMonitor.FileChanged += FileSystemMonitorFileChanged;
                fileSystemMonitor.Start();
                fileSystemMonitors.Add(fileSystemMonitor);
			}
        }

        #endregion

        /// <summary>
        /// Called by thread, checking the status of all FileSystemWatchers. 
        /// This is needed when the directory wasn't available in time. It will be monitored as soon as it becomes available.
        /// </summary>
        private void FileSystemMonitorStatusCheck() {
			// Runs on every loop pass, at most about 5 seconds apart, letting monitors recover
			// missing folders or failed starts.
			foreach (FileSystemMonitorBase monitor in fileSystemMonitors) {
                monitor.CheckStatus();
            }
        }

		#region routing  event handlers

        /// <summary>
        /// Re-raises the event with GlobalMonitor as sender; the event arguments pass through
        /// unchanged.
        /// </summary>
        void FileSystemMonitorFileChanged(object sender, FileSystemItemChanged fileSystemItemChanged) {
            FileChanged?.Invoke(this, fileSystemItemChanged);
        }

	    void FileSystemMonitorDirectoryChanged(object sender, DirectoryEvaluationEvent fileSystemItemChanged) {
	        DirectoryChanged?.Invoke(this, fileSystemItemChanged);
	    }

        #endregion

    }

}
