/*
 * Deletes the rule's file once all three of Action.Run's pre-checks pass, and can then remove
 * folders that the deletion left empty.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using System;
using System.IO;
using System.Xml.Serialization;

namespace FileJugglerCore.Actions
{
    [ClassName("Delete file")]
    [ClassGroupName("2")]
    [ClassOrder(5)]
    public class DeleteFile : Action
    {
        public DeleteFile()
        {
            ErrorCheckFileExists = true;
            ErrorCheckFileSafe = true;
            ErrorCheckFileWriteAccess = true;
        }

        public bool RemoveEmptyFolder { get; set; }

        protected override ActionStatus RunInternal()
        {
            try
            {
                SourceRule.Status.BeginAction("Deleting " + FileInformation.Name);
                File.Delete(FileInformation.FullName);

                if (RemoveEmptyFolder)
                    DeleteFolderIfEmpty(Path.GetDirectoryName(FileInformation.FullName));
            }
            catch(IOException)
            {
                Logger.Error("Could not delete, trying again later: {file}", FileInformation.FullName);
                return ActionStatus.Retry;
            }
            catch (Exception)
            {
                Logger.Error("Could not delete: {file}", FileInformation.FullName);
                return ActionStatus.Fail;
            }
            finally
            {
                SourceRule.Status.EndAction();
            }

            // Reached only when the delete returned without throwing.
            Logger.Information("Deleted {file}", FileInformation.FullName);
            return ActionStatus.Success;
        }
    }
}
