/*
 * Keeps the Evernote notebook list in memory and mirrors it to a LiteDB collection, along with a
 * single stored auth token. DefaultNoteBookGuid and NotebookCount are derived from the list on
 * load and after each save, and PropertyChanged announces them. Every database call goes through
 * Dispatcher.Invoke, so it runs on the dispatcher thread while the caller blocks until it is done.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using FileJugglerCore.Actions.Evernote;
using LiteDB;

namespace FileJugglerCore.State.LiteDb.Controller
{
    public class LiteDbEvernoteState : LiteDbControllerStateItem
    {
        private readonly LiteDatabase stateDatabase;
        private readonly Dispatcher mainThreadDispatcher;
        private List<NotebookIdentifier> notebooks;

        public LiteDbEvernoteState(LiteDatabase stateDatabase, Dispatcher mainThreadDispatcher)
        {
            this.stateDatabase = stateDatabase;
            this.mainThreadDispatcher = mainThreadDispatcher;
            // The first count is taken here. Events raised in the constructor reach no handlers,
            // because none can be attached yet.
            notebooks = stateDatabase.GetCollection<NotebookIdentifier>().FindAll().ToList();
            NotebooksUpdated();
        }

        /// <summary>
        /// Rescans the list from a reset state. With no default notebook the GUID stays null, and
        /// if several are marked default, the last one wins. Example: three notebooks with only the
        /// second marked default give that notebook's GUID and a count of 3.
        /// </summary>
        private void NotebooksUpdated()
        {
            NotebookCount = 0;
            DefaultNoteBookGuid = null;
            foreach (var notebookIdentifier in notebooks)
            {
                if (notebookIdentifier.Default)
                {
                    DefaultNoteBookGuid = notebookIdentifier.Guid;
                }
                NotebookCount++;
            }
            OnPropertyChanged(nameof(DefaultNoteBookGuid));
            OnPropertyChanged(nameof(NotebookCount));
        }

        public string DefaultNoteBookGuid
        {
            get;
            private set;
        }

        public int NotebookCount
        {
            get;
            private set;
        }

        public IEnumerable<NotebookIdentifier> Notebooks => notebooks;
        
        /// <summary>
        /// The in-memory list is replaced first, then the stored collection is cleared and
        /// refilled. The derived values and events follow only after the blocking write returns.
        /// </summary>
        public void SaveNotebooks(IEnumerable<NotebookIdentifier> notebookList)
        {
            notebooks.Clear();
            notebooks.AddRange(notebookList);
            mainThreadDispatcher.Invoke(() =>
            {
                ILiteCollection<NotebookIdentifier> collection =
                    stateDatabase.GetCollection<NotebookIdentifier>();
                collection.DeleteAll();
                collection.InsertBulk(notebookList);
            });
            OnPropertyChanged(nameof(Notebooks));
            NotebooksUpdated();
        }

        /// <summary>
        /// Replaces any stored token, so at most one token document exists.
        /// </summary>
        public void SaveAuthToken(string authToken)
        {
            mainThreadDispatcher.Invoke(() =>
            {
                ILiteCollection<EvernoteAuthToken> collection =
                    stateDatabase.GetCollection<EvernoteAuthToken>();
                collection.DeleteAll();
                collection.Insert(new EvernoteAuthToken(authToken));
            });
        }

        /// <summary>
        /// Returns null when no token has been stored.
        /// </summary>
        public string GetAuthToken()
        {
            EvernoteAuthToken authToken = null;
            mainThreadDispatcher.Invoke(() =>
            {
                authToken = stateDatabase.GetCollection<EvernoteAuthToken>()
                    .FindAll().FirstOrDefault();
            });
            return authToken?.AuthToken;
        }

        /// <summary>
        /// Document type that holds the token string in its own collection.
        /// </summary>
        class EvernoteAuthToken
        {
            public EvernoteAuthToken(string authToken)
            {
                AuthToken = authToken;
            }

            public string AuthToken { get; set; }
        }
    }
}
