/*
 * Turns each batch of Serilog events into LiteDB documents and inserts them into the "log"
 * collection through LogDatabase.Execute. Each event is formatted to JSON text and parsed back
 * with LiteDB's JsonSerializer, so the stored fields are whatever that formatter writes. When the
 * database's UserVersion is older than LogConfiguration.LogDbIndexVersion, the configured indexes
 * are created and the version is raised before the insert. A compaction follows once Execute has
 * returned.
 */
using LiteDB;
using JsonSerializer = LiteDB.JsonSerializer;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Serilog.Formatting.Json;
using Serilog.Sinks.PeriodicBatching;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace FileJugglerCore.Log {
    /// <summary>
    /// Emits log events into a liteDB database file.
    /// </summary>
    /// <remarks>
    /// NOT thread-safe: see remarks on <seealso cref="PeriodicBatchingSink"/>.
    /// </remarks>
    public class FileJugglerLiteDbSink : IBatchedLogEventSink {

        private ITextFormatter formatter;

        public FileJugglerLiteDbSink() { }

        public async Task EmitBatchAsync(IEnumerable<LogEvent> batch) {
            // The formatter is created once, on the first batch, and reused for every later batch.
            if (formatter == null) {
                formatter = new FileJugglerLiteDbJsonFormatter(null);
            }

            // ToList materializes all documents before the database is opened, so formatting runs
            // outside the Execute callback.
            var documents = batch.Select(e => AsDocument(e, formatter)).ToList();
            var rebuild = false;
            LogDatabase.Execute(false, (db) => {
                var collection = db.GetCollection("log");

                if (db.UserVersion < LogConfiguration.LogDbIndexVersion) {
                    foreach (var fieldName in LogConfiguration.IndexedFields) {
                        collection.EnsureIndex(fieldName);
                    }

                    // Raising UserVersion means later batches skip the index step until
                    // LogDbIndexVersion grows again.
                    db.UserVersion = LogConfiguration.LogDbIndexVersion;
                    rebuild = true;
                }

                collection.Insert(documents);
            });
            if (rebuild) {
                // Compaction is called after Execute returns, outside the callback that inserted
                // the batch.
                LogDatabase.Compact();
            }
        }

        // NOTE: Always expected on an empty batch.
        public async Task OnEmptyBatchAsync() { }

        /// <summary>
        /// Formats the event to text and parses it back, so the result holds whatever JSON shape
        /// the formatter produces.
        /// </summary>
        private BsonDocument AsDocument(LogEvent logEvent, ITextFormatter formatter) {
            var builder = new StringWriter();
            formatter.Format(logEvent, builder);
            return JsonSerializer
                .Deserialize(new StringReader(builder.ToString()))
                .AsDocument;
        }

    }
}
