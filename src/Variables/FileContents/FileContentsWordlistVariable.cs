/*
 * Searches file text for words from a user list, each wrapped in the inherited before and after
 * pieces. Words are tried in list order and blank entries are skipped. The first hit sets Content
 * and PreviewPosition and decides the result.
 */
using System;
using System.Collections.Generic;
using FileJugglerCore.Attributes;
using FileJugglerCore.FileContentReading;

namespace FileJugglerCore.Variables.FileContents
{
    [ClassName("Word in list")]
    [ClassGroupName("File contents")]
    [ClassOrder(3)]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    public class FileContentsWordlistVariable : FileContentsVariableBase
    {
        public FileContentsWordlistVariable()
        {
            Type = VariableType.UserCreatable;
            Words = new List<string>();
        }

        public List<string> Words { get; set; }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            var fileContents = ruleFileInformation.GetFileContents();
            // Null contents fail without any search; otherwise success means ExtractFromText found
            // either Is or Contains.
            return (fileContents != null) && ExtractFromText(fileContents) != TextExtractableResult.NotFound;
        }

        public override TextExtractableResult ExtractFromText(string text)
        {
            foreach (var word in Words)
            {
                if (!string.IsNullOrWhiteSpace(word))
                {
                    // Each attempt resets Content, so when every word is tried and none matches,
                    // Content ends up null.
                    var result = ExtractFromTextWithBeforeAfter(text, TextSearch.RegexWildCardAndEscape(word));
                    if (result != TextExtractableResult.NotFound)
                    {
                        // This returns on the first hit, so with Words ["draft", "final"] and text
                        // holding both, "draft" is reported.
                        return result;
                    }
                }
            }

            return TextExtractableResult.NotFound;
        }

        public override object Clone()
        {
            var clone = (FileContentsWordlistVariable) base.Clone();

            // A new Words list keeps the clone's words separate from this instance's.
            clone.Words = new List<string>(Words);

            return clone;
        }
    }
}
