/*
 * Finds one of a list of words or phrases in a file's text and can report a replacement value for
 * it. ExtractFromText joins every non-blank Find entry into one alternation and hands it to
 * ExtractFromTextWithBeforeAfter. It then swaps the found text for the Return value of an entry
 * whose Find equals that text, ignoring case.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileContentReading;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Holds one Find/Return pair; both are strings, so the memberwise copy in Clone is independent
    /// of the original.
    /// </summary>
    public class VariableDictionaryItem : ICloneable
    {
        public string Find { get; set; }
        public string Return { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    [ClassGroupName("File contents")]
    [ClassName("Word in dictionary")]
    [ClassOrder(4)]
    [VariableConditionType(typeof(TextVariableCondition))]
    public class FileContentsDictionaryVariable : FileContentsVariableBase
    {
        public List<VariableDictionaryItem> Dictionary = new List<VariableDictionaryItem>();

        public FileContentsDictionaryVariable()
        {
            Type = VariableType.UserCreatable;
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            string fileContents = ruleFileInformation.GetFileContents();
            return fileContents != null && ExtractFromText(fileContents) != TextExtractableResult.NotFound;
        }

        public override TextExtractableResult ExtractFromText(string text)
        {
            string dictionaryValues = "";
            foreach (var dictionaryItem in Dictionary)
            {
                if (!string.IsNullOrWhiteSpace(dictionaryItem.Find))
                {
                    // Blank entries are skipped so they add no empty alternative to the pattern.
                    dictionaryValues += TextSearch.RegexWildCardAndEscape(dictionaryItem.Find) + "|";
                }
            }

            dictionaryValues = "(" + dictionaryValues.TrimEnd('|') + ")";

            var result = ExtractFromTextWithBeforeAfter(text, dictionaryValues);

            if (result != TextExtractableResult.NotFound)
            {
                // The loop has no break, so after a replacement the later entries are compared
                // with the Return text. The comparison uses Find as typed, not its regex form.
                foreach (var dictionaryItem in Dictionary)
                {
                    if (!string.IsNullOrWhiteSpace(dictionaryItem.Find) && this.Content.ToLower() == dictionaryItem.Find.ToLower())
                    {
                        this.Content = dictionaryItem.Return;
                    }
                }
                return result;
            }
            
            return TextExtractableResult.NotFound;
        }
        public override object Clone()
        {
            FileContentsDictionaryVariable clone = (FileContentsDictionaryVariable)base.Clone();
            // Builds a new list of cloned items, so editing the clone's entries leaves this
            // variable's entries untouched.
            clone.Dictionary = new List<VariableDictionaryItem>();

            foreach (var item in this.Dictionary)
            {
                clone.Dictionary.Add((VariableDictionaryItem)item.Clone());
            }
            
            return clone;
        }
    }
}
