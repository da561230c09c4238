namespace FileJugglerCore
{
    /// <summary>
    /// An entry of the rule list: a rule or a group of rules.
    /// </summary>
    public abstract class RuleItem
    {
        private string description;

        public string Description
        {
            get => description;
            set
            {
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
        }
    }
}
