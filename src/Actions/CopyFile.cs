/*
 * Copies the rule's file into the target that CopyMoveFile resolves, honouring its overwrite and
 * skip decisions. It can also point the file information at the copy so that later actions work on
 * the copy.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using System;
using System.IO;

namespace FileJugglerCore.Actions
{
    [ClassName("Copy file")]
    [ClassGroupName("")]
    [ClassOrder(2)]
    public class CopyFile : CopyMoveFile
    {
        public bool FollowTargetFile { get; set; }

        protected override ActionStatus RunInternal()
        {
            // The status scope is disposed when the block ends, on every return path.
            using (Logger.SetStatus(string.Format("Copying {0} to {1}", FileInformation.FullName, TargetDirectory)))
            {
                var result = base.RunInternal();
                if (result != ActionStatus.Success)
                    return result;

                if (ShouldSkip)
                {
                    // With FollowTargetFile set, a skipped copy still switches to the existing
                    // target file, so the following actions act on that file.
                    if (FollowTargetFile)
                        FileInformation.UpdateFileInfo(TargetFile);

                    return ActionStatus.Success;
                }

                try
                {
                    SourceRule.Status.BeginAction("Copying " + FileInformation.Name + " to " + TargetDirectory + ".");
                    // ShouldOverWrite is passed straight to File.Copy. When it is false and the
                    // target exists, File.Copy throws, and that lands in the Retry branch.
                    File.Copy(FileInformation.FullName, TargetFile, ShouldOverWrite);
                    Logger.Information("Copied {sourceFile} to {targetFile}", FileInformation.FullName, TargetFile);

                    if (FollowTargetFile)
                        FileInformation.UpdateFileInfo(TargetFile);
                }
                catch (PathTooLongException)
                {
                    Logger.Error("Path too long. Could not copy {sourceFile} to {targetFile}", FileInformation.FullName, TargetFile);
                    return ActionStatus.Fail;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Could not copy file, trying again later. {sourceFile} to {targetFile}", FileInformation.FullName, TargetFile);
                    return ActionStatus.Retry;
                }
                finally
                {
                    // EndAction pairs with the BeginAction above on every path, including
                    // failures.
                    SourceRule.Status.EndAction();
                }
            }

            return ActionStatus.Success;
        }
    }
}
