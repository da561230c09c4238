/*
 * Gives an audio file's track number from its tag as a string of at least two digits.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Track")]
    [ClassOrder(5)]
    [ClassGroupName("Audio")]
    public class TrackAudioVariable : AudioVariable
    {
        public TrackAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("5DF98398-C6EC-45A0-AA46-EFDE3394A420");
        }

        /// <summary>
        /// Single digits get a leading zero: track 7 gives "07", track 10 gives "10", and 0 gives
        /// "00". Because the number is never null, the base always reports content once a tag is
        /// loaded.
        /// </summary>
        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // We want the number to be PADDED with 0, so 01 not 1
            if (tag.Track > 9)
            {
                return tag.Track.ToString();
            }
            else
            {
                return "0" + tag.Track.ToString();
            }
        }

        protected override string GetDefault()
        {
            return "00";
        }

        public override object Clone()
        {
            // A shallow copy suffices; the base's tag reference is shared.
            return MemberwiseClone();
        }
    }
}
