/*
 * Gives a file's whole text as the variable content, as a primary text-condition variable.
 */
using FileJugglerCore.Attributes;

namespace FileJugglerCore.Variables.FileContents
{
    [ClassGroupName("File contents")]
    [ClassName("File contents")]
    [ClassOrder(1)]
    [VariableConditionType(typeof(Conditions.TextVariableCondition))]
    [VariableConditionPrimary(true)]
    public class FileContentsVariable : Variable
    {
        public FileContentsVariable()
        {
            Type = VariableType.SystemCreated;
            Id = new System.Guid("C200C3DE-3F47-4EF5-9E09-51AF05714D07");
        }

        protected override bool GetContentProtected(RuleFileInformation ruleFileInformation)
        {
            // When GetFileContents returns null, the evaluation fails and Content keeps whatever
            // it held before, rather than being cleared.
            var fileContents = ruleFileInformation.GetFileContents();
            if (fileContents != null)
            {
                Content = fileContents;
                return true;
            }
            else
            {
                return false;
            }
        }

        public override object Clone()
        {
            // A shallow copy suffices because this class adds no fields of its own.
            return this.MemberwiseClone();
        }
    }
}
