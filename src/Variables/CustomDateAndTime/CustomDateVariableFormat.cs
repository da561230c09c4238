/*
 * Stores date format pieces as an ordered list and joins them into one format string, falling back
 * to yyyy-MM-dd when they add up to nothing.
 */
using System.Collections.Generic;

namespace FileJugglerCore.Variables.CustomDateAndTime
{
    public class CustomDateVariableFormat : System.ICloneable
    {
        public List<string> FormatPattern { get; set; }

        public CustomDateVariableFormat()
        {
            FormatPattern = new List<string>();
        }

        /// <summary>
        /// Add Year-Month-Day
        /// </summary>
        public void SetDefaultConfiguration()
        {
            // The pieces are appended to any already in the list, not put in their place.
            FormatPattern.Add("yyyy");
            FormatPattern.Add("-");
            FormatPattern.Add("MM");
            FormatPattern.Add("-");
            FormatPattern.Add("dd");
        }

        public string GetFormat()
        {
            var result = "";
            if (FormatPattern != null && FormatPattern.Count > 0)
            {
                // The pieces are joined in order, for example "yyyy", "-" and "MM" give "yyyy-MM".
                foreach (var pattern in FormatPattern)
                {
                    result += pattern;
                }
            }

            // if it's empty use default yyyy-MM-dd
            if (string.IsNullOrWhiteSpace(result))
            {
                // A null list, an empty list or pieces that are all whitespace fall back to this
                // default.
                result = "yyyy-MM-dd";
            }

            return result;
        }

        public object Clone()
        {
            var clone = (CustomDateVariableFormat)this.MemberwiseClone();
            // A new list keeps the two copies' pieces separate; the strings themselves are
            // immutable and can be shared.
            clone.FormatPattern = new List<string>(FormatPattern);
            return clone;
        }
    }
}
