/*
 * Exposes a file's size for rule conditions, which are handled by FileSizeVariableCondition.
 * Content is RuleFileInformation.Length turned into text with ToString, with no unit added.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File size")]
    [ClassOrder(7)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.FileSizeVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FileSizeVariable : Variable
    {
        public FileSizeVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance carries the same identity.
            Id = new Guid("878A11EC-E82D-4DF1-A3DF-D1730B8660DC");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.Length.ToString();
            return true;
        }

        
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
