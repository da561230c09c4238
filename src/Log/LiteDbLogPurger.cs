/*
 * Deletes log documents older than a given number of days on a low-priority background thread. The
 * thread runs the purge once and then ends. It compacts the database only when more than 1000
 * entries were removed.
 */
using LiteDB;
using System;
using System.IO;
using System.Threading;

namespace FileJugglerCore.Log {
    public class LiteDbLogPurger {
        private readonly Thread workThread;
        private readonly IFileJugglerLogger logger;
        private int keepDays;

        public LiteDbLogPurger(int keepDays, IFileJugglerLogger logger) {
            this.keepDays = keepDays;
            this.logger = logger;
            workThread = new Thread(Run);
            workThread.IsBackground = true;
            workThread.Priority = ThreadPriority.Lowest;
        }

        /// <summary>
        /// A Thread can be started only once, so a second call throws.
        /// </summary>
        public void Start() {
            workThread.Start();
        }

        private void Run() {
            try {
                // Zero or a negative value turns purging off entirely.
                if (keepDays <= 0) { return; }
                int count = LogDatabase.Execute(false, PurgeLog);
                logger.Information("Deleted {count} log entries older than {days} days",
                    count, keepDays);
                if (count > 1000) { 
                    LogDatabase.Compact();
                }
            }
            catch (IOException) {
            }
            catch (Exception e) {
                logger.Error(e, "Could not purge old log entries: {error}", e.Message);
            }
        }

        private int PurgeLog(LiteDatabase db) {
            var collection = db.GetCollection("log");
            // With keepDays 30, any document whose "_t" time is earlier than now minus 30 days is
            // removed.
            var cutoffDate = DateTime.Now.AddDays(-keepDays);
            // The delete runs inside an explicit transaction that is committed before the count is
            // returned.
            db.BeginTrans();
            var deleted = collection.DeleteMany(doc => doc["_t"].AsDateTime < cutoffDate);
            db.Commit();
            return deleted;
        }
    }
}
