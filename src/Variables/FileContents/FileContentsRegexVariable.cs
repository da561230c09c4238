/*
 * Extracts one regex match, or its first capture group, from a file's text. ExtractFromText clears
 * earlier results and picks the configured occurrence through the base class's
 * GetCorrectOccurrenceMatch. It then fills Content and PreviewPosition from either the whole match
 * or group 1, according to CaptureGroupUsage. A pattern that Regex rejects is reported in
 * SyntaxError rather than thrown.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.Conditions;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    [ClassName("Regular expression")]
    [ClassGroupName("File contents")]
    [ClassOrder(6)]
    [VariableConditionType(typeof(TextVariableCondition))]
    public class FileContentsRegexVariable : FileContentsRegexVariableBase
    {
        public string RegularExpression { get; set; }
        public RegexCaptureGroupUsage CaptureGroupUsage { get; set; }
        public bool IgnoreCase { get; set; }

        /// <summary>
        /// Holds the message from the last rejected pattern, or null; ExtractFromText sets it, and
        /// it is not saved to XML.
        /// </summary>
        [XmlIgnore()]
        public string SyntaxError { get; set; }

        public FileContentsRegexVariable()
        {
            Type = VariableType.UserCreatable;
            Occurrence = new ContentOccurrence();
            IgnoreCase = true;
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            string fileContents = ruleFileInformation.GetFileContents();
            return fileContents != null && ExtractFromText(fileContents) != TextExtractableResult.NotFound;
        }


        public override TextExtractableResult ExtractFromText(string text)
        {
            // All three outputs are reset, so a miss or a rejected pattern leaves none of them
            // over from an earlier call.
            Content = null;
            PreviewPosition = null;
            SyntaxError = null;

            // Null or empty text gives NotFound without running the pattern.
            if (!string.IsNullOrEmpty(text))
            {
                Match match = null;
                // An invalid pattern throws ArgumentException, and so does a null one, since
                // ArgumentNullException derives from it. The message is kept and match stays null.
                try
                {
                    match = GetCorrectOccurrenceMatch(text, RegularExpression, IgnoreCase);
                }
                catch (System.ArgumentException ex)
                {
                    this.SyntaxError = ex.Message;
                }
                if (match != null)
                {
                    // In whole-match mode the capture position equals the match position.
                    if (CaptureGroupUsage == RegexCaptureGroupUsage.UseCompleteMatch)
                    {
                        Content = match.Value;
                        PreviewPosition = new FileContentsPreviewPosition
                        {
                            MatchIndex = match.Index,
                            MatchLength = match.Length,
                            CaptureIndex = match.Index,
                            CaptureLength = match.Length
                        };
                        // Is is returned only when the match covers the entire text.
                        if (match.Index == 0 && match.Length == text.Length)
                        {
                            return TextExtractableResult.Is;
                        }
                        return TextExtractableResult.Contains;
                    }
                    else
                    {
                        PreviewPosition = new FileContentsPreviewPosition
                        {
                            MatchIndex = match.Index,
                            MatchLength = match.Length,
                            CaptureIndex = null,
                            CaptureLength = null
                        };
                        // Group 1 is the first capture group. A pattern with no groups gives
                        // NotFound, with PreviewPosition still set but with null capture fields,
                        // and Content still null.
                        if (match.Groups.Count > 1)
                        {
                            Group group = match.Groups[1];
                            Content = group.Value;
                            PreviewPosition.CaptureIndex = group.Index;
                            PreviewPosition.CaptureLength = group.Length;
                            if (group.Index == 0 && group.Length == text.Length)
                            {
                                return TextExtractableResult.Is;
                            }
                            return TextExtractableResult.Contains;
                        }
                    }
                }
            }
            return TextExtractableResult.NotFound;
        }

        public override object Clone()
        {
            FileContentsRegexVariable clone = (FileContentsRegexVariable)base.Clone();
            // Gives the clone its own Occurrence, copied field by field.
            clone.Occurrence = new ContentOccurrence { Number = Occurrence.Number, FromTop = Occurrence.FromTop };
            return clone;
        }
    }
}
