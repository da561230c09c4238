/*
 * Declares one method that returns descriptions keyed by rule Guid.
 */
using System;
using System.Collections.Generic;

namespace FileJugglerCore.State.LiteDb.RuleDescriptions
{
    public interface IRuleDescriptionsEnumerator
    {
        Dictionary<Guid, string> GetRuleDescriptions();
    }
}
