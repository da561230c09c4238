/*
 * Finds dates written in free text and turns one chosen occurrence into this variable's content.
 * ExtractFromText asks GetCorrectOccurrenceMatch for that occurrence, and it calls ExtractDates.
 * ExtractDates first runs Initialize to rebuild the month-name table and the date regex from the
 * current culture. It then keeps each regex hit that passes ValidateDateString and that ParseDate
 * can turn into a DateTime. ParseDate tries ConvertCertainMatchToDate, which sorts the three
 * numbers of a hit into day, month and year, and falls back to culture parsing only when
 * InputDateOrder is null. The chosen date is stored in Date and formatted through the custom
 * format object into Content.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.Conditions;
using FileJugglerCore.Variables.CustomDateAndTime;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace FileJugglerCore.Variables.FileContents
{
    /// <summary>
    /// Pairs a parsed date with the regex hit it came from and the group named "match" inside that
    /// hit; ExtractFromText reads the positions of both for the preview.
    /// </summary>
    public class DateExtractorMatch
    {
        public DateTime ExctractedDate { get; }
        public Match Match { get; }
        public Group CaptureGroup { get; }
        public DateExtractorMatch(DateTime extractedDate, Match match, Group captureGroup)
        {
            ExctractedDate = extractedDate;
            Match = match;
            CaptureGroup = captureGroup;
        }
    }
    [ClassGroupName("File contents")]
    [ClassName("Date")]
    [ClassOrder(2)]
    [Attributes.VariableConditionType(typeof(DateVariableCondition))]
    public class FileContentsDateVariable : FileContentsVariableBase, IDateVariable
    {
        /// <summary>
        /// Culture, month table and pattern are all rebuilt by Initialize on every extraction, so
        /// they follow CultureInfo.CurrentCulture as it is at that moment.
        /// </summary>
        CultureInfo cultureInfo;
        string dateRegex;
        /// <summary>
        /// Maps lowercased month names, long and abbreviated, from the current culture and from
        /// en-GB, to month numbers 1 to 12.
        /// </summary>
        Dictionary<string, int> months;
        private const string RegexDayNumber = "([0-2]?[0-9]|30|31)(st|nd|rd|th)?";
        private const string RegexMonthNumber = "(0?[1-9])|(10|11|12)";
        private const string RegexYearNumber = @"([1-2][90]\d\d)|\d\d";
        /// <summary>
        /// This string is not placed in the pattern; ValidateDateString walks its characters, with
        /// the space removed, to tell whether a hit has a delimiter other than whitespace.
        /// </summary>
        private const string RegexDelimiter = @"[/\.,\- ]";
        private const string RegexMultipleOptionalWhitespace = @"\s*";
        /// <summary>
        /// Placed between the three date parts, so both "5 . March . 21" and "5/3/21" fit.
        /// </summary>
        private const string RegexWhiteSpaceDelimiter = @"\s*[/\.,\- ]\s*";

        private void Initialize()
        {
            cultureInfo = CultureInfo.CurrentCulture;
            months = new Dictionary<string, int>();

            // English names are added as well, so English month names are recognised whatever the
            // current culture is.
            CultureInfo defaultCultureInfo = CultureInfo.GetCultureInfo("en-GB");

            for (int numericMonth = 1; numericMonth <= 12; numericMonth++)
            {
                {
                    string currentCultureMonthNameLong = cultureInfo.DateTimeFormat.GetMonthName(numericMonth).ToLower();
                    // Add would throw on a repeated key, so a name shared by long and short forms
                    // or by both cultures is stored once, with the number of its first occurrence.
                    if (!months.ContainsKey(currentCultureMonthNameLong))
                    {
                        months.Add(currentCultureMonthNameLong, numericMonth);
                    }
                    string currentCultureMonthNameShort = cultureInfo.DateTimeFormat.GetAbbreviatedMonthName(numericMonth).ToLower();
                    if (!months.ContainsKey(currentCultureMonthNameShort))
                    {
                        months.Add(currentCultureMonthNameShort, numericMonth);
                    }
                }

                {
                    string englishMonthNameLong = defaultCultureInfo.DateTimeFormat.GetMonthName(numericMonth).ToLower();
                    if (!months.ContainsKey(englishMonthNameLong))
                    {
                        months.Add(englishMonthNameLong, numericMonth);
                    }
                    string englishMonthNameShort = defaultCultureInfo.DateTimeFormat.GetAbbreviatedMonthName(numericMonth).ToLower();
                    if (!months.ContainsKey(englishMonthNameShort))
                    {
                        months.Add(englishMonthNameShort, numericMonth);
                    }
                }
            }

            // Built only after the table is complete, because GetDatePartRegex lists every month
            // name in the pattern.
            dateRegex = GetDateRegexPattern();
        }
        /// <summary>
        /// Returns dates in the order the regex found them, which is text order. Hits that fail
        /// validation or parsing are dropped, so a position in this list can differ from a position
        /// among the raw regex hits.
        /// </summary>
        private List<DateExtractorMatch> ExtractDates(string text)
        {
            // Runs before each extraction, so the month table and pattern match the culture
            // current at call time.
            Initialize();

            List<DateExtractorMatch> dateMatches = new List<DateExtractorMatch>();
            // Case is ignored, so "MARCH" and "March" both match the lowercased names in the
            // pattern.
            MatchCollection regexMatches = Regex.Matches(text, dateRegex, RegexOptions.IgnoreCase);

            if (regexMatches.Count > 0)
            {
                foreach (Match regexMatch in regexMatches)
                {
                    // Only the group named "match" is validated and parsed; the whole regex hit is
                    // kept for its position.
                    Group matchGroup = regexMatch.Groups["match"];
                    if (matchGroup != null)
                    {
                        string dateMatchString = matchGroup.Value;

                        if (ValidateDateString(dateMatchString))
                        {
                            var parsedDate = ParseDate(dateMatchString);

                            if (parsedDate != null)
                            {
                                dateMatches.Add(new DateExtractorMatch(parsedDate.Value, regexMatch, matchGroup));
                            }
                        }
                    }
                }
            }
            return dateMatches;
        }

        /// <summary>
        /// With InputDateOrder set, a string that the fixed-order reading cannot place gives null
        /// and no culture parsing happens. With it null, DateTime.TryParse in the current culture
        /// handles cases such as "05/06/2021", where neither 5 nor 6 is over 12.
        /// </summary>
        private DateTime? ParseDate(string dateString)
        {
            DateTime? parsedDate = ConvertCertainMatchToDate(dateString);
            if (parsedDate == null && InputDateOrder != null)
            {
                return null;
            }

            if (parsedDate == null &&
                DateTime.TryParse(dateString, cultureInfo, DateTimeStyles.None, out DateTime outputDate))
            {
                parsedDate = outputDate;
            }

            return parsedDate;
        }

        /// <summary>
        /// Accepts a hit that contains a letter or a delimiter other than whitespace. A hit
        /// separated only by whitespace must contain a run of four digits. Example: "12 05 2021"
        /// passes on "2021", while "12 05 21" fails.
        /// </summary>
        private bool ValidateDateString(string match)
        {

            foreach (char matchChar in match)
            {
                if (char.IsLetter(matchChar))
                {
                    return true;
                }
            }

            var charsWithoutWhitespace = RegexDelimiter.Replace(" ", "");
            bool delimitersOnly = true;

            foreach (char separator in charsWithoutWhitespace)
            {
                if (match.Contains(separator.ToString()))
                {
                    delimitersOnly = false;
                    break;
                }
            }

            if (delimitersOnly)
            {
                bool foundYear = false;
                // Counts digits in a row; any other character restarts the count, and reaching
                // four ends the search.
                int consecutiveNumerics = 0;
                foreach (char matchChar in match)
                {
                    if (char.IsNumber(matchChar))
                    {
                        consecutiveNumerics++;
                    }
                    else
                    {
                        consecutiveNumerics = 0;
                    }

                    if (consecutiveNumerics == 4)
                    {
                        foundYear = true;
                        break;
                    }
                }

                if (!foundYear)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds three date parts joined by whitespace-tolerant delimiters. The lookbehind and
        /// lookahead stop a hit from starting or ending inside a longer digit run, so "123/05/2021"
        /// is not read as 23/05/2021.
        /// </summary>
        private string GetDateRegexPattern()
        {
            var dateOrderRegex = GetDatePartRegex();
            var dateRegex = @"(?<!\d)" + dateOrderRegex + RegexWhiteSpaceDelimiter + dateOrderRegex + RegexWhiteSpaceDelimiter + dateOrderRegex + @"(?!\d)";
            dateRegex = GetFullRegex(dateRegex);
            return dateRegex;
        }

        /// <summary>
        /// Any of the three parts may be a month name, a one- or two-digit number or a four-digit
        /// year such as 1999 or 2021. The pattern therefore fixes no order, and
        /// ConvertCertainMatchToDate decides which part is which.
        /// </summary>
        private string GetDatePartRegex()
        {
            string commaSeparatedMonths = "";
            foreach (var monthAndIndex in months)
            {
                if (commaSeparatedMonths.Length > 0)
                {
                    commaSeparatedMonths += "|";
                }
                // Escaped so any punctuation in a culture's month name is matched literally.
                commaSeparatedMonths += Regex.Escape(monthAndIndex.Key);
            }

            // Alternatives are tried left to right, so month names are tried before the numeric
            // forms.
            return "(" + commaSeparatedMonths + @"|([1-2][90]\d\d)|\d\d|(0?[1-9])|(10|11|12)|([0-2]?[0-9]|30|31)(st|nd|rd|th)?" + ")";
        }

        /// <summary>
        /// Reduces a hit to exactly three numbers and assigns them to day, month and year; any
        /// other count, or a combination DateTime rejects, gives null. Example "13/05/2021": the
        /// numbers are 13, 5 and 2021. 2021 is over 31, so it is the year; 13 is over 12, so it is
        /// the day; the 5 left over becomes the month, giving 13 May 2021.
        /// </summary>
        private DateTime? ConvertCertainMatchToDate(string match)
        {
            int? monthFromName = null;
            match = match.ToLower();

            // The first table entry found in the lowercased hit is replaced by its number, so "5
            // March 21" becomes "5 3 21"; only one month name is used.
            foreach (var nameItem in months)
            {
                if (match.Contains(nameItem.Key))
                {
                    match = match.Replace(nameItem.Key, nameItem.Value.ToString());
                    monthFromName = nameItem.Value;
                    break;
                }
            }

            List<int> extractedNumbers = new List<int>();

            string tempConsecutiveDigits = "";

            // Collects each run of digits as one number. A non-digit, or the last character, ends
            // a run, so suffixes such as "th" and delimiters only separate numbers.
            for (int charIndex = 0; charIndex < match.Length; charIndex++)
            {
                int number;

                string currentChar = match.Substring(charIndex, 1);

                bool isCurrentCharNumeric = int.TryParse(currentChar, out number);

                if (isCurrentCharNumeric)
                {
                    tempConsecutiveDigits += currentChar;
                }

                if (!isCurrentCharNumeric || charIndex == match.Length - 1)
                {
                    if (int.TryParse(tempConsecutiveDigits, out number))
                    {
                        extractedNumbers.Add(number);
                    }
                    tempConsecutiveDigits = "";
                }
            }

            if (extractedNumbers.Count != 3)
            {
                return null;
            }

            int? day = null;
            int? month = null;
            int? year = null;

            // InputDateOrder is applied only when no month name was found, and it needs at least
            // three characters. Each of its first three characters, 'd', 'm' or 'y', names the
            // part at that position, and a year under 100 gets 2000 added. With "mdy", "05/13/21"
            // gives month 5, day 13 and year 2021.
            if (monthFromName == null && InputDateOrder != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (InputDateOrder[i] == 'd')
                    {
                        day = extractedNumbers[i];
                    }
                    if (InputDateOrder[i] == 'm')
                    {
                        month = extractedNumbers[i];
                    }
                    if (InputDateOrder[i] == 'y')
                    {
                        year = extractedNumbers[i];
                        if ((year ?? 0) < 100)
                        {
                            year = year + 2000;
                        }
                    }
                }
            }

            if (monthFromName != null)
            {
                month = monthFromName;
                // Removes the number that came from the month name so it is not taken again as day
                // or year; for "5 March 21" the list becomes 5, 21.
                for (int numeral = 0; numeral < extractedNumbers.Count; numeral++)
                {
                    if (extractedNumbers[numeral] == monthFromName.Value)
                    {
                        extractedNumbers.RemoveAt(numeral);
                        break;
                    }
                }
            }

            // The first number over 31 can only be a year.
            if (year == null)
            {
                for (int numeral = 0; numeral < extractedNumbers.Count; numeral++)
                {
                    if (extractedNumbers[numeral] > 31)
                    {
                        year = extractedNumbers[numeral];
                        extractedNumbers.RemoveAt(numeral);
                        break;
                    }
                }
            }

            if (day == null)
            {
                for (int numeral = 0; numeral < extractedNumbers.Count; numeral++)
                {
                    // With a month name the first number that fits is the day, as in "5 March 21".
                    if ((monthFromName != null || extractedNumbers[numeral] > 12) && extractedNumbers[numeral] <= 31)
                    {
                        day = extractedNumbers[numeral];
                        extractedNumbers.RemoveAt(numeral);
                        break;
                    }
                }
            }

            // A single remaining number fills whichever of year, day or month is still empty, year
            // first; the day and month slots take it only if it fits their range. For "5 March
            // 21", 21 becomes the year here.
            if (extractedNumbers.Count == 1)
            {
                if (year == null)
                {
                    year = extractedNumbers[0];
                }
                if (day == null && extractedNumbers[0] > 0 && extractedNumbers[0] <= 31)
                {
                    day = extractedNumbers[0];
                }
                if (month == null && extractedNumbers[0] > 0 && extractedNumbers[0] <= 12)
                {
                    month = extractedNumbers[0];
                }
            }

            // A two-digit year is read as the culture's calendar reads it, so 99 becomes 1999.
            if (year < 100)
            {
                year = cultureInfo.Calendar.ToFourDigitYear(year.Value);
            }

            if (day != null && month != null && year != null)
            {
                // The constructor throws for impossible dates such as 31 April, and the catch
                // turns that into null.
                try
                {
                    return new DateTime(year.Value, month.Value, day.Value);
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Holds the output format; FormatPattern exposes its pattern, and Clone copies it.
        /// </summary>
        private CustomDateVariableFormat customDateVariableFormat = new CustomDateVariableFormat();

        /// <summary>
        /// Occurrence starts at its defaults, the first date from the top.
        /// </summary>
        public FileContentsDateVariable()
        {
            Type = VariableType.UserCreatable;
            Occurrence = new ContentOccurrence();
        }

        /// <summary>
        /// Returns true when the file contents are not null and a date occurrence was found. As a
        /// side effect, ExtractFromText sets Content, Date and PreviewPosition.
        /// </summary>
        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            string fileContents = ruleFileInformation.GetFileContents();
            return fileContents != null && ExtractFromText(fileContents) != TextExtractableResult.NotFound;
        }

        public override TextExtractableResult ExtractFromText(string text)
        {
            // Content and PreviewPosition are cleared first, so a miss leaves them null; Date is
            // not cleared and keeps the last date found.
            Content = null;
            PreviewPosition = null;
            DateExtractorMatch match = GetCorrectOccurrenceMatch(text);

            if (match != null)
            {
                Date = match.ExctractedDate;
                Content = match.ExctractedDate.ToString(customDateVariableFormat.GetFormat());
                PreviewPosition = new FileContentsPreviewPosition
                {
                    MatchIndex = match.Match.Index,
                    MatchLength = match.Match.Length,
                    CaptureIndex = match.CaptureGroup.Index,
                    CaptureLength = match.CaptureGroup.Length
                };
                // Is means the date group spans the whole text, as for a text of just
                // "13/05/2021"; otherwise the text only contains the date.
                if (match.CaptureGroup.Index == 0 && match.CaptureGroup.Length == text.Length)
                {
                    return TextExtractableResult.Is;
                }
                return TextExtractableResult.Contains;
            }
            return TextExtractableResult.NotFound;
        }

        /// <summary>
        /// Occurrence.Number counts from 1 at either end, and only dates that parsed are counted;
        /// with three dates, Number 1 from the bottom picks index 2. A Number below 1 or above the
        /// date count gives null.
        /// </summary>
        private DateExtractorMatch GetCorrectOccurrenceMatch(string text)
        {
            DateExtractorMatch match = null;
            List<DateExtractorMatch> dateMatches = ExtractDates(text);
            int regexMatchIndex = Occurrence.Number - 1;

            if (!Occurrence.FromTop)
            {
                regexMatchIndex = dateMatches.Count - Occurrence.Number;
            }

            if (regexMatchIndex >= 0 && dateMatches.Count > regexMatchIndex)
            {
                match = dateMatches[regexMatchIndex];
            }
            return match;
        }
        /// <summary>
        /// Gives the order of the parts as 'd', 'm' and 'y' characters, such as "dmy"; null leaves
        /// the order to the number heuristics and culture parsing.
        /// </summary>
        public string InputDateOrder { get; set; }

        /// <summary>
        /// Passes straight through to the format object, so the pattern is serialized and restored
        /// through this public property.
        /// </summary>
        public List<string> FormatPattern
        {
            get
            {
                return customDateVariableFormat.FormatPattern;
            }
            set
            {
                customDateVariableFormat.FormatPattern = value;
            }
        }

        /// <summary>
        /// Holds the last extracted date; it exists only at runtime and is not written to XML.
        /// </summary>
        [XmlIgnore]
        public DateTime Date { get; private set; }

        /// <summary>
        /// Gives the clone its own format object, so changing the clone's FormatPattern leaves this
        /// instance unchanged.
        /// </summary>
        public override object Clone()
        {
            FileContentsDateVariable clone = (FileContentsDateVariable)base.Clone();
            clone.customDateVariableFormat = (CustomDateVariableFormat)customDateVariableFormat.Clone();
            return clone;
        }
    }
}
