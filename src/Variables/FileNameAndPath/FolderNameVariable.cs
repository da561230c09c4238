/*
 * Exposes the name of the folder that directly holds a file. It takes the directory part of the
 * full path and keeps only its last segment, always reporting success.
 */
using System;
using System.IO;
using System.Linq;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("Folder name")]
    [ClassOrder(5)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FolderNameVariable : Variable
    {
        public FolderNameVariable()
        {
            Type = VariableType.SystemCreated;

            Id = new Guid("dee2a199-b246-43be-bf03-2fa893c02a3c");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // For C:\Docs\Report.pdf the folder path is C:\Docs, and the last segment, Docs,
            // becomes the content.
            string folderPath = Path.GetDirectoryName(ruleFileInformation.FullName);
            // Trimming keeps Split from ending in an empty segment; for a file in a drive root,
            // C:\ becomes C:, and that is the content.
            folderPath = folderPath.TrimEnd(Path.DirectorySeparatorChar);
            // Only the platform's separator counts, so on Windows a path that uses forward
            // slashes yields its whole folder path.
            Content = folderPath.Split(Path.DirectorySeparatorChar).Last();
            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
