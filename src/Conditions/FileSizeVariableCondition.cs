/*
 * Passes a file by comparing its length strictly against a limit given as Size in Unit. The limit
 * is converted to bytes first, and ExpressionType picks the test and its log message. VariableId
 * is not read here.
 */
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Log;
using System.Xml.Serialization;

namespace FileJugglerCore.Conditions
{
    public class FileSizeVariableCondition : VariableCondition
    {
        [XmlAttribute]
        public FileSizeExpression ExpressionType;

        [XmlAttribute]
        public int Size;

        [XmlAttribute]
        public FileSizeUnit Unit;

        public override EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger)
        {
            var result = new EvaluationResult();
            long fileSize = 0;
            string unitDescription = "";

            // An unlisted Unit leaves the limit at 0 bytes with an empty unit label.
            switch (Unit)
            {
                case FileSizeUnit.Bytes:
                    fileSize = Size;
                    unitDescription = "bytes";
                    break;
                case FileSizeUnit.KiloBytes:
                    unitDescription = "Kb.";
                    // The long literal makes the product long, so large limits don't wrap: 3
                    // gigabytes is 3221225472 bytes, past int's maximum of 2147483647.
                    fileSize = Size * 1024L /*kb*/;
                    break;
                case FileSizeUnit.MegaBytes:
                    unitDescription = "Mb.";
                    fileSize = Size * 1048576L /*mb*/;
                    break;
                case FileSizeUnit.GigaBytes:
                    unitDescription = "Gb.";
                    fileSize = Size * 1073741824L /*gb*/;
                    break;
            }

            // An ExpressionType other than LargerThan or SmallerThan leaves Result at its initial
            // value and logs nothing.
            if (ExpressionType == FileSizeExpression.LargerThan)
            {
                result.Result = ruleFileInformation.Length > fileSize;
                logger.Debug("File must be larger than {size} {unit} = {result}", Size, unitDescription, result.Result);
            }
            else if (ExpressionType == FileSizeExpression.SmallerThan)
            {
                result.Result = ruleFileInformation.Length < fileSize;
                logger.Debug("File must be smaller than {size} {unit} = {result}", Size, unitDescription, result.Result);
            }

            return result;
        }


    }
}
