/*
 * Gives the title from an audio file's tag as a text-condition variable, with AudioVariable
 * loading and caching the tag.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Title")]
    [ClassOrder(4)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class TitleAudioVariable : AudioVariable
    {
        public TitleAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("0D7C331B-2660-4B6D-A97F-F52DAC1C39C1");
        }

        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // A null Title makes the base report no content, while an empty string still counts as
            // found.
            return tag.Title;
        }

        protected override string GetDefault()
        {
            return "Unknown Title";
        }

        public override object Clone()
        {
            // A shallow copy suffices; the tag reference is shared.
            return MemberwiseClone();
        }
    }
}
