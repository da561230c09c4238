/*
 * Formats the file's last access time with the user-built pattern from CustomDateVariable, and
 * always reports success.
 */
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    [ClassName("Accessed")]
    [ClassGroupName("Custom date and time")]
    public class AccessedCustomDateVariable : CustomDateVariable
    {
        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = ruleFileInformation.Accessed.ToString(GetFormat());
            return true;
        }

        public override object Clone()
        {
            // DeepClone gives the copy its own pattern list, so editing one copy leaves the other
            // alone.
            return DeepClone();
        }
    }
}
