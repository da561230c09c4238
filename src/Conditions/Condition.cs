/*
 * Abstract base for every rule condition: subclasses decide a file through Evaluate, and Clone
 * returns a shallow memberwise copy.
 */
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Log;
using System;

namespace FileJugglerCore.Conditions
{
    public abstract class Condition : ICloneable
    {
        public abstract EvaluationResult Evaluate(RuleFileInformation ruleFileInformation, IFileJugglerLogger logger);

        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
