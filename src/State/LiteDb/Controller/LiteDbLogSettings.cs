/*
 * Logging settings stored as one LiteDB document; each setter raises PropertyChanged, even for an
 * unchanged value, and that triggers a rewrite of the document.
 */
namespace FileJugglerCore.State.LiteDb.Controller
{
    public class LiteDbLogSettings : LiteDbControllerStateItem
    {
        /// <summary>
        /// The defaults are written to the fields directly, so no change event fires: purge
        /// enabled, after 90 days, with debug logging off.
        /// </summary>
        public LiteDbLogSettings()
        {
            logPurgeAfterDays = 90;
            purgeLog = true;
            logDebug = false;
        }

        private int logPurgeAfterDays;
        public int LogPurgeAfterDays
        {
            get => logPurgeAfterDays;
            set
            {
                logPurgeAfterDays = value;
                OnPropertyChanged(nameof(LogPurgeAfterDays));
            }
        }

        private bool purgeLog;
        public bool PurgeLog
        {
            get => purgeLog;
            set
            {
                purgeLog = value;
                OnPropertyChanged(nameof(PurgeLog));
            }
        }

        private bool logDebug;
        public bool LogDebug
        {
            get => logDebug;
            set
            {
                logDebug = value;
                OnPropertyChanged(nameof(LogDebug));
            }
        }
    }
}
