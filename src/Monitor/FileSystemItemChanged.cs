/*
 * Event arguments for a single changed item. They record the path, the rules subscribed at the
 * time, when the change was seen and a trigger description. The file also defines the exception
 * raised when a monitor is asked to watch a network path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace FileJugglerCore.Monitor {

    public class FileSystemItemChanged : EventArgs {

        public FileSystemItemChanged(string path, IEnumerable<Rule> sourceRules, string changedTriggerDescription) {
            Path = path;
            // The rules are copied into a new list, so later subscription changes on the monitor
            // do not alter this event.
            SourceRules = new List<Rule>(sourceRules);
            // The timestamp is taken when the event object is built, not when the file system
            // changed.
            ChangeTime = DateTime.Now;
            // InvokeDirectoryEvaluationEvent adds the raising monitor here.
            CallbackFileSystemMonitors = new ConcurrentBag<FileSystemMonitorBase>();
            ChangedTriggerDescription = changedTriggerDescription;
		}

        public string Path { get; }

        public DateTime ChangeTime { get; }

        public IEnumerable<Rule> SourceRules { get; }

        public ConcurrentBag<FileSystemMonitorBase> CallbackFileSystemMonitors { get; set; }

        public string ChangedTriggerDescription { get; set; }
		
	}

    /// <summary>
    /// Raised by FileSystemEventMonitor.Start, carrying the rejected path.
    /// </summary>
    public class NetworkPathNotSupported : NotSupportedException {
		public NetworkPathNotSupported(string message, string path) : base(message) {
			Path = path;
		}

		public string Path { get; }

	}
}
