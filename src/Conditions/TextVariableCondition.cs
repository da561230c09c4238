/*
 * Tests a text variable's content against either a fixed SearchText or a second variable, with
 * ExpressionType choosing contains, does-not-contain, is, is-not or is-nothing. Evaluate deals
 * with the empty cases first. After that, a text-extractable search variable judges the content
 * itself; otherwise the search text goes to EvaluateText, which does the string comparison.
 * GetUsedVariables reports both variables.
 */
using System;
using System.Collections.Generic;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.Variables;
using FileJugglerCore.Log;
using System.Xml.Serialization;

namespace FileJugglerCore.Conditions
{
    public class TextVariableCondition : VariableCondition, IUsesVariables
    {
        /// <summary>
        /// Defaults to searching for the literal SearchText with Contains.
        /// </summary>
        public TextVariableCondition()
            : base()
        {
            this.SearchType = TextSearchType.Text;
            this.ExpressionType = TextSearchExpressionType.Contains;
        }

        [XmlAttribute]
        public TextSearchExpressionType ExpressionType { get; set; }

        [XmlAttribute]
        public TextSearchType SearchType { get; set; }

        [XmlAttribute]
        public string SearchText { get; set; }

        /// <summary>
        /// Id of the search variable used when SearchType is Variable; Guid.Empty means none is
        /// chosen.
        /// </summary>
        public Guid SearchVariableId { get; set; }



        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            var result = new EvaluationResult();
            // Result starts false, so the early returns after the IsNothing check report failure.
            result.Result = false;

            var currentVariable = ruleFileInformation.GetVariableWithContent(VariableId);

            if (ExpressionType == TextSearchExpressionType.IsNothing)
            {
                // IsNothing is decided on its own: content that is null, empty or only whitespace
                // passes, and no search text is consulted.
                result.Result = string.IsNullOrWhiteSpace(currentVariable.Content);
                logger.Debug("{searchIn} must be nothing = {result}", currentVariable.TitleOrName, result.Result);
                return result;
            }

            // For every other expression, empty content fails, including DoesNotContain and IsNot.
            if (string.IsNullOrWhiteSpace(currentVariable.Content))
            {
                logger.Debug("Variable {variableName} is empty", currentVariable.TitleOrName, result.Result);
                return result;
            }

            if (SearchType == TextSearchType.Variable)
            {
                // With SearchType Variable but no search variable chosen, the condition fails
                // without logging.
                if(SearchVariableId == Guid.Empty)
                {
                    return result;
                }

                var searchVariable = ruleFileInformation.GetVariableWithContent(SearchVariableId);

                // A text-extractable search variable judges the content itself. Its answer maps as
                // follows: Contains passes on Contains or Is, DoesNotContain only on NotFound, Is
                // only on Is, and IsNot on anything but Is.
                if (searchVariable is ITextExtractable)
                {
                    var extractableVariable = searchVariable as ITextExtractable;
                    var extractableVariableResult = extractableVariable.ExtractFromText(currentVariable.Content);
                    switch (ExpressionType)
                    {
                        case TextSearchExpressionType.Contains:
                            result.Result = extractableVariableResult == TextExtractableResult.Contains || extractableVariableResult == TextExtractableResult.Is;
                            logger.Debug("{searchIn} must contain {searchFor} = {result}", currentVariable.TitleOrName, searchVariable.TitleOrName, result.Result);
                            break;
                        case TextSearchExpressionType.DoesNotContain:
                            result.Result = extractableVariableResult == TextExtractableResult.NotFound;
                            logger.Debug("{searchIn} must not contain {searchFor} = {result}", currentVariable.TitleOrName, searchVariable.TitleOrName, result.Result);
                            break;
                        case TextSearchExpressionType.Is:
                            result.Result = extractableVariableResult == TextExtractableResult.Is;
                            logger.Debug("{searchIn} must be {searchFor} = {result}", currentVariable.TitleOrName, searchVariable.TitleOrName, result.Result);
                            break;
                        case TextSearchExpressionType.IsNot:
                            result.Result = extractableVariableResult != TextExtractableResult.Is;
                            logger.Debug("{searchIn} must not be {searchFor} = {result}", currentVariable.TitleOrName, searchVariable.TitleOrName, result.Result);
                            break;
                        default:
                            // IsNothing cannot reach this switch, since it returned earlier.
                            throw new NotImplementedException(ExpressionType.ToString());
                    }
                }
                else
                {
                    // Otherwise the search variable's content is used as literal search text.
                    result.Result = EvaluateText(ruleFileInformation, currentVariable, searchVariable.Content, logger);
                }
            }
            else
            {
                result.Result = EvaluateText(ruleFileInformation, currentVariable, SearchText, logger);
            }

            return result;
        }

        private bool EvaluateText(RuleFileInformation ruleFileInformation, Variable searchInVariable, string searchFor, IFileJugglerLogger logger)
        {
            // Empty search text fails every expression, DoesNotContain and IsNot included.
            if (string.IsNullOrEmpty(searchFor))
            {
                logger.Debug("Search text is not set", false);
                return false;
            }
            var content = searchInVariable.Content;

            // Only an exact type match counts here, so subclasses are not treated this way.
            // Leading dots are stripped from both sides, so ".PDF" and "pdf" compare as "PDF" and
            // "pdf", which Is then accepts.
            if(searchInVariable.GetType() == typeof(Variables.FileNameAndPath.FileExtensionVariable)) 
            {
                content = content.TrimStart('.');
                searchFor = searchFor.TrimStart('.');
            }

            bool expressionResult;            
            switch (ExpressionType)
            {
                case TextSearchExpressionType.Contains:
                    expressionResult = TextSearch.ContainsPattern(content, searchFor);
                    logger.Debug("{searchIn} must contain \"{searchFor}\" = {result}", searchInVariable.TitleOrName, searchFor, expressionResult);
                    return expressionResult;
                case TextSearchExpressionType.DoesNotContain:
                    expressionResult = !TextSearch.ContainsPattern(content, searchFor);
                    logger.Debug("{searchIn} must not contain \"{searchFor}\" = {result}", searchInVariable.TitleOrName, searchFor, expressionResult);
                    return expressionResult;
                case TextSearchExpressionType.Is:
                    // Is and IsNot compare case-insensitively through ToLower and ignore
                    // surrounding whitespace. Contains and DoesNotContain leave matching to
                    // TextSearch.ContainsPattern.
                    expressionResult = content.ToLower().Trim() == searchFor.ToLower().Trim();
                    logger.Debug("{searchIn} must be \"{searchFor}\" = {result}", searchInVariable.TitleOrName, searchFor, expressionResult);
                    return expressionResult;
                case TextSearchExpressionType.IsNot:
                    expressionResult = content.ToLower().Trim() != searchFor.ToLower().Trim();
                    logger.Debug("{searchIn} must not be \"{searchFor}\" = {result}", searchInVariable.TitleOrName, searchFor, expressionResult);
                    return expressionResult;
                default:
                    throw new NotImplementedException(ExpressionType.ToString());
            }
        }


        /// <summary>
        /// Hides the base method with new. Because the class lists IUsesVariables again, calls
        /// through that interface, such as ConditionList's, reach this version; a call through a
        /// VariableCondition reference reaches only the base version. The search variable is
        /// reported first with ContentRequired false, then the base's variable with ContentRequired
        /// true.
        /// </summary>
        public new IEnumerable<VariableUsage> GetUsedVariables()
        {
            if (SearchVariableId != Guid.Empty)
            {
                yield return new VariableUsage()
                {
                    VariableId = SearchVariableId,
                    ContentRequired = false
                };
            }

            foreach (VariableUsage variableUsage in base.GetUsedVariables())
            {
                yield return variableUsage;
            }
        }
    }
}
