using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FileJugglerCore.Monitor
{
    /// <summary>
    /// Base class for FileSystemEventMonitor and IntervalMonitor
    /// </summary>
    public abstract class FileSystemMonitorBase {

		#region Abstract methods

		/// <summary>
		/// Starts the monitor
		/// </summary>
	    public abstract void Start();

		/// <summary>
		/// Stops the monitor
		/// </summary>
	    public abstract void Stop();

        /// <summary>
        /// Called every 5 seconds by GlobalMonitor, do status checks (like do directory exist?) or other stuff in the monitor
        /// </summary>
        public abstract void CheckStatus();
        #endregion

        #region Subscribed rules handling
        /// <summary>
        /// Read by the events and status updates; the list itself is not synchronized.
        /// </summary>
        protected List<Rule> SubscribedRules { get; set; }

		public WatchDirectory WatchDirectory { get; set; }

		private FileSystemMonitorStatus _status;

		public FileSystemMonitorBase(WatchDirectory watchDirectory) {
			WatchDirectory = watchDirectory;
            SubscribedRules = new List<Rule>();
		}


        /// <summary>
        /// Rules are notified only when the value actually changes, so setting the same status
        /// again sends no update.
        /// </summary>
        protected FileSystemMonitorStatus Status {
            get { return _status; }
            set {
                if (value != _status) {
                    _status = value;
                    UpdateRuleStatus();
				}
			}
		}

        private void UpdateRuleStatus() {
            for (var i = 0; i < SubscribedRules.Count; i++)
            {
                UpdateRuleStatus(SubscribedRules[i]);
            }
        }

        private void UpdateRuleStatus(Rule rule)
        {
            rule.Status.FileSystemMonitorStatusChanged(Status);
        }

		/// <summary>
		/// Every rule that subscribes triggers its own full evaluation of the directory, even when
		/// the monitor is already running.
		/// </summary>
		public void AddSubscribedRule(Rule rule, WatchDirectory watchDirectory) {
		    SubscribedRules.Add(rule);
            UpdateRuleStatus(rule);
            StartCompleteEvaluation(watchDirectory, DirectoryEvaluationType.InitialEvaluation, "Started monitoring rule " + rule.Description);
		}

		/// <summary>
		/// The rule is told it is Stopped even if it was never subscribed to this monitor.
		/// </summary>
		public void RemoveSubscribedRule(Rule rule) {
			SubscribedRules.Remove(rule);
		    rule.Status.FileSystemMonitorStatusChanged(FileSystemMonitorStatus.Stopped);
		}

		public bool HasSubscribedRules => SubscribedRules.Count > 0;

		#endregion

		#region Evaluation starting

		private void StartCompleteEvaluation(WatchDirectory watchDirectory, DirectoryEvaluationType type, string triggerDescription) {
            InvokeDirectoryEvaluationEvent(watchDirectory.Path, watchDirectory.WatchSubDirs, type, triggerDescription);
        }
		#endregion

		/// <summary>
		/// Called by the GlobalMonitor after a complete monitor directory was reevaluated.
		/// </summary>
		public virtual void CompleteReevaluationDone() {}

		#region Events

		/// <summary>
		/// Eventhandler, called by the monitor when a single file changed
		/// </summary>
		public event EventHandler<FileSystemItemChanged> FileChanged;

		/// <summary>
		/// Eventhandler, called at anytime by the monitor when a complete directory evaluation is needed (like Monitor restart)
		/// </summary>
		public event EventHandler<DirectoryEvaluationEvent> DirectoryEvaluation;

        /// <summary>
        /// Every event carries a copy of the current subscriber list.
        /// </summary>
        protected void InvokeFileChangedEvent(string filePath, string triggerDescription)
        {
            FileChanged?.Invoke(this, new FileSystemItemChanged(filePath, SubscribedRules, triggerDescription));
        }


        protected void InvokeDirectoryEvaluationEvent(string directoryPath, bool evaluateSubdirs, DirectoryEvaluationType evaluationType, string triggerDescription)
        {
			var directoryEvaluationEvent = new DirectoryEvaluationEvent(directoryPath, SubscribedRules, triggerDescription, evaluateSubdirs, evaluationType);
			// The monitor adds itself so the evaluator can call CompleteReevaluationDone on it
			// afterwards.
			directoryEvaluationEvent.CallbackFileSystemMonitors.Add(this);
			DirectoryEvaluation?.Invoke(this, directoryEvaluationEvent);
		}
		#endregion

	}

}
