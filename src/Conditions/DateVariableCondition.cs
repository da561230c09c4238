/*
 * Compares a date held by a rule variable against a moment. That moment is either a fixed Date or
 * a point Number minutes, hours, days, weeks or months before now. Evaluate reads the variable
 * through RuleFileInformation, picks the threshold from DateInterval and tests it by Comparison.
 * When an older-than test fails only because too little time has passed, it sets RetryAfter to
 * when the test would pass. GetConditionDescription renders the same settings as text.
 */
using System;
using System.Globalization;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using FileJugglerCore.Log;
using System.Xml.Serialization;

namespace FileJugglerCore.Conditions
{
    public class DateVariableCondition : VariableCondition
    {
        /// <summary>
        /// Defaults: older than 7 days, with Date set to 7 days before the object is created.
        /// </summary>
        public DateVariableCondition()
            : base()
        {
            this.Comparison = Comparison.OlderThan;
            this.DateInterval = DateInterval.Days;
            this.Date = DateTime.Now.AddDays(-7);
            this.Number = 7;
        }

        public int Number { get; set; }

        public DateTime Date { get; set; }

        public DateInterval DateInterval { get; set; }

        public Comparison Comparison { get; set; }

        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            var result = new EvaluationResult();
            var currentVariable = ruleFileInformation.GetVariableWithContent(VariableId);

            // A variable without content fails the condition outright, with no RetryAfter.
            if (!currentVariable.HasContent)
            {
                logger.Debug("File does not contain date: {dateName}", currentVariable.TitleOrName);
                result.Result = false;
                return result;
            }

            // The variable must implement IDateVariable; otherwise the as-cast yields null and
            // reading Date throws.
            DateTime date = (currentVariable as IDateVariable).Date;

            DateTime compareDate;
            DateTime? compareDateAlt = null;

            // compareDate is the threshold, now minus the interval. compareDateAlt is the
            // variable's date plus the interval, the moment the date crosses that threshold. The
            // DateTime case leaves compareDateAlt null, so no RetryAfter is set.
            switch (this.DateInterval)
            {
                case DateInterval.Minutes:
                    compareDate = DateTime.Now.AddMinutes(-Number);
                    compareDateAlt = date.AddMinutes(Number);
                    break;
                case DateInterval.Hours:
                    compareDate = DateTime.Now.AddHours(-Number);
                    compareDateAlt = date.AddHours(Number);
                    break;
                case DateInterval.Days:
                    compareDate = DateTime.Now.AddDays(-Number);
                    compareDateAlt = date.AddDays(Number);
                    break;
                case DateInterval.Weeks:
                    compareDate = DateTime.Now.AddDays(-(Number * 7));
                    compareDateAlt = date.AddDays(Number * 7);
                    break;
                case DateInterval.Months:
                    compareDate = DateTime.Now.AddMonths(-Number);
                    compareDateAlt = date.AddMonths(Number);
                    break;
                case DateInterval.DateTime:
                    compareDate = Date;
                    break;
                default:
                    // Reached by any DateInterval value not handled by the cases above.
                    throw new Exception("Invalid FileDateInterval");
            }

            if (Comparison == Comparison.OlderThan)
            {
                // Example: Days with Number 7 and a date two days ago gives a threshold seven days
                // ago. The date is newer, so the result is false, and RetryAfter falls five days
                // and one second from now, just past the crossing.
                result.Result = date < compareDate;
                if(result.Result == false && compareDateAlt.HasValue)
                {
                    result.RetryAfter = compareDateAlt.Value.AddSeconds(1);
                }
            }
            else
            {
                // Any Comparison other than OlderThan tests for strictly newer and never sets
                // RetryAfter.
                result.Result = date > compareDate;
            }

            LogResult(logger, currentVariable.TitleOrName, date, compareDate, result.Result);

            return result;
        }

        private void LogResult(IFileJugglerLogger logger, string variableName, DateTime variableValue, DateTime compareToValue, bool result)
        {
            string logMessage = "{variableName} ({variableValue}) {comparison} {number} {interval} ago ({comparisonValue}) = {result}";
            logger.Debug(logMessage, variableName, variableValue.ToString(), Comparison.ToString().ToLower(), Number, DateInterval.ToString().ToLower(), compareToValue.ToString(), result);
        }

        /// <summary>
        /// Builds the readable form. For the defaults that is the variable name followed by "
        /// before 7 days ago"; for the DateTime interval it is the name followed by Date formatted
        /// in the current UI culture.
        /// </summary>
        private string GetConditionDescription(string variableName)
        {
            string description = variableName;
            if (Comparison == Comparison.OlderThan)
            {
                description += " before ";
            }
            else
            {
                description += " after ";
            }

            switch (DateInterval)
            {
                case DateInterval.Minutes:
                    description += Number.ToString() + " minutes ago";
                    break;
                case DateInterval.Hours:
                    description += Number.ToString() + " hours ago";
                    break;
                case DateInterval.Days:
                    description += Number.ToString() + " days ago";
                    break;
                case DateInterval.Weeks:
                    description += Number.ToString() + " weeks ago";
                    break;
                case DateInterval.Months:
                    description += Number.ToString() + " months ago";
                    break;
                case DateInterval.DateTime:
                    description += Date.ToString(CultureInfo.CurrentUICulture);
                    break;
                default:
                    throw new Exception("Invalid FileDateInterval");
            }

            return description;
        }
    }
}
