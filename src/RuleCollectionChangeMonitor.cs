/*
 * Relays change notifications from a collection of rule items through two events. Items present at
 * construction, and any added later, get handlers; removed items lose them. A group's collection
 * changes, a group's RuleChanged and a rule's PropertyChanged are re-raised with their original
 * sender. Because of this, the sender may be a group rather than the top collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using FileJugglerCore.CustomCollections;

namespace FileJugglerCore
{
	public class RuleCollectionChangeMonitor
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;
		public event EventHandler<PropertyChangedEventArgs> RuleChanged;

		public RuleCollectionChangeMonitor(AsyncObservableCollection<RuleItem> ruleItems)
		{
			SubscribeToEvents(ruleItems);
			ruleItems.CollectionChanged += RuleItemsCollectionChanged;
		}

		private void RuleItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A Replace carries both lists; a Move lists the same item in both, and subscribing
			// then unsubscribing leaves it with one handler.
			if (e.NewItems != null)
				SubscribeToEvents(e.NewItems.Cast<RuleItem>());
			if (e.OldItems != null)
				UnsubscribeToEvents(e.OldItems.Cast<RuleItem>());

			CollectionChanged?.Invoke(sender, e);
		}

		private void SubscribeToEvents(IEnumerable<RuleItem> ruleItems)
		{
			foreach (var ruleItem in ruleItems)
			{
				if (ruleItem is RuleGroup ruleGroup)
				{
					ruleGroup.CollectionChanged += ChildGroupRulesChanged;
					ruleGroup.RuleChanged += RulePropertyChanged;
				}
				// Checked separately rather than with else, so a type matching both gets both sets
				// of handlers.
				if (ruleItem is Rule rule)
				{
					rule.PropertyChanged += RulePropertyChanged;
				}
			}
		}

		private void UnsubscribeToEvents(IEnumerable<RuleItem> ruleItems)
		{
			foreach (var ruleItem in ruleItems)
			{
				if (ruleItem is RuleGroup ruleGroup)
				{
					ruleGroup.CollectionChanged -= ChildGroupRulesChanged;
					ruleGroup.RuleChanged -= RulePropertyChanged;
				}
				if (ruleItem is Rule rule)
				{
					rule.PropertyChanged -= RulePropertyChanged;
				}
			}
		}

		private void RulePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RuleChanged?.Invoke(sender, e);
		}

		private void ChildGroupRulesChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			CollectionChanged?.Invoke(sender, e);
		}
	}
}
