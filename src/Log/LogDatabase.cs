using System;
using System.IO;
using FileJugglerCore.State.LiteDb;
using LiteDB;

namespace FileJugglerCore.Log
{
    /// <summary>
    /// The log database, Log.db in the configuration's State folder. Each call opens it, runs the
    /// work under one lock and closes it again, so no handle stays open between writes.
    /// </summary>
    public static class LogDatabase
    {
        private static readonly object databaseLock = new object();

        private static string FilePath => Path.Combine(Configuration.ConfigurationPath, "State", "Log.db");

        public static T Execute<T>(bool readOnly, Func<LiteDatabase, T> work)
        {
            lock (databaseLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                using var database = readOnly ? new LiteDatabase(new ConnectionString { Filename = FilePath, ReadOnly = true }) : new LiteDbFile(FilePath);
                return work(database);
            }
        }

        public static void Execute(bool readOnly, Action<LiteDatabase> work)
        {
            Execute(readOnly, database =>
            {
                work(database);
                return true;
            });
        }

        /// <summary>
        /// Rewrites the file without the space left by deleted entries.
        /// </summary>
        public static void Compact()
        {
            lock (databaseLock)
            {
                LiteDbFile.Rebuild(FilePath);
            }
        }
    }
}
