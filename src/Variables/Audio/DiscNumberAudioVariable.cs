/*
 * Gives an audio file's disc number from its tag as a string of at least two digits.
 */
using System;
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.Audio
{
    [ClassName("Disc Number")]
    [ClassOrder(6)]
    [ClassGroupName("Audio")]
    public class DiscNumberAudioVariable : AudioVariable
    {
        public DiscNumberAudioVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("4D1CDF66-6E82-4501-B02B-6B8BC244647D");
        }

        /// <summary>
        /// Single digits get a leading zero: disc 3 gives "03", disc 12 gives "12", and 0 gives
        /// "00". Because the number is never null, the base always finds content once a tag is
        /// loaded.
        /// </summary>
        protected override string GetAudioContent(TagLib.Tag tag)
        {
            // We want the number to be PADDED with 0, so 01 not 1
            if (tag.Disc > 9)
            {
                return tag.Disc.ToString();
            }
            else
            {
                return "0" + tag.Disc.ToString();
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
