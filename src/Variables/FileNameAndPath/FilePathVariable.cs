/*
 * Exposes a file's full path as text for rule conditions. GetContentProtected copies
 * RuleFileInformation.FullName into Content and always reports success.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File path")]
    [ClassOrder(4)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FilePathVariable : Variable
    {
        public FilePathVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance of this built-in variable carries the same
            // identity.
            Id = new Guid("9053A39E-22F4-4A31-B4D7-7D158766E65F");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.FullName;
            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
