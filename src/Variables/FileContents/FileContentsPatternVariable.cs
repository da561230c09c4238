/*
 * Extracts text from file contents with a regular expression assembled from the pieces in Match.
 * The pieces are concatenated with no separator and handed to ExtractFromTextWithBeforeAfter,
 * which does the search.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.Conditions;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    [ClassName("Pattern")]
    [ClassGroupName("File contents")]
    [ClassGroupOrder(2)]
    [VariableConditionType(typeof(TextVariableCondition))]
    public class FileContentsPatternVariable : FileContentsVariableBase
    {
        public FileContentsPatternVariable()
        {
            Type = VariableType.UserCreatable;
            this.Match = new List<string>();
        }

        public List<string> Match { get; set; }

        /// <summary>
        /// Joins the pieces in list order; an empty list gives an empty pattern.
        /// </summary>
        string RegularExpression
        {
            get
            {
                return string.Join("", Match);
            }
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            string fileContents = ruleFileInformation.GetFileContents();
            return fileContents != null && ExtractFromText(fileContents) != TextExtractableResult.NotFound;
        }

        public override TextExtractableResult ExtractFromText(string text)
        {
            return ExtractFromTextWithBeforeAfter(text, RegularExpression);
        }

        public override object Clone()
        {
            FileContentsPatternVariable clone = (FileContentsPatternVariable)base.Clone();
            // Copies the list, so adding or removing pieces in the clone doesn't affect this
            // instance.
            clone.Match = new List<string>(Match);
            return clone;
        }
    }
}
