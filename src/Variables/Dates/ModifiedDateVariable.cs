/*
 * Gives the file's last modified time as a yyyy-MM-dd string and keeps the full DateTime in Date.
 * It is marked as a primary date-condition variable.
 */
using System;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Dates
{
    [ClassName("Date modified")]
    [ClassOrder(2)]
    [ClassGroupName("Dates")]
    [VariableConditionType(typeof(Conditions.DateVariableCondition))]
    [VariableConditionPrimary(true)]
    public class ModifiedDateVariable : Variable, IDateVariable
    {
        public ModifiedDateVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("FE013BF3-27CC-4956-8533-BD4662784783");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // Date keeps the time of day that Content drops, and it is assigned before the string
            // is built.
            Date = ruleFileInformation.Modified;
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
            // A shallow copy suffices because DateTime is a value type.
            return MemberwiseClone();
        }
    }
}
