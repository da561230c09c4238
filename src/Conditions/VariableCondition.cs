/*
 * Base for conditions bound to one rule variable by VariableId. GetUsedVariables reports that
 * variable as needing content, or reports nothing when VariableId is Guid.Empty.
 */
using System;
using System.Collections.Generic;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.Variables;
using FileJugglerCore.Log;

namespace FileJugglerCore.Conditions
{
    public abstract class VariableCondition : Condition, IUsesVariables
    {
        public Guid VariableId { get; set; }

        /// <summary>
        /// Not virtual, so subclasses extend it by hiding it with new.
        /// </summary>
        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            if (VariableId != Guid.Empty)
            {
                yield return new VariableUsage()
                {
                    VariableId = VariableId,
                    ContentRequired = true
                };
            }
        }
    }
}
