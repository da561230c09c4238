/*
 * Keeps a group's rules in an observable collection and relays two kinds of change. Changes to the
 * list itself are passed on as CollectionChanged. Property changes of member rules are passed on
 * as RuleChanged, because each added rule is subscribed and each removed one unsubscribed.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using FileJugglerCore.CustomCollections;

namespace FileJugglerCore
{
    /// <summary>
    /// A named group of rules; it passes on the changes of its list and of its rules.
    /// </summary>
    public class RuleGroup : RuleItem
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler RuleChanged;

        public RuleGroup()
        {
            Rules.CollectionChanged += RulesCollectionChanged;
        }

        public AsyncObservableCollection<Rule> Rules { get; } = new AsyncObservableCollection<Rule>();

        private void RulesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Unsubscribing first means a rule that is removed stops reporting through this group.
            if (e.OldItems != null)
                foreach (Rule rule in e.OldItems)
                    rule.PropertyChanged -= RulePropertyChanged;
            if (e.NewItems != null)
                foreach (Rule rule in e.NewItems)
                    rule.PropertyChanged += RulePropertyChanged;
            CollectionChanged?.Invoke(this, e);
        }

        private void RulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender passed on is the rule, not the group, so a listener can tell which rule
            // changed.
            RuleChanged?.Invoke(sender, e);
        }
    }
}
