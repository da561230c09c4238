/*
 * States and triggers of the folder monitors: why a directory is scanned, and what state a monitor
 * is in.
 */
namespace FileJugglerCore.Monitor
{
    public enum DirectoryEvaluationType
    {
        InitialEvaluation,
        DirectoryChanged,
        IntervalEvaluation
    }

    public enum FileSystemMonitorStatus
    {
        Stopped,
        Starting,
        Running,
        RunningIntervalMode,
        DirectoryDoesntExist,
        Error
    }
}
