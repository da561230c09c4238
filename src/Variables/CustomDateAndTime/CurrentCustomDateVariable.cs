/*
 * Formats the local clock at the moment of evaluation with the user-built pattern, ignoring the
 * file itself, and always reports success.
 */
using System;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    [ClassName("Current date")]
    [ClassGroupName("Custom date and time")]
    public class CurrentCustomDateVariable : CustomDateVariable
    {
        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            Content = DateTime.Now.ToString(GetFormat());
            return true;
        }

        public override object Clone()
        {
            // DeepClone gives the copy its own pattern list, so later edits stay separate.
            return DeepClone();
        }
    }
}
