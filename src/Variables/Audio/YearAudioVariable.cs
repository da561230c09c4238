/*
 * Gives the release year from an audio file's tag as a text-condition variable.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Year")]
    [ClassOrder(7)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class YearAudioVariable : AudioVariable
    {
        public YearAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("905DE897-68E5-4371-8E8C-49D5F8E794AD");
        }

        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // Year is unsigned, so this test catches only zero. It yields an empty string, which
            // the base still counts as found content because it is not null.
            if (tag.Year <= 0)
            {
                return "";
            }

            // For example, a year of 1999 gives "1999".
            return tag.Year.ToString();
        }

        protected override string GetDefault()
        {
            return "Unknown Year";
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
