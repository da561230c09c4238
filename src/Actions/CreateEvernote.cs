/*
 * Uploads the current file to Evernote as a new note, titled with the file name minus its
 * extension, with the file attached as a resource. Text, Markdown and .docx files also get their
 * text turned into ENML and placed after the media element that shows the attachment. The note is
 * sent over Thrift: the user store is asked for this account's note store URL, and that note store
 * then creates the note using the auth token from Controller. Read and connection failures return
 * Retry so the action can run again; authorization and server errors return Fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;
using FileJugglerCore.ExceptionReporting;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.State.LiteDb.Controller;
using TextFile = FileJugglerCore.FileContentReading.TextFileContentReader;
using WordFile = FileJugglerCore.FileContentReading.DocxContentReader;
using FileJugglerCore.Actions.Evernote;
using Thrift.Protocol;
using Thrift.Transport;

namespace FileJugglerCore.Actions {
  [ClassName("Upload to Evernote")]
  [ClassGroupName("3")]
  [ClassOrder(10)]
  public class CreateEvernote : Action {
	private readonly LiteDbEvernoteState evernoteState;

	protected override ActionStatus RunInternal() {
	  string authToken = Controller.EvernoteAuthToken;
	  string body = "";
	  // The file type decides how the body is built; the MIME type is a default that the text,
	  // Markdown and Word branches replace.
	  EvernoteFileType evernoteFileType = GetFileType(FileInformation.Extension);
	  string mimeType = GetMimeType(FileInformation.Extension);

	  // The limit is 104,857,600 bytes; the logged size uses integer division, so 150.7 MB shows
	  // as 150.
	  if (FileInformation.Length > 100 * 1024 * 1024)
	  {
		Logger.Error("Cannot upload to evernote, file is more than 100 Mb: {size} Mb, {file}", FileInformation.Length / 1024 / 1024, FileInformation.FullName);
		return ActionStatus.Fail;
	  }
	  if (evernoteFileType == EvernoteFileType.TextFile) {
		mimeType = "text/plain";
		TextFile textFileReader = new TextFile(FileInformation.FileInfo);
		string fileText = textFileReader.ReadText(true);
		string[] paragraphs = fileText.Split('\n');
		foreach (string paragraph in paragraphs) {
		  // An empty line becomes a div holding a line break so that blank lines still take up
		  // space in the note.
		  if (string.IsNullOrEmpty(paragraph)) {
			body += @"<div><br /></div>";
		  }
		  else {
			string encodedParagraph = WebUtility.HtmlEncode(paragraph);
			body += "<div>" + encodedParagraph + "</div>";
		  }
		}
	  }
	  else if (evernoteFileType == EvernoteFileType.Markdown) {
		mimeType = "text/plain";
		Markdown mdTransformer = new Markdown(new MarkdownOptions { EmptyElementSuffix = "/>" });
		TextFile mkdFileReader = new TextFile(FileInformation.FileInfo);
		body = mkdFileReader.ReadText(true);
		// Angle brackets are escaped before the Markdown transform, so any raw HTML in the file
		// shows up as text instead of being passed into the note markup.
		body = body.Replace("<", "&lt;").Replace(">", "&gt;");
		body = mdTransformer.Transform(body);
	  }
	  else if (evernoteFileType == EvernoteFileType.WordDocument)
	  {
		mimeType = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
		WordFile wordFileReader = new WordFile(FileInformation.FileInfo);
		body = wordFileReader.ExtractWordDocumentText(true);
	  }

	  global::Evernote.EDAM.Type.Note note = new global::Evernote.EDAM.Type.Note();
	  note.Title = FileInformation.FileNameWithoutExtension;

	  global::Evernote.EDAM.Type.Data data = new global::Evernote.EDAM.Type.Data();
	  try {
		byte[] fileContents = File.ReadAllBytes(FileInformation.FullName);
		data.Size = fileContents.Length;
		// The MD5 of the bytes is stored with the data and reused below as the hash that links the
		// en-media element to this resource.
		data.BodyHash = new MD5CryptoServiceProvider().ComputeHash(fileContents);
		data.Body = fileContents;
	  }
	  catch (IOException) {
		Logger.Error("Trying again later. Could not access {file}", FileInformation.FullName);
		return ActionStatus.Retry;
	  }

	  global::Evernote.EDAM.Type.Resource resource = new global::Evernote.EDAM.Type.Resource();
	  resource.Mime = mimeType;
	  resource.Data = data;
	  resource.Attributes = new global::Evernote.EDAM.Type.ResourceAttributes();
	  resource.Attributes.FileName = FileInformation.Name;

	  // Turns the hash bytes into lowercase hex with no dashes; bytes 0A FF give "0aff".
	  string hash = BitConverter.ToString(data.BodyHash).Replace("-", "").ToLower();
	  note.Resources = new List<global::Evernote.EDAM.Type.Resource>();
	  note.Resources.Add(resource);

	  // The en-media element names the attachment by MIME type and hash; any extracted text body
	  // follows it inside en-note.
	  note.Content = @"<?xml version=""1.0"" encoding=""UTF-8""?><!DOCTYPE en-note SYSTEM ""http://xml.evernote.com/pub/enml2.dtd""><en-note><en-media type=""" + mimeType + @""" hash=""" + hash + @"""/>" + body + @"</en-note>";
	  note.NotebookGuid = NotebookGuid;

	  if (!string.IsNullOrWhiteSpace(Tags)) {
		note.TagNames = new List<string>();
		// Tags are comma-separated and trimmed. Empty entries, such as from "a,,b", are left out.
		string[] tagsInList = Tags.Split(',');
		foreach (string tag in tagsInList) {
		  if (!string.IsNullOrWhiteSpace(tag))
			note.TagNames.Add(tag.Trim());
		}
	  }

	  TTransport noteStoreTransport;
	  TProtocol noteStoreProtocol;
	  try {
		SourceRule.Status.BeginAction("Creating note in Evernote: " + note.Title + ". Attaching " + FileInformation.FullName);

		Uri userStoreUri = new Uri(EvernoteConfiguration.EvernoteHost + "/edam/user");
		TTransport userStoreTransport = new THttpClient(userStoreUri);
		TProtocol userStoreProtocol = new TBinaryProtocol(userStoreTransport);
		global::Evernote.EDAM.UserStore.UserStore.Client userStore = new global::Evernote.EDAM.UserStore.UserStore.Client(userStoreProtocol);
		// The user store call only finds where this account's notes live; the note itself is
		// created through the second client.
		string noteStoreUrl = userStore.getNoteStoreUrl(authToken);

		noteStoreTransport = new THttpClient(new Uri(noteStoreUrl));
		noteStoreProtocol = new TBinaryProtocol(noteStoreTransport);
		global::Evernote.EDAM.NoteStore.NoteStore.Client noteStore = new global::Evernote.EDAM.NoteStore.NoteStore.Client(noteStoreProtocol);
		global::Evernote.EDAM.Type.Note createdNote = noteStore.createNote(authToken, note);
		Logger.Information("Created note in Evernote {noteTitle} with file {file}", createdNote.Title, FileInformation.FullName);
	  }
	  catch (Thrift.Transport.TTransportException)
	  {
		Logger.Error("Could not connect to Evernote. Trying again later");
		return ActionStatus.Retry;
	  }
	  catch (global::Evernote.EDAM.Error.EDAMUserException userException)
	  {
		// Invalid and expired authorization both fail with a log entry asking the user to
		// re-authorize; any other user error code is logged and also fails.
		if (userException.ErrorCode == global::Evernote.EDAM.Error.EDAMErrorCode.INVALID_AUTH)
		{
		  Logger.Error("File Juggler is not authorized to create notes in Evernote. Please re-authorize File Juggler to access Evernote.");
		  return ActionStatus.Fail;
		}
		if (userException.ErrorCode == global::Evernote.EDAM.Error.EDAMErrorCode.AUTH_EXPIRED) {
		  Logger.Error("File Juggler's authorization to create notes in Evernote has expired. Please re-authorize File Juggler to access Evernote.");
		  return ActionStatus.Fail;
		}
		else {
		  Logger.Error("File Juggler could not create note in Evernote. Error code: {errorCode}", userException.ErrorCode);
		  return ActionStatus.Fail;
		}
	  }
	  catch (global::Evernote.EDAM.Error.EDAMSystemException systemError)
	  {
		// System errors are wrapped with their code and sent to the exception reporter as well as
		// being logged.
		Exception exception = new Exception("Evernote Exception " + systemError.ErrorCode.ToString(), systemError);
		ExceptionReporter errorReporter = new ExceptionReporter();
		errorReporter.ReportException(exception, false, false);
		Logger.Error("File Juggler could not create note in Evernote. Error code: {errorCode}", systemError.ErrorCode);
		return ActionStatus.Fail;
	  }
	  finally
	  {
		// Runs on every return path from the try and its catches, so the status action is always
		// ended.
		SourceRule.Status.EndAction();
	  }
	  return ActionStatus.Success;
	}

	/// <summary>
	/// Matching is case-insensitive, so ".JPG" gives image/jpeg; any extension not listed gives
	/// application/octet-stream.
	/// </summary>
	private string GetMimeType(string fileExtension) {
	  switch (fileExtension.ToLower()) {
		case ".gif":
		  return "image/gif";
		case ".jpg":
		case ".jpeg":
		  return "image/jpeg";
		case ".png":
		  return "image/png";
		case ".wav":
		  return "audio/wav";
		case ".mp3":
		  return "audio/mpeg";
		case ".amr":
		  return "audio/amr";
		case ".aac":
		  return "audio/aac";
		case ".m4a":
		  return "audio/mp4";
		case ".mp4":
		  return "video/mp4";
		case ".ink":
		  return "application/vnd.evernote.ink";
		case ".pdf":
		  return "application/pdf";
		default:
		  return "application/octet-stream";
	  }
	}

	/// <summary>
	/// Only TextFile, Markdown and WordDocument get a note body in RunInternal; Jpeg, Png, Pdf and
	/// Other are uploaded as an attachment alone.
	/// </summary>
	private EvernoteFileType GetFileType(string fileExtension) {
	  switch (fileExtension.ToLower()) {
		case ".txt":
		case ".text":
		  return EvernoteFileType.TextFile;
		case ".mkd":
		case ".mdown":
		case ".mdtxt":
		case ".markdown":
		case ".mkdn":
		case ".mdwn":
		case ".md":
		case ".mdtext":
		  return EvernoteFileType.Markdown;
		case ".docx":
		  return EvernoteFileType.WordDocument;
		case ".jpg":
		case ".jpeg":
		  return EvernoteFileType.Jpeg;
		case ".png":
		  return EvernoteFileType.Png;
		case ".pdf":
		  return EvernoteFileType.Pdf;
		default:
		  return EvernoteFileType.Other;
	  }
	}

    public CreateEvernote()
    {
      ErrorCheckFileExists = true;
    }

    enum EvernoteFileType {
	  TextFile,
	  Markdown,
	  WordDocument,
	  Jpeg,
	  Png,
	  Pdf,
	  Other
	}

	public string Tags { get; set; }

	public string NotebookGuid { get; set; }

  }
}
