/*
 * Renames the rule's file within its own folder. The new name comes from To, with variables filled
 * in and illegal characters removed, and the original extension is kept. A clash with an existing
 * file is handled according to TargetFileExists. After a rename the file information follows the
 * new path, so later actions see it. GetUsedVariables reports the variables in To.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace FileJugglerCore.Actions
{
    [ClassName("Rename file")]
    [ClassGroupName("")]
    [ClassOrder(3)]
    public class RenameFile : Action, IUsesVariables
    {
        /// <summary>
        /// By default a name clash gets a new name, and all three of Action.Run's checks apply.
        /// </summary>
        public RenameFile()
        {
            TargetFileExists = TargetFileExistsHandling.Rename;
            ErrorCheckFileExists = true;
            ErrorCheckFileSafe = true;
            ErrorCheckFileWriteAccess = true;
        }

        [XmlAttribute]
        public TargetFileExistsHandling TargetFileExists { get; set; }

        /// <summary>
        /// The new file name without extension; the extension is always taken from the original
        /// file.
        /// </summary>
        public string To { get; set; }
        
        protected override ActionStatus RunInternal()
        {
            if (FileInformation == null)
                throw new Exception("FileInformation is null");

            if (string.IsNullOrWhiteSpace(To))
            {
                Logger.Error("New name is not set.");
                return ActionStatus.Fail;
            }

            var filename = VariableHandler.InsertVariableContent(To, FileInformation);
            // Illegal characters are removed after variables are filled in, so they are also
            // stripped from variable content.
            filename = FileJugglerCore.FileSystem.PathHelper.RemoveIllegalCharactersFromFileName(filename);

            var directory = Path.GetDirectoryName(FileInformation.FullName);
            // FileInformation.Extension is appended unchanged, so To can't alter the extension.
            filename = filename + FileInformation.Extension;
            var targetFile = Path.Combine(directory, filename);

            // A plain string comparison. When the target equals the current path, the move is
            // skipped, but the code below still logs and updates the file information.
            if (targetFile != FileInformation.FullName)
            {
                var overWrite = false;

                if (File.Exists(targetFile))
                {
                    switch (TargetFileExists)
                    {
                        case TargetFileExistsHandling.Rename:
                            // filename is refreshed so that the log messages show the name
                            // actually chosen.
                            targetFile = FileJugglerCore.FileSystem.PathHelper.GetSafeFilename(targetFile);
                            filename = Path.GetFileName(targetFile);
                            break;
                        case TargetFileExistsHandling.Overwrite:
                            overWrite = true;
                            break;
                        case TargetFileExistsHandling.Skip:
                            Logger.Information("Skipping file, target file exists: {targetFile}", targetFile);
                            // Skip returns before UpdateFileInfo, so the file information stays on
                            // the original file.
                            return ActionStatus.Success;
                    }
                }

                try
                {
                    SourceRule.Status.BeginAction("Renaming " + FileInformation.FullName + " to " + filename + ".");
                    // File.Move doesn't replace an existing file, so Overwrite deletes the target
                    // first.
                    if (overWrite)
                        File.Delete(targetFile);

                    File.Move(FileInformation.FullName, targetFile);
                }
                catch (PathTooLongException)
                {
                    Logger.Error("Path too long. Could not rename {sourceFile} to {targetFile}", FileInformation.FullName, filename);
                    return ActionStatus.Fail;
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Could not rename {sourceFile} to {targetFile}", FileInformation.FullName, filename);
                    return ActionStatus.Retry;
                }
                finally
                {
                    SourceRule.Status.EndAction();
                }
            }
            
            Logger.Information("Renamed {sourceFile} to {targetFile}", FileInformation.FullName, filename);
            // From here on, later actions see the new path.
            FileInformation.UpdateFileInfo(targetFile);

            return ActionStatus.Success;
        }

        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            foreach (var variableId in VariableHandler.ParseVariablesInString(To))
            {
                yield return new VariableUsage()
                {
                    VariableId = variableId,
                    ContentRequired = true
                };
            }
        }
    }
}
