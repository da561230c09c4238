/*
 * Gives the first genre from an audio file's tag as a text-condition variable, with AudioVariable
 * loading and caching the tag.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Genre")]
    [ClassOrder(8)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class GenreAudioVariable : AudioVariable
    {
        public GenreAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("D0A7CEAF-3E46-4B30-B213-CE37FA7226EE");
        }

        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // A null FirstGenre makes the base report no content, while an empty string still
            // counts as found.
            return tag.FirstGenre;
        }

        protected override string GetDefault()
        {
            return "Unknown Genre";
        }

        public override object Clone()
        {
            // A shallow copy suffices; the tag reference is shared.
            return MemberwiseClone();
        }
    }
}
