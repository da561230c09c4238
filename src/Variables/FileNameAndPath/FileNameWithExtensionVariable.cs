/*
 * Exposes a file's name together with its extension as text for rule conditions, taken from
 * RuleFileInformation.Name. Unlike the other name and path variables shown, it is marked
 * VariableConditionPrimary(false).
 */
using System;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileSystem;

namespace FileJugglerCore.Variables.FileNameAndPath
{
    [ClassName("File name with extension")]
    [ClassOrder(3)]
    [ClassGroupName("File name and path")]
    [Attributes.VariableConditionType(typeof(FileJugglerCore.Conditions.TextVariableCondition))]
    [VariableConditionPrimary(false)]
    public class FileNameWithExtensionVariable : Variable
    {
        public FileNameWithExtensionVariable()
        {
            Type = VariableType.SystemCreated;

            // The Id is constant, so every instance carries the same identity.
            Id = new Guid("263CE9B9-39E3-478C-BD34-33FAD8551398");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.Name;
            return true;
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
