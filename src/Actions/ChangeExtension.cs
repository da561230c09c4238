/*
 * Renames the current file within its own folder so that it carries the extension set in
 * Extension, which may be written with or without a leading dot. An empty extension fails, and an
 * extension that is already in place (compared case-insensitively) succeeds without touching the
 * file. An existing file at the new name also fails rather than being overwritten.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;

namespace FileJugglerCore.Actions {
  [ClassName("Change extension")]
  [ClassGroupName("")]
  [ClassOrder(4)]
  public class ChangeExtension : Action {
	protected override ActionStatus RunInternal() {

	  if (string.IsNullOrWhiteSpace(Extension))
	  {
		Logger.Error("New extension is not set. Not changing extension on {file}", FileInformation.FullName);
		return ActionStatus.Fail;
	  }

	  // E.g. file "a.TXT" with Extension " .txt": both sides reduce to "txt", so nothing is
	  // renamed.
	  if (FileInformation.Extension.TrimStart('.').ToLower() == FixedExtension.ToLower())
	  {
		return ActionStatus.Success;
	  }

	  string newFullName = Path.Combine(FileInformation.Folder,
	    FileInformation.FileNameWithoutExtension + "." + FixedExtension);

	  if (File.Exists(newFullName))
	  {
		Logger.Error("File already exists. Not changing extension on {file} to {extension}", FileInformation.FullName, FixedExtension);
		return ActionStatus.Fail;
	  }

	  SourceRule.Status.BeginAction("Changing extension on " + FileInformation.OriginalFullName + " to ." + FixedExtension + ".");
	  File.Move(FileInformation.FullName, newFullName);
	  SourceRule.Status.EndAction();
	  // Updates the shared file information so later steps work on the renamed path, not the old
	  // one.
	  FileInformation.UpdateFileInfo(newFullName);

	  Logger.Information("Changed extension on {file} to {extension}", FileInformation.FullName, FixedExtension);
	  return ActionStatus.Success;
	}

    public ChangeExtension()
    {
      ErrorCheckFileExists = true;
      ErrorCheckFileSafe = true;
      ErrorCheckFileWriteAccess = true;
    }

    public string Extension { get; set; }

    private string FixedExtension
    {
      // Trims spaces first so a leading dot after a space is still removed; " .pdf" and "..pdf"
      // both become "pdf".
      get { return Extension.Trim().TrimStart('.'); }
    }
  }
}
