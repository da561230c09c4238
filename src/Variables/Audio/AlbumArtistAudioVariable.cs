/*
 * Gives the album artist from an audio file's tag as a text-condition variable in the Audio group,
 * relying on AudioVariable to load and cache the tag.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Album artist")]
    [ClassOrder(3)]
    [ClassGroupName("Audio")]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class AlbumArtistAudioVariable : AudioVariable
    {
        public AlbumArtistAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("13B919E5-025C-4683-97C1-6CD26D2FCC54");
        }

        /// <summary>
        /// A null FirstAlbumArtist makes the base report that no content was found.
        /// </summary>
        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // ALBUM ARTIST

            return tag.FirstAlbumArtist;
        }

        protected override string GetDefault()
        {
            return "Unknown Album Artist";
        }

        public override object Clone()
        {
            // A shallow copy is enough here, though the base's cached tag reference is shared with
            // the clone.
            return MemberwiseClone();
        }
    }
}
