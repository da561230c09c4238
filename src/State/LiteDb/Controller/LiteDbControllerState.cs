/*
 * Opens the FileJuggler LiteDB state database and exposes one in-memory state object for each kind
 * of controller state. The constructor prepares the State directory, deletes a leftover log file,
 * opens the database with retries, then loads each state kind or creates a default. It subscribes
 * to each object's change events; every change queues a full rewrite of that object's document on
 * the dispatcher of the constructing thread. Evernote state gets the same database and dispatcher
 * and does its own saving. Queued saves run only when that thread processes its dispatcher queue,
 * and Dispose closes the database that all of them use.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.Controller
{
    /// <summary>
    /// Thrown when the database still fails to open on the fifth attempt; the last IOException is
    /// kept as the inner exception.
    /// </summary>
    public class LogFileIOException : IOException
    {
        public LogFileIOException(string message, IOException innerIoException) :
            base(message, innerIoException)
        {
        }
    }

    public class LiteDbControllerState : IDisposable
    {
        private LiteDatabase database;
        /// <summary>
        /// Captured once in the constructor; all save handlers queue their database writes onto
        /// this thread.
        /// </summary>
        private Dispatcher mainThreadDispatcher;

        public LiteDbControllerState()
        {
            var directoryPath = Path.Combine(Configuration.ConfigurationPath, "State");
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            // A leftover log file is removed before opening; if deletion fails (for example, the
            // file is locked), startup carries on regardless.
            var logFilePath = Path.Combine(directoryPath, "FileJuggler-log.db");
            if (File.Exists(logFilePath))
            {
                try
                {
                    File.Delete(logFilePath);
                }
                catch
                {
                    // ignored
                }
            }
            var databasePath = Path.Combine(Configuration.ConfigurationPath, "State", "FileJuggler.db");
            // Up to five attempts, 300 ms apart, and only IOException is retried. Example:
            // attempts 1 to 4 fail, giving 4 × 300 = 1200 ms of waiting, then a fifth failure
            // throws at once. Other exception types propagate on the first attempt.
            for (int cycle = 1; cycle <= 5; cycle++)
            {
                try
                {
                    database = new LiteDbFile(databasePath);
                }
                catch (IOException e)
                {
                    if (cycle == 5)
                    {
                        throw new LogFileIOException("Could not open log file: " + databasePath,
                            e);
                    }

                    Thread.Sleep(300);
                    continue;
                }

                // Reached only after a successful open; without it the loop would open the
                // database again.
                break;
            }

            // CurrentDispatcher returns the dispatcher of the constructing thread, creating one if
            // that thread has none.
            mainThreadDispatcher = Dispatcher.CurrentDispatcher;
            Evernote = new LiteDbEvernoteState(database, mainThreadDispatcher);
            
            // Each kind below is kept as a single document; the first one found is used. An empty
            // collection gives a fresh default object, which is not stored until its first change.
            Incentives = database.GetCollection<LiteDbIncentivesState>().FindAll().FirstOrDefault();
            if (Incentives == null)
            {
                Incentives = new LiteDbIncentivesState();
            }
            Messages = database.GetCollection<LiteDbMessagesState>().FindAll().FirstOrDefault();
            if (Messages == null)
            {
                Messages = new LiteDbMessagesState();
            }
            Updates = database.GetCollection<LiteDbUpdatesState>().FindAll().FirstOrDefault();
            if (Updates == null)
            {
                Updates = new LiteDbUpdatesState();
            }
            LogSettings = database.GetCollection<LiteDbLogSettings>().FindAll().FirstOrDefault();
            if (LogSettings == null)
            {
                LogSettings = new LiteDbLogSettings();
            }
            // Handlers are attached only to these instances; objects later assigned through the
            // public setters are not watched.
            Incentives.PropertyChanged += IncentivesChanged;
            Messages.PropertyChanged += MessagesChanged;
            Updates.PropertyChanged += UpdatesChanged;
            // Adding or removing ignored builds also rewrites the whole Updates document.
            Updates.IgnoreBuilds.CollectionChanged += IgnoreBuilds_CollectionChanged;
            LogSettings.PropertyChanged += LogSettingsChanged;
        }

        /// <summary>
        /// Deletes all documents and inserts the current object, so the collection ends up holding
        /// only this one document. The write is queued with BeginInvoke and runs later on the
        /// captured thread.
        /// </summary>
        private void LogSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            mainThreadDispatcher.BeginInvoke(new Action(() =>
            {
                ILiteCollection<LiteDbLogSettings> logSettingsCollection =
                    database.GetCollection<LiteDbLogSettings>();
                if (logSettingsCollection.FindAll().Any())
                {
                    logSettingsCollection.DeleteAll();
                }

                logSettingsCollection.Insert(LogSettings);
            }));
        }

        private void IgnoreBuilds_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SaveUpdates();
        }

        private void UpdatesChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveUpdates();
        }

        /// <summary>
        /// Shared by both Updates handlers, so a property change and an IgnoreBuilds change are
        /// saved the same way.
        /// </summary>
        private void SaveUpdates()
        {
            mainThreadDispatcher.BeginInvoke(new Action(() =>
            {
                ILiteCollection<LiteDbUpdatesState> updatesCollection =
                    database.GetCollection<LiteDbUpdatesState>();
                // The delete is skipped when the collection is empty, as on the first save after a
                // default was created.
                if (updatesCollection.FindAll().Any())
                {
                    updatesCollection.DeleteAll();
                }

                updatesCollection.Insert(Updates);
            }));
        }

        private void MessagesChanged(object sender, PropertyChangedEventArgs e)
        {
            mainThreadDispatcher.BeginInvoke(new Action(() =>
            {
                ILiteCollection<LiteDbMessagesState> messagesCollection =
                    database.GetCollection<LiteDbMessagesState>();
                if (messagesCollection.FindAll().Any())
                {
                    messagesCollection.DeleteAll();
                }

                messagesCollection.Insert(Messages);
            }));
        }

        private void IncentivesChanged(object sender, PropertyChangedEventArgs e)
        {
            mainThreadDispatcher.BeginInvoke(new Action(() =>
            {
                ILiteCollection<LiteDbIncentivesState> incentivesCollection =
                    database.GetCollection<LiteDbIncentivesState>();
                if (incentivesCollection.FindAll().Any())
                {
                    incentivesCollection.DeleteAll();
                }

                incentivesCollection.Insert(Incentives);
            }));
        }

        public LiteDbIncentivesState Incentives { get; set; }
        public LiteDbMessagesState Messages { get; set; }
        public LiteDbEvernoteState Evernote { get; set; }
        public LiteDbUpdatesState Updates { get; set; }
        public LiteDbLogSettings LogSettings { get; set; }

        /// <summary>
        /// Closes the database that the Evernote state also uses.
        /// </summary>
        public void Dispose()
        {
            database.Dispose();
        }
    }
}
