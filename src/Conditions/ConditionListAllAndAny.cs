/*
 * Two concrete condition lists that differ only in the Type their constructors set. Because Type
 * itself is not serialized, this is how each list keeps its AND or OR mode through XML loading.
 */
using System;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Attributes;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    [ClassName("All of the following")]
    [ClassGroupName("Lists")]
    [ClassOrder(1)]
    public class ConditionListAll : ConditionList
    {
        public ConditionListAll() : base()
        {
            Type = ConditionListType.All;
        }
    }

    [ClassName("Any of the following")]
    [ClassGroupName("Lists")]
    [ClassOrder(2)]
    public class ConditionListAny : ConditionList
    {
        public ConditionListAny() : base()
        {
            Type = ConditionListType.Any;
        }
    }
}
