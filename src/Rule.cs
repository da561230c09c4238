/*
 * Holds one rule's saved settings: its id, enabled flag, watch folders, condition and actions.
 * Each setter raises PropertyChanged through the override of RuleItem's hook, so a Description set
 * in the base class is reported the same way. Status and State are left out of XML. State is built
 * on first access under a lock, so every caller shares one instance for the RuleId read at that
 * moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using FileJugglerCore.State.LiteDb.Rules;

namespace FileJugglerCore
{
    /// <summary>
    /// Watch folders, one condition and the actions run on each file that meets it.
    /// </summary>
    public class Rule : RuleItem, INotifyPropertyChanged
    {
        /// <summary>
        /// A fresh id for each new instance; XML deserialization replaces it through the RuleId
        /// setter when the attribute is present.
        /// </summary>
        private Guid ruleId = Guid.NewGuid();
        private bool enabled = true;
        private List<Monitor.WatchDirectory> watchDirectories = new List<Monitor.WatchDirectory>();
        private Conditions.Condition condition;
        private List<Actions.Action> actions = new List<Actions.Action>();
        private CachedLiteDbRuleState state;
        private readonly object stateLock = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        [XmlAttribute]
        public Guid RuleId
        {
            get => ruleId;
            // Raises the event on every assignment, even when the value is unchanged; the other
            // setters do the same.
            set
            {
                ruleId = value;
                OnPropertyChanged(nameof(RuleId));
            }
        }

        [XmlAttribute]
        public bool Enabled
        {
            get => enabled;
            set
            {
                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }

        public List<Monitor.WatchDirectory> WatchDirectories
        {
            // The list itself is returned, so adding or removing folders through it raises no
            // event; only assigning a new list does.
            get => watchDirectories;
            set
            {
                watchDirectories = value;
                OnPropertyChanged(nameof(WatchDirectories));
            }
        }

        public Conditions.Condition Condition
        {
            get => condition;
            set
            {
                condition = value;
                OnPropertyChanged(nameof(Condition));
            }
        }

        public List<Actions.Action> Actions
        {
            get => actions;
            set
            {
                actions = value;
                OnPropertyChanged(nameof(Actions));
            }
        }

        [XmlIgnore]
        public RuleStatus Status { get; } = new RuleStatus();

        /// <summary>
        /// Opened on first use, since LiteDB holds the rule's database file open.
        /// </summary>
        [XmlIgnore]
        public CachedLiteDbRuleState State
        {
            get
            {
                lock (stateLock)
                {
                    // The lock makes the check and the creation one step, so two threads can't
                    // each open the rule's database. A later change of RuleId does not replace a
                    // state that already exists.
                    return state ??= new CachedLiteDbRuleState(RuleId);
                }
            }
        }

        /// <summary>
        /// RuleItem's Description setter calls this virtual, which is how base-class changes reach
        /// PropertyChanged.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            // A null, empty or blank description such as "  " falls back to the id's text.
            return string.IsNullOrWhiteSpace(Description) ? RuleId.ToString() : Description;
        }
    }
}
