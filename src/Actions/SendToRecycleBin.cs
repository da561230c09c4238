/*
 * Sends the rule's matched file to the recycle bin after checking that it still exists, passes the
 * path check and can be written. A missing file or a rejected path fails, while missing write
 * access returns Retry instead. A successful send may also remove the file's folder if it is now
 * empty.
 */
using FileJugglerCore.Actions.RecycleBin;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using System.IO;
using static FileJugglerCore.Actions.RecycleBin.RecycleBinHelper;

namespace FileJugglerCore.Actions
{
	[ClassName("Send file to recycle bin")]
	[ClassGroupName("2")]
	[ClassOrder(4)]
	public class SendToRecycleBin : Action
	{
		public bool RemoveEmptyFolder { get; set; }

		protected override ActionStatus RunInternal()
		{
			if (!File.Exists(FileInformation.FullName))
			{
				Logger.Warning("File doesn't exist anymore: {file}", FileInformation.FullName);
				return ActionStatus.Fail;
			}

			if (!UnsafePaths.FileIsSafe(FileInformation.FullName, out var reason))
			{
				Logger.Warning("Not sending File to recycle bin. " + reason + ": {file}", FileInformation.FullName);
				return ActionStatus.Fail;
			}

			if (!Access.HasWriteAccessToFile(FileInformation.FullName))
			{
				// Retry rather than Fail separates a file that cannot be written now from one that
				// must not be recycled.
				return ActionStatus.Retry;
			}

			SourceRule.Status.BeginAction("Recycling: " + FileInformation.FullName);
			// These flags suppress confirmation, error and progress dialogs, but ask for a warning
			// if the file would be deleted permanently rather than recycled.
			var success = RecycleBinHelper.Send(FileInformation.FullName,
				FileOperationFlags.FOF_WANTNUKEWARNING
				| FileOperationFlags.FOF_NOCONFIRMATION
				| FileOperationFlags.FOF_NOERRORUI
				| FileOperationFlags.FOF_SILENT);
			if (success)
			{
				Logger.Information("Sent to recycle bin: {file}", FileInformation.FullName);

				if (RemoveEmptyFolder)
				{
					DeleteFolderIfEmpty(Path.GetDirectoryName(FileInformation.FullName));
				}

				SourceRule.Status.EndAction();
				return ActionStatus.Success;
			}

			// EndAction is called on both paths, so the status begun above is closed even when the
			// send fails.
			SourceRule.Status.EndAction();
			return ActionStatus.Fail;
		}
	}
}
