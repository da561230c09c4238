/*
 * Gives the album name from an audio file's tag as a text-condition variable, with AudioVariable
 * loading and caching the tag.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Album")]
    [ClassOrder(2)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class AlbumAudioVariable : AudioVariable
    {
        public AlbumAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("9958F39B-D888-47DB-9B52-C1B8358BE15C");
        }

        /// <summary>
        /// A null Album makes the base report no content; an empty string still counts as found.
        /// </summary>
        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // ALBUM

            return tag.Album;
        }

        protected override string GetDefault()
        {
            return "Unknown Album";
        }

        public override object Clone()
        {
            // A shallow copy suffices because this class adds no fields, so the base's tag
            // reference is shared.
            return MemberwiseClone();
        }
    }
}
