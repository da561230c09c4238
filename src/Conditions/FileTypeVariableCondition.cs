/*
 * Tests whether a file's extension maps, through FileType.GetFileType, to the selected FileTypes
 * value. It passes on a match for Is, or on a mismatch for any other expression.
 */
using FileJugglerCore.RuleExecution;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;
using System.Xml.Serialization;

namespace FileJugglerCore.Conditions
{
    public class FileTypeVariableCondition : VariableCondition
    {
        public FileTypeExpressions FileTypeExpression { get; set; }

        public FileTypes FileTypeSelected { get; set; }

        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            var result = new EvaluationResult();

            // Only the extension decides the type; VariableId from the base class is not read.
            bool contains = FileTypeSelected == FileType.GetFileType(ruleFileInformation.Extension);

            if (FileTypeExpression == FileTypeExpressions.Is)
            {
                result.Result = contains;
                logger.Debug("File must be {fileType} = {result}", FileType.GetFileTypeName(FileTypeSelected), result.Result);
            }
            else
            {
                // Every FileTypeExpression other than Is is treated as a negation.
                result.Result = !contains;
                logger.Debug("File must not be {fileType} = {result}", FileType.GetFileTypeName(FileTypeSelected), result.Result);
            }

            return result;
        }
    }
}
