/*
 * Exposes a file's extension as text for rule conditions. GetContentProtected copies
 * RuleFileInformation.Extension into Content and always reports success, and the variable is
 * system-created with a fixed Id.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File extension")]
    [ClassOrder(2)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FileExtensionVariable : Variable
    {
        public FileExtensionVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance of this built-in variable carries the same
            // identity.
            Id = new Guid("8585D707-0A1D-452F-AD84-A7266F785DB0");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.Extension;
            return true;
        }

   
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
