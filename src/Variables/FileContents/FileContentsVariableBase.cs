/*
 * Base for user-creatable variables that pull a value out of text with a regular expression
 * wrapped in user-supplied before and after pieces. GetFullRegex builds the pattern,
 * ExtractFromTextWithBeforeAfter runs it through the inherited GetCorrectOccurrenceMatch, and
 * Content and PreviewPosition are then set from the named group "match".
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    public abstract class FileContentsVariableBase : FileContentsRegexVariableBase
    {
        protected FileContentsVariableBase()
        {
            Type = VariableType.UserCreatable;

            BeforeMatch = new List<string>();

            AfterMatch = new List<string>();
        }

        public List<string> BeforeMatch { get; set; }

        public List<string> AfterMatch { get; set; }

        protected string GetFullRegex(string innerRegex)
        {
            // For example, BeforeMatch ["Invoice:"] and AfterMatch ["EUR"] with the inner pattern
            // \d+ give Invoice:\s?(?<match>\d+)\s?EUR. The pieces are joined with no separator,
            // and each optional whitespace token allows one space at that boundary.
            var fullRegex = string.Join("", BeforeMatch) + @"\s?";

            var endRegex = @"\s?" + string.Join("", AfterMatch);

            fullRegex += "(?<match>" + innerRegex + ")" + endRegex;

            return fullRegex;
        }

        protected TextExtractableResult ExtractFromTextWithBeforeAfter(string text, string regex)
        {
            // Resetting first means a miss or empty text leaves Content and PreviewPosition null
            // rather than holding the previous result.
            Content = null;
            PreviewPosition = null;
            TextExtractableResult result = TextExtractableResult.NotFound;
            if (!string.IsNullOrEmpty(text))
            {
                var fullRegex = GetFullRegex(regex);

                var m = GetCorrectOccurrenceMatch(text, fullRegex, true);

                if (m != null)
                {
                    var group = m.Groups["match"];

                    if (group != null)
                    {
                        Content = group.Value;
                        // The preview records both the whole match, which includes the before and
                        // after pieces, and the captured value alone.
                        PreviewPosition = new FileContentsPreviewPosition()
                        {
                            MatchIndex = m.Index,
                            MatchLength = m.Length,
                            CaptureIndex = group.Index,
                            CaptureLength = group.Length
                        };

                        // If the whole stream is matched, then we have a match
                        if (group.Index == 0 && group.Length == text.Length)
                        {
                            // Is means the capture covers the entire text; for example, text "42"
                            // with inner \d+ gives Is, while "No. 42" gives Contains.
                            result = TextExtractableResult.Is;
                        }
                        else
                        {
                            result = TextExtractableResult.Contains;
                        }
                    }
                    else
                    {
                        PreviewPosition = new FileContentsPreviewPosition()
                        {
                            MatchIndex = m.Index,
                            MatchLength = m.Length,
                        };
                    }
                }
            }

            return result;
        }


        public override object Clone()
        {
            var clone = (FileContentsVariableBase) base.Clone();

            // New lists keep the clone's before and after pieces separate from this instance's.
            clone.AfterMatch = new List<string>(AfterMatch);
            clone.BeforeMatch = new List<string>(BeforeMatch);

            return clone;
        }
    }
}
