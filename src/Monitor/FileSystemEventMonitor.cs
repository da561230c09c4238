/*
 * Watches a local directory through a FileSystemWatcher and reports changes as file or directory
 * events. A start leaves the monitor in Starting. The periodic CheckStatus then promotes it to
 * Running and requests a full evaluation, or it builds the watcher again. A missing directory,
 * watcher errors and failed starts all move the status, and every status change is passed to the
 * subscribed rules by the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Monitor {
    public class FileSystemEventMonitor : FileSystemMonitorBase
    {
        #region File system watcher
        /// <summary>
        /// Counts consecutive failed watcher starts. It is reset to 0 once CheckStatus reaches
        /// Running.
        /// </summary>
        private int startTries;
		private FileSystemWatcher fileSystemWatcher;
		#endregion

		public FileSystemEventMonitor(WatchDirectory watchDirectory) : base(watchDirectory) {
            SubscribedRules = new List<Rule>();
		}

		#region File system watcher
		public override void Start(){
			// Network locations are refused. GlobalMonitor only creates this monitor for local
			// paths with an Interval of 0.
			if (PathHelper.IsNetworkPath(WatchDirectory.Path)) {
				throw new NetworkPathNotSupported(this.GetType() + " does not support network locations", WatchDirectory.Path);
			}
            TryStartFileSystemWatcher();
        }

        public override void Stop() {
            if (fileSystemWatcher != null)
            {
                // Events are turned off and the handlers are detached before disposal, so no
                // callback reaches this monitor after Stop.
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Renamed -= FileSystemWatcherChanged;
                fileSystemWatcher.Changed -= FileSystemWatcherChanged;
                fileSystemWatcher.Created -= FileSystemWatcherChanged;
                fileSystemWatcher.Error -= FileSystemWatcherError;
                fileSystemWatcher.Dispose();
                fileSystemWatcher = null;
            }
		    Status = FileSystemMonitorStatus.Stopped;
        }


        public void TryStartFileSystemWatcher() {
            try {
                // No watcher is made for a missing folder. CheckIfWatchDirectoryExists calls Start
                // again once the folder appears.
                if (!Directory.Exists(WatchDirectory.Path)) {
                    Status = FileSystemMonitorStatus.DirectoryDoesntExist;
                    return;
                }
                // A watcher left from an earlier start (after an error, or a folder that came back)
                // is released before its replacement is made.
                fileSystemWatcher?.Dispose();
                fileSystemWatcher = new FileSystemWatcher(WatchDirectory.Path);
                fileSystemWatcher.IncludeSubdirectories = WatchDirectory.WatchSubDirs;
                fileSystemWatcher.Renamed += FileSystemWatcherChanged;
                fileSystemWatcher.Changed += FileSystemWatcherChanged;
                fileSystemWatcher.Created += FileSystemWatcherChanged;
                fileSystemWatcher.Error += FileSystemWatcherError;
                // Status becomes Starting rather than Running. The next CheckStatus does the
                // promotion and raises the initial evaluation.
                fileSystemWatcher.EnableRaisingEvents = true;

                Status = FileSystemMonitorStatus.Starting;
            }
            catch (Exception e) {
                startTries++;
                Console.WriteLine("Error starting monitor:");
                Console.WriteLine("   " + WatchDirectory.Path);
                Console.WriteLine("   " + e.Message);
                // Example: the fourth failure prints "Retrying (4 of 5)" and keeps Starting, so
                // CheckStatus tries again. The fifth failure sets Error, and CheckStatus no longer
                // retries.
                if (startTries < 5) {
                    Console.WriteLine("   Retrying (" + startTries + " of 5)");
                    Status = FileSystemMonitorStatus.Starting;
                }
                else {
                    Console.WriteLine("   Giving up");
                    Status = FileSystemMonitorStatus.Error;
                }
                
            }
        }

        /// <summary>
        /// The change type only picks the description text. The path is then checked on disk. An
        /// existing file raises a file event, and an existing directory raises an evaluation of its
        /// subtree, but only when subdirectories are watched. A path that is gone raises nothing.
        /// </summary>
        private void FileSystemWatcherChanged(object sender, FileSystemEventArgs changedEventArgs) {
            string action;
            switch (changedEventArgs.ChangeType) {
                case WatcherChangeTypes.Created:
                    action = "created";
                    break;
                case WatcherChangeTypes.Renamed:
                    action = "renamed";
                    break;
                case WatcherChangeTypes.Deleted:
					action = "deleted";
                    break;
                default:
                    action = "changed";
                    break;
            }
            if (File.Exists(changedEventArgs.FullPath)) {
                InvokeFileChangedEvent(changedEventArgs.FullPath, "File " + action);
            }
            if (Directory.Exists(changedEventArgs.FullPath) && WatchDirectory.WatchSubDirs) {
                InvokeDirectoryEvaluationEvent(changedEventArgs.FullPath, true, DirectoryEvaluationType.DirectoryChanged, "Directory created");
            }
        }

        /// <summary>
        /// Setting Starting makes the next CheckStatus do one of two things. If the watcher still
        /// raises events, it returns to Running with a full evaluation. Otherwise it builds a new
        /// watcher.
        /// </summary>
        private void FileSystemWatcherError(object sender, ErrorEventArgs errorEventArgs)
        {
			Status = FileSystemMonitorStatus.Starting;
        }
		#endregion

		public override void CheckStatus() {
            // The existence check runs first, so a missing folder moves to DirectoryDoesntExist
            // before any restart is tried.
            CheckIfWatchDirectoryExists();

            if (Status == FileSystemMonitorStatus.Starting) {
                if (fileSystemWatcher != null && fileSystemWatcher.EnableRaisingEvents)
                {
                    Status = FileSystemMonitorStatus.Running;
                    InvokeDirectoryEvaluationEvent(WatchDirectory.Path, WatchDirectory.WatchSubDirs, DirectoryEvaluationType.InitialEvaluation, "Monitoring started, evaluating all files");
                    startTries = 0;
                }
                // Still Starting means no watcher exists, or it is not raising events, so another
                // start is attempted.
                if (Status == FileSystemMonitorStatus.Starting) {
                    TryStartFileSystemWatcher();    
                }
            }
        }


        /// <summary>
        /// Moves between DirectoryDoesntExist and other states. A folder that reappears is
        /// restarted through Start. A folder that vanishes is only marked here; its watcher is not
        /// stopped.
        /// </summary>
        private void CheckIfWatchDirectoryExists() {
            if (Status == FileSystemMonitorStatus.DirectoryDoesntExist) {
                if (Directory.Exists(WatchDirectory.Path)) {
                    Status = FileSystemMonitorStatus.Starting;
                    Start();
                }
            } else {
                if (!Directory.Exists(WatchDirectory.Path)) {
                    Status = FileSystemMonitorStatus.DirectoryDoesntExist;
                }
            }
        }

	}
}
