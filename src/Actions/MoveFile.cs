/*
 * Moves the rule's file to the target that CopyMoveFile resolves, once Action.Run has checked that
 * the file exists, is writable and passes the safety check. It then points the file information at
 * the new location for later actions.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System;
using System.IO;
using System.Xml.Serialization;

namespace FileJugglerCore.Actions
{
    [ClassName("Move file")]
    [ClassGroupName("")]
    [ClassOrder(1)]
    public class MoveFile : CopyMoveFile
    {
        /// <summary>
        /// The existence check comes from CopyMoveFile's constructor; this constructor adds the
        /// write-access and safety checks.
        /// </summary>
        public MoveFile()
        {
            ErrorCheckFileSafe = true;
            ErrorCheckFileWriteAccess = true;
        }

        public bool RemoveEmptyFolder { get; set; }

        protected override ActionStatus RunInternal()
        {
            var result = base.RunInternal();
            if (result != ActionStatus.Success)
                return result;

            if (ShouldSkip)
                return ActionStatus.Success;

            try
            {
                SourceRule.Status.BeginAction("Moving " + FileInformation.FullName + " to " + TargetFile + ".");

                // File.Move doesn't replace an existing file, so Overwrite is done by deleting the
                // target first.
                if (ShouldOverWrite)
                    File.Delete(TargetFile);
                
                File.Move(FileInformation.FullName, TargetFile);

                // This runs before UpdateFileInfo, while FileInformation.FullName still names the
                // old location, so the source folder is the one checked.
                if (RemoveEmptyFolder)
                    DeleteFolderIfEmpty(Path.GetDirectoryName(FileInformation.FullName));

                Logger.Information("Moved {file} to {targetFile}", FileInformation.FullName, TargetFile);

                // From here on, later actions of the rule see the moved file's path.
                FileInformation.UpdateFileInfo(TargetFile);
            }
            catch (PathTooLongException)
            {
                Logger.Error("Path too long. Could not move {file} to {targetFile}", FileInformation.FullName, TargetFile);
                return ActionStatus.Fail;
            }
            catch (Exception e)
            {
                Logger.Error(e, "Trying again later. Could not move {file} to {targetFile}", FileInformation.FullName, TargetFile);
                return ActionStatus.Retry;
            }
            finally
            {
                SourceRule.Status.EndAction();
            }

            return ActionStatus.Success;
        }
    }
}
