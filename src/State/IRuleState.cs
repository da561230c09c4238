namespace FileJugglerCore.State
{
    /// <summary>
    /// The state kept for one rule; no caller reaches a state through this interface.
    /// </summary>
    public interface IRuleState
    {
    }
}
