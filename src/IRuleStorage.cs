using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace FileJugglerCore
{
    /// <summary>
    /// The enabled rules, and the news of their changes; each event's sender is the rule.
    /// </summary>
    public interface IRuleStorage
    {
        IEnumerable<Rule> EnabledRules { get; }

        event PropertyChangedEventHandler EnabledRuleChanged;
        event EventHandler EnabledRuleAdded;
        event EventHandler EnabledRuleRemoved;
    }
}
