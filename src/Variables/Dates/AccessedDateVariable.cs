/*
 * Gives the file's last access time as a yyyy-MM-dd string and keeps the full DateTime in Date. It
 * is marked as a primary date-condition variable.
 */
using System;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Dates
{
    [ClassName("Date accessed")]
    [ClassOrder(3)]
    [ClassGroupName("Dates")]
    [VariableConditionType(typeof(Conditions.DateVariableCondition))]
    [VariableConditionPrimary(true)]
    public class AccessedDateVariable : Variable, IDateVariable
    {
        public AccessedDateVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("0625BECD-890C-4AF3-801E-DD4910F3AC32");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // Date keeps the time of day that Content drops, and it is set before the string is
            // built from it.
            Date = ruleFileInformation.Accessed;
            Content = Date.ToString("yyyy-MM-dd");
            return true;
        }

        /// <summary>
        /// XmlIgnore keeps Date out of XML serialization, so it holds a value only after an
        /// evaluation.
        /// </summary>
        [XmlIgnore]
        public DateTime Date { get; set; }

        public override object Clone()
        {
            // A shallow copy is enough because DateTime is a value type.
            return MemberwiseClone();
        }
    }
}
