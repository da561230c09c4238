/*
 * Loads an Evernote account's notebooks over Thrift's binary protocol during construction. It
 * first asks the user store for the account's note store URL, then lists notebooks there and
 * copies each one's guid, name and default flag into an identifier. The results are exposed as an
 * enumerable, and any failure sets Error instead of throwing.
 */
using System.Collections.Generic;
using Evernote.EDAM.Type;
using Evernote.EDAM.UserStore;
using Thrift.Protocol;
using Thrift.Transport;

namespace FileJugglerCore.Actions.Evernote
{
	public class EvernoteNotebookList
	{
		private readonly List<NotebookIdentifier> notebooks;

		public EvernoteNotebookList(string authToken)
		{
			notebooks = new List<NotebookIdentifier>();
			Error = false;
			try
			{
				var userStoreUrl = EvernoteConfiguration.EvernoteHost + "/edam/user";
				var userStoreUri = new System.Uri(userStoreUrl);
				var userStoreTransport = new THttpClient(userStoreUri);
				var userStoreProtocol = new TBinaryProtocol(userStoreTransport);
				var userStore = new UserStore.Client(userStoreProtocol);

				// The note store address comes from the user store for this token, so it has to be
				// fetched before any notebook can be listed.
				var noteStoreUrl = userStore.getNoteStoreUrl(authToken);
				var noteStoreTransport = new THttpClient(new System.Uri(noteStoreUrl));
				var noteStoreProtocol = new TBinaryProtocol(noteStoreTransport);
				var noteStore = new global::Evernote.EDAM.NoteStore.NoteStore.Client(noteStoreProtocol);

				var accountNotebooks = noteStore.listNotebooks(authToken);
				foreach (Notebook book in accountNotebooks)
				{
					notebooks.Add(new NotebookIdentifier()
					{
						Guid = book.Guid,
						Name = book.Name,
						Default = book.DefaultNotebook
					});
				}
			}
			catch
			{
				// Every exception ends up here, so notebooks added before a failure stay in the
				// list and callers should check Error before trusting Notebooks.
				Error = true;
			}
		}

		public bool Error { get; private set; }

		public IEnumerable<NotebookIdentifier> Notebooks
		{
			get
			{
				return notebooks;
			}
		}
	}
}
