/*
 * Formats the file's creation time with the user-built pattern from CustomDateVariable, and always
 * reports success.
 */
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    [ClassName("Created")]
    [ClassGroupName("Custom date and time")]
    public class CreatedCustomDateVariable : CustomDateVariable
    {
        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.Created.ToString(GetFormat());
            return true;
        }

        public override object Clone()
        {
            // DeepClone gives the copy its own pattern list, so later edits stay separate.
            return DeepClone();
        }
    }
}
