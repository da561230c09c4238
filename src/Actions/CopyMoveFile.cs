/*
 * Shared first half of the copy and move actions. RunInternal resolves the target folder from
 * TargetDirectory, creates it if needed, and decides the target file path and how to treat an
 * existing file there. It leaves the outcome in TargetFile, ShouldOverWrite and ShouldSkip for the
 * subclass to act on. Subclasses call base.RunInternal first and continue only on Success.
 * GetUsedVariables reports the variables in TargetDirectory.
 */
using FileJugglerCore.FileSystem;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace FileJugglerCore.Actions
{
    public abstract class CopyMoveFile : Action, IUsesVariables
    {
        [XmlAttribute]
        public string TargetDirectory { get; set; }

        [XmlAttribute]
        public TargetFileExistsHandling TargetFileExists { get; set; }

        [XmlAttribute]
        public bool MaintainSubfolderStructure { get; set; }

        protected string TargetFile { get; private set; }
        protected bool ShouldOverWrite { get; private set; }
        protected bool ShouldSkip { get; private set; }

        /// <summary>
        /// By default a name clash gets a new name, and Run checks that the source file still
        /// exists.
        /// </summary>
        protected CopyMoveFile()
        {
            TargetFileExists = TargetFileExistsHandling.Rename;
            ErrorCheckFileExists = true;
        }

        protected override ActionStatus RunInternal()
        {
            if (string.IsNullOrWhiteSpace(TargetDirectory))
            {
                Logger.Error("Target folder not set for rule {rule}", SourceRule);
                return ActionStatus.Fail;
            }

            // Variables are filled in before illegal characters are removed, so characters coming
            // from variable content are removed as well.
            var workingTargetFolder = VariableHandler.InsertVariableContent(TargetDirectory, FileInformation);
            workingTargetFolder = FileJugglerCore.FileSystem.PathHelper.RemoveIllegalCharactersFromPath(workingTargetFolder);

            // A relative target is resolved against the source file's folder; for example, Archive
            // for C:\In\x.txt becomes C:\In\Archive.
            if (!Path.IsPathRooted(workingTargetFolder))
            {
                try
                {
                    workingTargetFolder = Path.Combine(Path.GetDirectoryName(FileInformation.FullName), workingTargetFolder);
                }
                catch (PathTooLongException)
                {
                    Logger.Error("Cannot create directory, path is too long: {directory}", workingTargetFolder);
                    return ActionStatus.Fail;
                }
            }

            if (MaintainSubfolderStructure)
            {
                //If MaintainSubfolderStructure
                //Add subfolders in source path to target path
                var parentRoot = FileInformation.GetSourceWatchdirectoryPath(SourceRule);
                // The part of the source folder below its watch directory is appended; for
                // example, watch folder C:\In and file folder C:\In\sub\deep add sub\deep to the
                // target.
                var additionalFolderPath = FileInformation.Folder.Substring(parentRoot.Length).Trim(Path.DirectorySeparatorChar);
                workingTargetFolder = Path.Combine(workingTargetFolder, additionalFolderPath);
            }

            if (!Directory.Exists(workingTargetFolder))
            {
                try
                {
                    // A failure to create the folder is treated as temporary and gives Retry.
                    Directory.CreateDirectory(workingTargetFolder);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "Can't create target directory, trying again later: {directory}", workingTargetFolder);
                    return ActionStatus.Retry;
                }
            }

            TargetFile = Path.Combine(workingTargetFolder, FileInformation.Name);

            // Cleared on every run, because the property lives on the action instance and would
            // otherwise keep an earlier skip.
            ShouldSkip = false;
            if (File.Exists(TargetFile))
            {
                // Rename picks a free name through PathHelper.GetSafeFilename. Overwrite and Skip
                // only set flags and leave the copy or move to the subclass.
                switch (TargetFileExists)
                {
                    case TargetFileExistsHandling.Rename:
                        TargetFile = PathHelper.GetSafeFilename(TargetFile);
                        break;
                    case TargetFileExistsHandling.Overwrite:
                        ShouldOverWrite = true;
                        break;
                    case TargetFileExistsHandling.Skip:
                        Logger.Information("Skipping file, target file exists: {file} ", TargetFile);
                        ShouldSkip = true;
                        break;
                }
            }

            // Success here only means the target is resolved; nothing has been copied or moved
            // yet.
            return ActionStatus.Success;
        }

        /// <summary>
        /// Each variable in TargetDirectory is reported as needing content, because the target path
        /// is built from it.
        /// </summary>
        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            foreach (var variableId in VariableHandler.ParseVariablesInString(TargetDirectory))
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
