/*
 * Exposes the full path of the folder that holds a file, taken with Path.GetDirectoryName from the
 * file's full name, and always reports success.
 */
using System;
using System.IO;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("Folder path")]
    [ClassOrder(6)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FolderPathVariable : Variable
    {
        public FolderPathVariable()
        {
            Type = VariableType.SystemCreated;

            Id = new Guid("099CFE90-8A71-4D02-AB8F-E635BA3C9904");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // For C:\Docs\Report.pdf this gives C:\Docs; for a file in a drive root the result
            // keeps its separator, as in C:\.
            Content = Path.GetDirectoryName(ruleFileInformation.FullName);
            return true;
        }

     
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
