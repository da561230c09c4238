/*
 * Adds the current file as an entry to a zip archive, whose path comes from TargetZipFile after
 * variables are filled in and illegal characters are removed. An existing archive is opened and
 * changed in memory by AddFileToArchive, saved to a sibling .tmp file, and then swapped in for the
 * original. A missing archive is created directly, along with its folder if needed.
 * AddFileToArchive picks the entry name and applies the TargetFileExists policy, and a false
 * result means the file was skipped. GetUsedVariables reports the variables the zip path refers
 * to.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Writers.Zip;

namespace FileJugglerCore.Actions {
  [ClassName("Add to zip file")]
  [ClassGroupName("3")]
  [ClassOrder(7)]
  public class AddToZip : Action, IUsesVariables {
	[XmlAttribute]
	public string TargetZipFile { get; set; }

	[XmlAttribute]
	public TargetFileExistsHandling TargetFileExists { get; set; }

	[XmlAttribute]
	public bool MaintainSubfolderStructure { get; set; }

	protected override ActionStatus RunInternal() {
	  string targetZipFilePath = VariableHandler.InsertVariableContent(TargetZipFile, FileInformation);
	  targetZipFilePath = PathHelper.RemoveIllegalCharactersFromPath(targetZipFilePath);
	  // A relative path fails the action before any file or status work is done.
	  if (!PathHelper.IsFullPath(targetZipFilePath)) {
		Logger.Error("The zip file must be a full path, for example C:\\Archive\\files.zip: {zipFile}", targetZipFilePath);
		Logger.RuleErrorNotification("The zip file isn't a full path", SourceRule.Description);
		return ActionStatus.Fail;
	  }

	  SourceRule.Status.BeginAction("Adding " + Path.GetFileName(FileInformation.FullName) + " to " + Path.GetFileName(targetZipFilePath));

	  bool fileExistedInArchive = false;
	  try {
		if (File.Exists(targetZipFilePath)) {
		  // Saving goes to a separate file because the archive is still open over the original
		  // inside the using block; the swap happens only after that block disposes it.
		  string tempFile = targetZipFilePath + ".tmp";
		  using (IWritableArchive<ZipWriterOptions> archive = ZipArchive.OpenArchive(targetZipFilePath, null)) {
			fileExistedInArchive = !AddFileToArchive(archive);
			if (!fileExistedInArchive) {
			  archive.SaveTo(tempFile, new ZipWriterOptions(CompressionType.Deflate));
			}
		  }
		  if (!fileExistedInArchive)
		  {
			// The original is deleted first because File.Move throws when the destination already
			// exists.
			File.Delete(targetZipFilePath);
			File.Move(tempFile, targetZipFilePath);
			Logger.Information("Added file to zip file {zipFile}", targetZipFilePath);
		  }
		  else {
			Logger.Information("File skipped, already exists in {zipFile}", targetZipFilePath);
		  }
		}
		else {
		  string path = Path.GetDirectoryName(targetZipFilePath);
		  if (!Directory.Exists(path)) {
			Directory.CreateDirectory(path);
		  }
		  using (IWritableArchive<ZipWriterOptions> archive = ZipArchive.CreateArchive()) {
			// A fresh archive has no entries, so no name can clash here and the archive is always
			// saved.
			fileExistedInArchive = !AddFileToArchive(archive);
			archive.SaveTo(targetZipFilePath, new ZipWriterOptions(CompressionType.Deflate));
		  }
		  Logger.Information("Created zip file {zipFile}", targetZipFilePath);
		}
	  }
	  finally {
		// Runs on both success and exceptions, so EndAction always pairs with the BeginAction
		// above.
		if (!fileExistedInArchive) {
		  SourceRule.Status.BeginAction("Added " + Path.GetFileName(FileInformation.FullName) + " to " + Path.GetFileName(targetZipFilePath));
		}
		SourceRule.Status.EndAction();
	  }
	  return ActionStatus.Success;
	}

	private bool AddFileToArchive(IWritableArchive archive) {
	  string folderPathInZip = "";
	  if (MaintainSubfolderStructure) {
		string sourceDirectoryPath = FileInformation.GetSourceWatchdirectoryPath(SourceRule);
		// Assumes Folder starts with the watch directory path so that prefix can be cut off; e.g.
		// watch "C:\In" and folder "C:\In\a\b" give "\a\b", trimmed to "a\b", plus separator gives
		// "a\b\".
		folderPathInZip = FileInformation.Folder.Substring(sourceDirectoryPath.Length).Trim(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
	  }
	  string entryName = folderPathInZip + FileInformation.Name;
	  // Starts at 1 so the first renamed entry gets the suffix _2.
	  int multiplier = 1;
	  IArchiveEntry zipEntry = archive.Entries.FirstOrDefault(e => e.Key == entryName);
	  // Rename keeps bumping the suffix until the name is free (report.pdf and report_2.pdf taken
	  // gives report_3.pdf); Overwrite removes the clashing entry so the next lookup finds none;
	  // Skip returns before anything is added.
	  while (zipEntry != null) {
		if (TargetFileExists == TargetFileExistsHandling.Rename) {
		  multiplier++;
		  entryName = folderPathInZip + FileInformation.FileNameWithoutExtension + "_" + multiplier + FileInformation.Extension;
		}
		if (TargetFileExists == TargetFileExistsHandling.Overwrite) {
		  archive.RemoveEntry(zipEntry);
		}
		if (TargetFileExists == TargetFileExistsHandling.Skip) {
		  return false;
		}
		zipEntry = archive.Entries.FirstOrDefault(e => e.Key == entryName);
	  }

	  archive.AddEntry(entryName, FileInformation.FullName);

	  return true;
	}

	public IEnumerable<VariableUsage> GetUsedVariables() {
	  // Every variable in the zip path is marked as needing content, since an empty value would
	  // break the path.
	  IEnumerable<System.Guid> hits = VariableHandler.ParseVariablesInString(TargetZipFile);
	  foreach (System.Guid hit in hits) {
		yield return new VariableUsage { VariableId = hit, ContentRequired = true };
	  }
	}
  }
}
