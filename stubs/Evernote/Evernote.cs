// Stand-in for the Evernote SDK (not served here) and its note service, which can't be had: the
// clients keep the account on this machine, in the folder named by the environment variable
// EVERNOTE_ACCOUNT (default: evernote-account under the temp folder). Each subfolder is a
// notebook; a note is stored in its notebook's folder as a folder holding title.txt, note.enml,
// tags.txt and its attachments. An empty token is refused as the service refuses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Evernote.EDAM.Error;
using Evernote.EDAM.Type;
using Thrift.Protocol;
using Thrift.Transport;

namespace Evernote.EDAM.Type
{
    public class Note
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string NotebookGuid { get; set; }
        public List<Resource> Resources { get; set; }
        public List<string> TagNames { get; set; }
    }

    public class Data
    {
        public int Size { get; set; }
        public byte[] BodyHash { get; set; }
        public byte[] Body { get; set; }
    }

    public class Resource
    {
        public string Mime { get; set; }
        public Data Data { get; set; }
        public ResourceAttributes Attributes { get; set; }
    }

    public class ResourceAttributes
    {
        public string FileName { get; set; }
    }

    public class Notebook
    {
        public string Guid { get; set; }
        public string Name { get; set; }
        public bool DefaultNotebook { get; set; }
    }
}

namespace Evernote.EDAM.Error
{
    public enum EDAMErrorCode
    {
        BAD_DATA_FORMAT = 2,
        PERMISSION_DENIED = 3,
        DATA_REQUIRED = 5,
        INVALID_AUTH = 8,
        AUTH_EXPIRED = 9,
        ENML_VALIDATION = 11
    }

    public class EDAMUserException : Exception
    {
        public EDAMUserException(EDAMErrorCode errorCode) : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; }
    }

    public class EDAMSystemException : Exception
    {
        public EDAMSystemException(EDAMErrorCode errorCode) : base(errorCode.ToString())
        {
            ErrorCode = errorCode;
        }

        public EDAMErrorCode ErrorCode { get; }
    }
}

namespace Evernote.EDAM.UserStore
{
    public class UserStore
    {
        public class Client
        {
            private readonly Uri userStoreUri;

            public Client(TProtocol protocol)
            {
                userStoreUri = ((THttpClient)protocol.Transport).Uri;
            }

            public string getNoteStoreUrl(string authenticationToken)
            {
                Account.CheckToken(authenticationToken);
                // The SDK asks the service for the account's note store URL; this stub returns the
                // user store address with its path replaced by /edam/note, and only checks that
                // the token is not empty.
                return new Uri(userStoreUri, "/edam/note").ToString();
            }
        }
    }
}

namespace Evernote.EDAM.NoteStore
{
    public class NoteStore
    {
        public class Client
        {
            /// <summary>
            /// The protocol is ignored. Unlike the SDK client, nothing is sent over Thrift, and the
            /// calls act on the local account folder.
            /// </summary>
            public Client(TProtocol protocol)
            {
            }

            public List<Notebook> listNotebooks(string authenticationToken)
            {
                Account.CheckToken(authenticationToken);
                return Directory.EnumerateDirectories(Account.Folder)
                    .Select(Path.GetFileName)
                    .OrderBy(name => name, StringComparer.Ordinal)
                    .Select(name => new Notebook { Guid = name, Name = name, DefaultNotebook = name == Account.DefaultNotebook })
                    .ToList();
            }

            /// <summary>
            /// Stores the note in its notebook (the default one when none is given). The content
            /// must be well-formed ENML and every resource's hash must match its body.
            /// </summary>
            public Note createNote(string authenticationToken, Note note)
            {
                Account.CheckToken(authenticationToken);
                if (string.IsNullOrWhiteSpace(note.Title) || note.Content == null)
                    throw new EDAMUserException(EDAMErrorCode.DATA_REQUIRED);
                XDocument content;
                try
                {
                    content = XDocument.Parse(note.Content);
                }
                catch (System.Xml.XmlException)
                {
                    throw new EDAMUserException(EDAMErrorCode.ENML_VALIDATION);
                }
                if (content.Root?.Name != "en-note")
                    throw new EDAMUserException(EDAMErrorCode.ENML_VALIDATION);

                var notebook = string.IsNullOrEmpty(note.NotebookGuid) ? Account.DefaultNotebook : note.NotebookGuid;
                var notebookFolder = Path.Combine(Account.Folder, notebook);
                if (notebook != Account.DefaultNotebook && !Directory.Exists(notebookFolder))
                    throw new EDAMUserException(EDAMErrorCode.PERMISSION_DENIED);

                var noteFolder = Directory.CreateDirectory(Path.Combine(notebookFolder, System.Guid.NewGuid().ToString())).FullName;
                using (var md5 = MD5.Create())
                {
                    foreach (var resource in note.Resources ?? new List<Resource>())
                    {
                        if (!md5.ComputeHash(resource.Data.Body).SequenceEqual(resource.Data.BodyHash) || resource.Data.Size != resource.Data.Body.Length)
                            throw new EDAMUserException(EDAMErrorCode.BAD_DATA_FORMAT);
                        File.WriteAllBytes(Path.Combine(noteFolder, Path.GetFileName(resource.Attributes?.FileName ?? resource.Mime.Replace('/', '-'))), resource.Data.Body);
                    }
                }
                File.WriteAllText(Path.Combine(noteFolder, "title.txt"), note.Title);
                File.WriteAllText(Path.Combine(noteFolder, "note.enml"), note.Content);
                File.WriteAllLines(Path.Combine(noteFolder, "tags.txt"), note.TagNames ?? new List<string>());
                // The stub returns the note it was given with only NotebookGuid set, while the
                // service returns the created note with its own guid and timestamps.
                note.NotebookGuid = notebook;
                return note;
            }
        }
    }
}

namespace Evernote
{
    internal static class Account
    {
        public const string DefaultNotebook = "Default";

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("EVERNOTE_ACCOUNT");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Path.GetTempPath(), "evernote-account");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void CheckToken(string authenticationToken)
        {
            if (string.IsNullOrEmpty(authenticationToken))
                throw new EDAMUserException(EDAMErrorCode.INVALID_AUTH);
        }
    }
}
