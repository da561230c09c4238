/*
 * Exposes a file's name without its extension as text for rule conditions. GetContentProtected
 * copies RuleFileInformation.FileNameWithoutExtension into Content and always succeeds.
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File name")]
    [ClassOrder(1)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FileNameVariable : Variable
    {
        public FileNameVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance refers to the same built-in variable.
            Id = new Guid("ACFCE4EF-1C54-401C-9AA3-8A385545A418");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.FileNameWithoutExtension;
            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
