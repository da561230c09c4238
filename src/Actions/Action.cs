/*
 * Base class for every rule action. Run stores the rule, the file information and the logger in
 * properties. It then applies the pre-checks that each subclass turned on in its constructor, and
 * only after they pass does it hand over to the subclass's RunInternal, which reads that stored
 * context. Conditions that may clear up later give Retry, and conditions that won't give Fail.
 * DeleteFolderIfEmpty is a shared helper that climbs upward from a folder, removing empty folders
 * until it reaches a watched folder.
 */
using FileJugglerCore.Log;
using FileJugglerCore.RuleExecution;
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Attributes;
using FileJugglerCore.Variables;

namespace FileJugglerCore.Actions
{
    public abstract class Action : ICloneable
    {
        /// <summary>
        /// Each action implements this. Run calls it only after the enabled checks pass, with
        /// SourceRule, FileInformation and Logger already set.
        /// </summary>
        protected abstract ActionStatus RunInternal();

        /// <summary>
        /// The check flags default to false; subclasses set them in their constructors to choose
        /// which of Run's pre-checks apply.
        /// </summary>
        [XmlIgnore]
        protected bool ErrorCheckFileExists { get; set; }

        protected bool ErrorCheckFileWriteAccess { get; set; }

        protected bool ErrorCheckFileSafe { get; set; }

        [XmlIgnore]
        protected RuleFileInformation FileInformation { get; set; }

        [XmlIgnore]
        protected Rule SourceRule { get; set; }

        [XmlIgnore]
        protected IFileJugglerLogger Logger { get; private set; }

        /// <summary>
        /// The checks run in a fixed order and the first failing one decides the result: a missing
        /// file gives Fail, missing write access gives Retry, and an unsafe path gives Fail with
        /// the reason that UnsafePaths reports.
        /// </summary>
        public ActionStatus Run(Rule rule, RuleFileInformation fileInformation, IFileJugglerLogger logger)
        {
            SourceRule = rule;
            FileInformation = fileInformation;
            Logger = logger;

            if (ErrorCheckFileExists && !File.Exists(FileInformation.FullName))
            {
                Logger.Error("File no longer exist: {file}", FileInformation.FullName);
                return ActionStatus.Fail;
            }

            if (ErrorCheckFileWriteAccess && !Access.HasWriteAccessToFile(FileInformation.FullName))
            {
                Logger.Warning("Doesn't have write access to file, trying again later: {file}", FileInformation.FullName);
                return ActionStatus.Retry;
            }

            if (ErrorCheckFileSafe)
            {
                if (!UnsafePaths.FileIsSafe(FileInformation.FullName, out string unsafeMessage))
                {
                    Logger.Error("Not changing file, {unsafeMessage}: {file}", unsafeMessage, FileInformation.FullName);
                    return ActionStatus.Fail;
                }
            }
            
            return RunInternal();
        }

        /// <summary>
        /// Removes directoryPath if it holds no files and no subfolders, then repeats on its
        /// parent, so a chain of emptied folders is removed from the bottom up. It returns without
        /// deleting when the path is null, missing, not empty or one of the rule's watch
        /// directories, so the climb stops at a watched root.
        /// </summary>
        protected void DeleteFolderIfEmpty(String directoryPath)
        {
            if (directoryPath == null || !Directory.Exists(directoryPath))
                return;

            foreach (var directory in SourceRule.WatchDirectories)
            {
                if (directory.Path.IsSameDirAs(directoryPath))
                    return;
            }

            if (!Directory.EnumerateFiles(directoryPath).Any() && !Directory.EnumerateDirectories(directoryPath).Any())
            {
                try
                {
                    Directory.Delete(directoryPath);
                    Logger.Information("Deleted empty subfolder: {folder}", directoryPath);
                }
                catch (Exception e)
                {
                    // A failed delete ends the climb and leaves the parent folders as they are.
                    Logger.Error(e, "Cannot delete empty subfolder: {folder}", directoryPath);
                    return;
                }

                // The parent is the text before the last separator; for example, C:\In\a\b gives
                // C:\In\a.
                var parentFolder = directoryPath.Substring(0, directoryPath.LastIndexOf(Path.DirectorySeparatorChar));

                DeleteFolderIfEmpty(parentFolder);
            }
            else
            {
                Logger.Debug("Cannot delete empty subfolder. Directory not empty: {folder}", directoryPath);
            }
        }

        /// <summary>
        /// The display name is looked up through AttributeHelper from the runtime type, so each
        /// subclass gets its own name without overriding this.
        /// </summary>
        public string Name { get { return AttributeHelper.GetName(GetType()); } }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so reference-typed members such as SourceRule and
        /// FileInformation are shared with the original, not duplicated.
        /// </summary>
        public Object Clone()
        {
            return MemberwiseClone();
        }
    }
}
