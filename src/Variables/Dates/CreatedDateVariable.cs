/*
 * Gives the file's creation time as a yyyy-MM-dd string and keeps the full DateTime in Date. It is
 * marked as a primary date-condition variable.
 */
using System;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Dates
{
    [ClassName("Date created")]
    [ClassOrder(1)]
    [ClassGroupName("Dates")]
    [VariableConditionType(typeof(Conditions.DateVariableCondition))]
    [VariableConditionPrimary(true)]
    public class CreatedDateVariable : Variable, IDateVariable
    {
        public CreatedDateVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("573D1FB0-73C3-41FB-8C99-363AAF88418F");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // Date keeps the time of day that Content drops, and it is assigned before the string
            // is built.
            Date = ruleFileInformation.Created;
            Content = Date.ToString("yyyy-MM-dd");
            return true;
        }

        /// <summary>
        /// The private setter means only an evaluation can set Date, and XmlIgnore keeps it out of
        /// XML serialization.
        /// </summary>
        [XmlIgnore]
        public DateTime Date { get; private set; }

        public override object Clone()
        {
            // A shallow copy suffices because DateTime is a value type.
            return MemberwiseClone();
        }
    }
}
