/*
 * Exposes Evernote notebook settings through EvernoteState, which wraps a serializable
 * EvernoteStatePrivate that holds the data. Callers read the notebook map and its count through
 * the wrapper. Changes go through methods that update the private object and then call its change
 * notification, which passes on to the StateData base.
 */
using System.Collections.Generic;

namespace FileJugglerCore.State
{
    public class EvernoteState
    {
        private readonly EvernoteStatePrivate evernoteStatePrivate;

        public EvernoteState(EvernoteStatePrivate evernoteStatePrivate)
        {
            this.evernoteStatePrivate = evernoteStatePrivate;
        }

        public int NoteBookCount
        {
            get { return evernoteStatePrivate.EvernoteNoteNotebooks.Count; }
        }

        /// <summary>
        /// Returns the live dictionary, so it shows later AddNoteBook calls until ClearNotebooks
        /// swaps in a new dictionary.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> EvernoteNoteNotebooks
        {
            get { return evernoteStatePrivate.EvernoteNoteNotebooks; }
        }

        public string EvernoteDefaultNotebookGuid
        {
            get { return evernoteStatePrivate.EvernoteDefaultNotebookGuid; }
            set { evernoteStatePrivate.EvernoteDefaultNotebookGuid = value; }
        }

        public void ClearNotebooks()
        {
            // A new dictionary replaces the old one, so anything still enumerating the old one
            // keeps the earlier entries.
            evernoteStatePrivate.EvernoteNoteNotebooks = new Dictionary<string, string>();
            evernoteStatePrivate.OnPropertyChanged();
        }

        public void AddNoteBook(string key, string value)
        {
            // Dictionary.Add throws on a duplicate or null key, and then no notification is
            // raised.
            evernoteStatePrivate.EvernoteNoteNotebooks.Add(key, value);
            evernoteStatePrivate.OnPropertyChanged();
        }
    }

    [System.Serializable]
    public class EvernoteStatePrivate : StateData
    {
        private string evernoteDefaultNotebookGuid;

        public EvernoteStatePrivate()
        {
            EvernoteNoteNotebooks = new Dictionary<string, string>();
        }

        /// <summary>
        /// Assigning this property directly raises no notification, unlike the GUID setter.
        /// </summary>
        public Dictionary<string, string> EvernoteNoteNotebooks
        {
            get;
            set;
        }

        public string EvernoteDefaultNotebookGuid
        {
            get { return evernoteDefaultNotebookGuid; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                evernoteDefaultNotebookGuid = value;
                OnPropertyChanged();
            }
        }

        public void OnPropertyChanged()
        {
            base.OnPropertyChanged();
        }
    }
}
