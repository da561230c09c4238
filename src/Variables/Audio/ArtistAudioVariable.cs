/*
 * Gives an audio file's artist as a text-condition variable, taking the performer first and
 * falling back to the album artist.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Artist")]
    [ClassOrder(1)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class ArtistAudioVariable : AudioVariable
    {
        public ArtistAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("B234DB7D-4141-4182-9B41-AD90DBD7EDA7");
        }

        /// <summary>
        /// FirstPerformer is preferred; when it is null, FirstAlbumArtist is used, and only when
        /// both are null does the base report no content.
        /// </summary>
        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // ARTIST
            return tag.FirstPerformer ?? tag.FirstAlbumArtist;
        }

        protected override string GetDefault()
        {
            return "Unknown Artist";
        }

        public override object Clone()
        {
            // A shallow copy suffices; the base's tag reference is shared with the clone.
            return MemberwiseClone();
        }
    }
}
