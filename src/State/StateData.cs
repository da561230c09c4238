/*
 * Base for binary-serialized state. The event's backing field is NonSerialized, so subscribers are
 * never written into the file.
 */
using System;

namespace FileJugglerCore.State
{
    [Serializable]
    public abstract class StateData
    {
        [field: NonSerialized] public event EventHandler PropertyChanged;

        protected void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
