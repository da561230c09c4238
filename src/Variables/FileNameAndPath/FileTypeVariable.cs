/*
 * Exposes a file's type for rule conditions, which are handled by FileTypeVariableCondition.
 * Content is whatever FileType.GetFileTypeName returns for the file's extension, and the call
 * always reports success.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File type")]
    [ClassOrder(8)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.FileTypeVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FileTypeVariable : Variable
    {
        public FileTypeVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance carries the same identity.
            Id = new Guid("A7932303-F99C-4A33-8664-681C43C4A571");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = FileType.GetFileTypeName(ruleFileInformation.Extension);
            return true;
        }

   
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
