/*
 * Keeps per-rule records of processed, evaluated and result files, plus extracted multipart
 * archives, in a LiteDB file named after the rule's Guid under the configuration's State/Rules
 * folder. Each record kind has its own collection, chosen by its CLR type and indexed on FilePath.
 * Writers replace any record with the same path, so each path normally has one entry per
 * collection. Lookups find a record by path and then require its stored modified ticks to equal
 * the file's current modified time, so a file changed since it was recorded is no longer skipped.
 * One ReaderWriterLockSlim lets reads run together and serialises every write and the final
 * Dispose.
 */
using LiteDB;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using static FileJugglerCore.Configuration;


namespace FileJugglerCore.State.LiteDb.Rules
{
    /// <summary>
    /// Base record shared by all file collections; Id is the LiteDB document key and ModifiedTicks
    /// holds DateTime.Ticks of the modified time passed in when the record was written.
    /// </summary>
    public class IgnoreFile
    {
        public int Id { get; set; }
        public string FilePath { get; set; }
        public long ModifiedTicks { get; set; }
    }

    public class ProcessedIgnoreFile : IgnoreFile
    {
        /// <summary>
        /// Added up across every processed record by ProcessedFilesBytes.
        /// </summary>
        public long ProcessedBytes { get; set; }
    }

    /// <summary>
    /// Read through FileHasBeenEvaluatedFalse and emptied by ClearEvaluatedIgnoreFiles,
    /// independently of processed and result records.
    /// </summary>
    public class EvaluatedIgnoreFile : IgnoreFile
    {
    }

    /// <summary>
    /// A file that a processed file became (renamed, moved or a followed copy); it is skipped like
    /// the processed file but not counted again.
    /// </summary>
    public class ResultIgnoreFile : IgnoreFile
    {
    }

    public class LiteDbRuleState : IRuleState, IDisposable
    {
        private readonly LiteDatabase database;
        /// <summary>
        /// Guards the database: queries take the read lock, inserts, updates, deletes, setup and
        /// Dispose take the write lock.
        /// </summary>
        private ReaderWriterLockSlim dbLock;

        public LiteDbRuleState(Guid ruleId)
        {
            // Created up front because LiteDB cannot create its file inside a folder that does not
            // exist.
            var stateFolder = Path.Combine(ConfigurationPath, "State", "Rules");
            if (!Directory.Exists(stateFolder))
            {
                Directory.CreateDirectory(stateFolder);
            }

            dbLock = new ReaderWriterLockSlim();
            try
            {
                dbLock.EnterWriteLock();
                database = new LiteDbFile(Path.Combine(stateFolder, ruleId + ".db"));
                var processedIgnoreFiles = database.GetCollection<ProcessedIgnoreFile>();
                // The index is non-unique (false); one record per path comes from the
                // find-then-update or delete-then-insert logic, not from the index.
                processedIgnoreFiles.EnsureIndex(x => x.FilePath, false);

                var evaluatedIgnoreFiles = database.GetCollection<EvaluatedIgnoreFile>();
                evaluatedIgnoreFiles.EnsureIndex(x => x.FilePath, false);

                database.GetCollection<ResultIgnoreFile>().EnsureIndex(x => x.FilePath, false);
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }

        public void AddEvaluatedIgnoreFile(string path, DateTime created, DateTime modified)
        {
            AddIgnoreFile(new EvaluatedIgnoreFile
            {
                FilePath = path,
                ModifiedTicks = modified.Ticks
            });
        }

        public void AddProcessedIgnoreFile(string path, long bytes,
            DateTime created, DateTime modified)
        {
            AddIgnoreFile(new ProcessedIgnoreFile
            {
                FilePath = path,
                ModifiedTicks = modified.Ticks,
                ProcessedBytes = bytes
            });
        }

        public void AddResultIgnoreFile(string path, DateTime modified)
        {
            AddIgnoreFile(new ResultIgnoreFile
            {
                FilePath = path,
                ModifiedTicks = modified.Ticks
            });
        }

        /// <summary>
        /// A multipart archive is recorded by the path and modified time of its first part.
        /// </summary>
        public void AddExtractedMultipartArchive(string path, DateTime modified)
        {
            try
            {
                dbLock.EnterWriteLock();
                var archives = database.GetCollection<ExtractedMultipartArchive>();
                // Removing older rows before inserting keeps a single record per path, so
                // MultipartArchiveExtracted compares against the latest modified time.
                archives.DeleteMany(x => x.FilePath == path);
                archives.Insert(new ExtractedMultipartArchive { FilePath = path, ModifiedTicks = modified.Ticks });
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }

        public bool MultipartArchiveExtracted(string path, DateTime modified)
        {
            try
            {
                dbLock.EnterReadLock();
                var archive = database.GetCollection<ExtractedMultipartArchive>().FindOne(x => x.FilePath == path);
                // Stored 500 ticks against a first part now modified at 500 gives true; modified
                // at 600 gives false, so a changed archive is treated as not yet extracted.
                return archive != null && archive.ModifiedTicks == modified.Ticks;
            }
            finally
            {
                dbLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Upserts by FilePath into the collection for TCollection, so recording the same path
        /// again overwrites its modified ticks and, for processed files, its byte count instead of
        /// adding a row.
        /// </summary>
        private void AddIgnoreFile<TCollection>(TCollection entry) where TCollection : IgnoreFile
        {
            try
            {
                dbLock.EnterWriteLock();
                var fileCollection = database.GetCollection<TCollection>();

                var existing = fileCollection.FindOne(x => x.FilePath == entry.FilePath);

                // If the file already exists then let's just update it
                if (existing != null)
                {
                    // Giving the new entry the stored Id makes Update replace that document;
                    // without it the update would not match the existing record.
                    entry.Id = existing.Id;
                    fileCollection.Update(entry);
                    return;
                }

                // If the file doesn't already exist then we'll just insert it as new
                fileCollection.Insert(entry);
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }

        public void RemoveProcessedIgnoreFile(string path)
        {
            try
            {
                dbLock.EnterWriteLock();
                database.GetCollection<ProcessedIgnoreFile>().DeleteMany(x => x.FilePath == path);
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }

        public bool FileHasBeenEvaluatedFalse(RuleFileInformation fileInformation)
        {
            return ShouldIgnoreFile<EvaluatedIgnoreFile>(fileInformation);
        }

        public bool ShouldIgnoreFile(RuleFileInformation fileInformation)
        {
            // A path counts as handled if it was processed itself or was produced as the result of
            // processing another file.
            return ShouldIgnoreFile<ProcessedIgnoreFile>(fileInformation) || ShouldIgnoreFile<ResultIgnoreFile>(fileInformation);
        }

        private bool ShouldIgnoreFile<TCollection>(RuleFileInformation fileInformation) where TCollection : IgnoreFile
        {
            IgnoreFile ignoreFile = null;
            try
            {
                dbLock.EnterReadLock();
                ignoreFile = database.GetCollection<TCollection>().FindOne(x => x.FilePath == fileInformation.OriginalFullName);
            }
            finally
            {
                // The lock is released before the comparison because the comparison reads only the
                // fetched record.
                dbLock.ExitReadLock();
            }

            if (ignoreFile == null)
            {
                return false;
            }

            // Stored ticks 1000 against a file whose Modified.Ticks is 1000 returns true (skip);
            // if the file was changed to 1200 it returns false and the file is handled again.
            return ignoreFile.ModifiedTicks == fileInformation.Modified.Ticks;
        }

        public int ProcessedIgnoreFileCount()
        {
            try
            {
                dbLock.EnterReadLock();
                // Only processed records are counted; result records are excluded so derived files
                // are not counted twice.
                return database.GetCollection<ProcessedIgnoreFile>().Count();
            }
            finally
            {
                dbLock.ExitReadLock();
            }
        }

        public long ProcessedFilesBytes()
        {
            try
            {
                dbLock.EnterReadLock();
                // Loads every processed record and sums ProcessedBytes; an empty collection gives
                // 0.
                return database.GetCollection<ProcessedIgnoreFile>().FindAll().Sum(p => p.ProcessedBytes);
            }
            finally
            {
                dbLock.ExitReadLock();
            }
        }


        /// <summary>
        /// Each clear takes the write lock on its own, so the two collections are emptied in two
        /// steps, not one.
        /// </summary>
        public void ClearBoth()
        {
            ClearEvaluatedIgnoreFiles();
            ClearProcessedIgnoreFiles();
        }

        public void ClearEvaluatedIgnoreFiles()
        {
            try
            {
                dbLock.EnterWriteLock();
                database.GetCollection<EvaluatedIgnoreFile>().DeleteAll();
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }

        public void ClearProcessedIgnoreFiles()
        {
            try
            {
                dbLock.EnterWriteLock();
                database.GetCollection<ProcessedIgnoreFile>().DeleteAll();
                // Result records are removed with processed ones, since each stems from a
                // processed file and should not keep being skipped once processed history is gone.
                database.GetCollection<ResultIgnoreFile>().DeleteAll();
            }
            finally
            {
                dbLock.ExitWriteLock();
            }

        }

        public void Dispose()
        {
            try
            {
                dbLock.EnterWriteLock();
                // Taking the write lock waits for any running read or write to finish before the
                // database is closed.
                database.Dispose();
            }
            finally
            {
                dbLock.ExitWriteLock();
            }
        }
    }
}
