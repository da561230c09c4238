/*
 * Gives the local clock at evaluation time as a yyyy-MM-dd string, keeping the full DateTime in
 * Date; the file itself plays no part.
 */
using System;
using System.Xml.Serialization;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Dates
{
    [ClassName("Current date")]
    [ClassOrder(4)]
    [ClassGroupName("Dates")]
    public class CurrentDateVariable : Variable, IDateVariable
    {
        public CurrentDateVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("E5F89F8A-FB44-484E-9994-807812D7AADA");
        }


        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // Each evaluation reads the clock again, so two evaluations can produce different
            // days.
            Date = DateTime.Now;
            Content = Date.ToString("yyyy-MM-dd");
            return true;
        }

        /// <summary>
        /// XmlIgnore keeps Date out of XML serialization.
        /// </summary>
        [XmlIgnore]
        public DateTime Date { get; set; }

        public override object Clone()
        {
            // A shallow copy suffices for the value-type Date.
            return MemberwiseClone();
        }
    }
}
