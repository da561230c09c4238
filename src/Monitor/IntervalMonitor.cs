/*
 * Replaces real-time watching with full directory evaluations every few minutes. Start requests an
 * evaluation at once. A one-minute timer counts down only after CompleteReevaluationDone has been
 * called, and on reaching zero it stops and requests the next evaluation. Each tick in between
 * pushes the remaining minutes to the subscribed rules.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Timers;

namespace FileJugglerCore.Monitor {
	/// <summary>
	/// Initializes regular full scan for files in directory matching name/type pattern.
	/// </summary>
	/// <remarks>
	/// Used when a direcotry is mounted on a network path that does not support filesystem monitoring.
	/// </remarks>
	class IntervalMonitor : FileSystemMonitorBase {
		/// <summary>
		/// Ticks every 60000 ms; each tick is one minute of the countdown.
		/// </summary>
		private Timer evaluationTimer;
		private int intervalMinutes;
		private int minutesToNextEvaluation;

		/// <summary>
		/// The timer is only set up here. It first starts in CompleteReevaluationDone.
		/// </summary>
		public IntervalMonitor(WatchDirectory watchDirectory) : base(watchDirectory) {
			intervalMinutes = watchDirectory.Interval;
            evaluationTimer = new Timer();
            evaluationTimer.Interval = 60000;
            evaluationTimer.Elapsed += EvaluationTimerElapsed;
		}

		public override void Start() {
			InvokeDirectoryEvaluationEvent(WatchDirectory.Path, WatchDirectory.WatchSubDirs, DirectoryEvaluationType.InitialEvaluation, "Interval monitoring started, evaluating all files");
            Status = FileSystemMonitorStatus.RunningIntervalMode;
        }

		public override void Stop() {
			evaluationTimer.Stop();
			Status = FileSystemMonitorStatus.Stopped;
		}

		/// <summary>
		/// A missing folder stops the countdown. When it reappears, a full evaluation is requested,
		/// and the timer resumes only after CompleteReevaluationDone.
		/// </summary>
		public override void CheckStatus() {
		    if (!Directory.Exists(WatchDirectory.Path))
		    {
		        evaluationTimer.Stop();
		        Status = FileSystemMonitorStatus.DirectoryDoesntExist;
		    }
            else if (Status == FileSystemMonitorStatus.DirectoryDoesntExist)
            {
                InvokeDirectoryEvaluationEvent(WatchDirectory.Path, WatchDirectory.WatchSubDirs, DirectoryEvaluationType.InitialEvaluation, "Directory became avaiable, evaluating all files");
                Status = FileSystemMonitorStatus.RunningIntervalMode;
            }
        }


        /// <summary>
        /// Example with Interval 15: CompleteReevaluationDone sets 15. Ticks lower it to 14 down to
        /// 1, and each pushes the countdown. The 15th tick reaches 0, stops the timer and requests
        /// an evaluation. With Interval 0, the first tick evaluates.
        /// </summary>
        private void EvaluationTimerElapsed(object sender, ElapsedEventArgs e) {
            minutesToNextEvaluation--;
            if (minutesToNextEvaluation <= 0) {
                // The timer stays stopped, so a new countdown begins only when
                // CompleteReevaluationDone is called again.
                evaluationTimer.Stop();
                InvokeDirectoryEvaluationEvent(WatchDirectory.Path, WatchDirectory.WatchSubDirs, DirectoryEvaluationType.IntervalEvaluation, "Interval of " + WatchDirectory.Interval + " minutes passed since last evaluation.");
            }
            else {
                UpdateRuleStatusCountdown();
            }
        }

        public override void CompleteReevaluationDone() {
			minutesToNextEvaluation = intervalMinutes;
			evaluationTimer.Start();
			UpdateRuleStatusCountdown();
		}

        /// <summary>
        /// Sends the current status with the minutes left to each subscribed rule.
        /// </summary>
        private void UpdateRuleStatusCountdown() {
            for (var i = 0; i < SubscribedRules.Count; i++)
            {
                SubscribedRules[i].Status.FileSystemMonitorStatusChanged(Status, minutesToNextEvaluation);
            }
        }

    }
}
