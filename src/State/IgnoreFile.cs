/*
 * IgnoreFile records hold an Id, a path and modification ticks. One subclass adds a processed byte
 * count, and the others only tell the record type apart. EvaluatedIgnoreState keeps a thread-safe,
 * string-keyed map of IgnoreFileDates and exposes the base change notification.
 */
using System;

namespace FileJugglerCore.State
{
    public class IgnoreFile
    {
        public int Id { get; set; }

        public string FilePath { get; set; }

        public long ModifiedTicks { get; set; }
    }

    public class ProcessedIgnoreFile : IgnoreFile
    {
        public long ProcessedBytes { get; set; }
    }

    public class ExtractedMultipartArchive : IgnoreFile
    {
    }

    public class EvaluatedIgnoreFile : IgnoreFile
    {
    }

    [Serializable]
    public class EvaluatedIgnoreState : StateData
    {
        public EvaluatedIgnoreState()
        {
            EvaluatedIgnoreFiles = new System.Collections.Concurrent.ConcurrentDictionary<string, IgnoreFileDates>();
        }

        public System.Collections.Concurrent.ConcurrentDictionary<string, IgnoreFileDates> EvaluatedIgnoreFiles
        {
            get;
            // Outside code can change entries but cannot replace the dictionary.
            private set;
        }

        public void OnPropertyChanged()
        {
            base.OnPropertyChanged();
        }
    }
}
