/*
 * Counters and timestamps persisted as a single LiteDB document. Each setter raises
 * PropertyChanged on every assignment, even when the value is unchanged. Each event queues a full
 * rewrite of the document, so frequent updates such as a running file count mean frequent writes.
 */
using System;
using FileJugglerCore.State.LiteDb.Controller;

namespace FileJugglerCore.State.LiteDb
{
    public class LiteDbIncentivesState : LiteDbControllerStateItem
    {
        /// <summary>
        /// Both dates start at DateTime.MinValue, which is earlier than any real time.
        /// lastFileProcessed is not set, but default(DateTime) has the same value.
        /// </summary>
        public LiteDbIncentivesState()
        {
            lastStatisticsMessage = DateTime.MinValue;
            nextFeedbackLicensedShow = DateTime.MinValue;
        }

        private DateTime lastStatisticsMessage;

        public DateTime LastStatisticsMessage
        {
            get => lastStatisticsMessage;
            set
            {
                lastStatisticsMessage = value;
                OnPropertyChanged(nameof(LastStatisticsMessage));
            }
        }

        private int filesProcessed;

        /// <summary>
        /// Plain int: the setter stores any value given, including negatives, without checks.
        /// </summary>
        public int FilesProcessed
        {
            get => filesProcessed;
            set
            {
                filesProcessed = value;
                OnPropertyChanged(nameof(FilesProcessed));
            }
        }

        private int feedbackLicenseShowCount;

        public int FeedbackLicenseShowCount
        {
            get => feedbackLicenseShowCount;
            set
            {
                feedbackLicenseShowCount = value;
                OnPropertyChanged(nameof(FeedbackLicenseShowCount));
            }
        }

        private DateTime nextFeedbackLicensedShow;

        public DateTime NextFeedbackLicensedShow
        {
            get => nextFeedbackLicensedShow;
            set
            {
                nextFeedbackLicensedShow = value;
                OnPropertyChanged(nameof(NextFeedbackLicensedShow));
            }
        }

        private DateTime lastFileProcessed;

        public DateTime LastFileProcessed
        {
            get => lastFileProcessed;
            set
            {
                lastFileProcessed = value;
                OnPropertyChanged(nameof(LastFileProcessed));
            }
        }
    }
}
