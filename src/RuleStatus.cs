/*
 * Gathers what a rule is doing for display: its monitor state, the minutes until the next interval
 * scan, the current action and running totals of files and bytes. The setters are private, so
 * these values change only through the public methods. Each of those methods sets its values and
 * raises a single PropertyChanged, and ToString joins everything into one status line.
 */
using System.ComponentModel;
using FileJugglerCore.Monitor;

namespace FileJugglerCore
{
    /// <summary>
    /// What a rule is doing: the state of its folder monitor, its current action and how much it
    /// has processed.
    /// </summary>
    public class RuleStatus : StatusBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public FileSystemMonitorStatus MonitorStatus { get; private set; }

        /// <summary>
        /// Only set in interval mode.
        /// </summary>
        public int MinutesToNextEvaluation { get; private set; }

        public string CurrentAction { get; private set; }

        public int FilesProcessed { get; private set; }

        public long BytesProcessed { get; private set; }

        public void BeginAction(string description)
        {
            CurrentAction = description;
            OnPropertyChanged(nameof(CurrentAction));
        }

        public void EndAction()
        {
            // With the action null, ToString drops the trailing ", action" part.
            CurrentAction = null;
            OnPropertyChanged(nameof(CurrentAction));
        }

        public void FileSystemMonitorStatusChanged(FileSystemMonitorStatus status)
        {
            // Resets the minutes to 0, so in interval mode ToString then shows "Scanning".
            FileSystemMonitorStatusChanged(status, 0);
        }

        public void FileSystemMonitorStatusChanged(FileSystemMonitorStatus status, int minutesToNextEvaluation)
        {
            MonitorStatus = status;
            MinutesToNextEvaluation = minutesToNextEvaluation;
            // Only MonitorStatus is named although the minutes change too, so listeners should
            // re-read both.
            OnPropertyChanged(nameof(MonitorStatus));
        }

        public void SetProcessed(int files, long bytes)
        {
            FilesProcessed = files;
            BytesProcessed = bytes;
            // One notification, named FilesProcessed, covers both totals.
            OnPropertyChanged(nameof(FilesProcessed));
        }

        public void FileProcessed(long bytes)
        {
            // Adds to the totals: after 2 files and 1000 bytes, FileProcessed(500) gives 3 files
            // and 1500 bytes.
            SetProcessed(FilesProcessed + 1, BytesProcessed + bytes);
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            string monitor;
            switch (MonitorStatus)
            {
                case FileSystemMonitorStatus.Starting:
                    monitor = "Starting";
                    break;
                case FileSystemMonitorStatus.Running:
                    monitor = "Watching";
                    break;
                case FileSystemMonitorStatus.RunningIntervalMode:
                    // For example, 5 minutes gives "Next scan in 5 minutes", and 0 or less gives
                    // "Scanning".
                    monitor = MinutesToNextEvaluation > 0 ? "Next scan in " + MinutesToNextEvaluation + " minutes" : "Scanning";
                    break;
                case FileSystemMonitorStatus.DirectoryDoesntExist:
                    monitor = "Watch folder doesn't exist";
                    break;
                case FileSystemMonitorStatus.Error:
                    monitor = "Error";
                    break;
                // Any value not listed above reads as "Stopped".
                default:
                    monitor = "Stopped";
                    break;
            }

            // Gives, for example, "Watching, 3 files processed (size)", followed by ", Moving"
            // while an action described as "Moving" is running.
            var status = monitor + ", " + FilesProcessed + " files processed (" + FriendlyFileProcessedSize(BytesProcessed) + ")";
            return CurrentAction == null ? status : status + ", " + CurrentAction;
        }
    }
}
