/*
 * Serves as the shared base for regex-driven content variables. Subclasses implement
 * ExtractFromText, and GetCorrectOccurrenceMatch picks, from all matches of a pattern, the one
 * chosen by Occurrence. ContentOccurrence holds that choice as a 1-based number and a direction.
 */
using FileJugglerCore.FileSystem;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    public abstract class FileContentsRegexVariableBase : Variable, ITextExtractable
    {
        public FileContentsRegexVariableBase()
        {
            Occurrence = new ContentOccurrence();
        }

        public abstract TextExtractableResult ExtractFromText(string text);
     

        public ContentOccurrence Occurrence { get; set; }
 
        /// <summary>
        /// Gets the position of the match in the text
        /// </summary>
        [XmlIgnore]
        public FileContentsPreviewPosition PreviewPosition { get; set; }
     
        /// <summary>
        /// Counts from 1 at either end: with 4 matches, Number 2 gives index 1 from the top and
        /// index 2 from the bottom. Fewer matches than Number gives null, and Number is expected to
        /// be at least 1.
        /// </summary>
        protected Match GetCorrectOccurrenceMatch(string text, string regularExpression, bool ignoreCase = true)
        {
            RegexOptions options = ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
            MatchCollection matches = Regex.Matches(text, regularExpression, options);

            if (matches.Count >= this.Occurrence.Number)
            {
                if (Occurrence.FromTop)
                {
                    return matches[Occurrence.Number - 1];
                }
                else
                {
                    return matches[matches.Count - Occurrence.Number];
                }
            }
            return null;
        }

        public override object Clone()
        {
            // Makes a memberwise copy, then a fresh Occurrence, so the clone's choice can change
            // independently.
            FileContentsRegexVariableBase clone = (FileContentsRegexVariableBase)MemberwiseClone();
            clone.Occurrence = new ContentOccurrence { Number = Occurrence.Number, FromTop = Occurrence.FromTop };
            return clone;
        }
    }

    /// <summary>
    /// Defaults to the first occurrence from the top; both values are stored as XML attributes.
    /// </summary>
    public class ContentOccurrence
    {
        public ContentOccurrence()
        {
            Number = 1;
            FromTop = true;
        }

        [XmlAttribute()]
        public int Number { get; set; }

        [XmlAttribute()]
        public bool FromTop { get; set; }

    }
}
