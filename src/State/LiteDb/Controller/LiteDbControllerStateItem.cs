/*
 * Base for the LiteDB state documents: an integer Id, which LiteDB uses as the document key, and a
 * PropertyChanged event that subclass setters raise.
 */
using System.ComponentModel;

namespace FileJugglerCore.State.LiteDb.Controller
{
    public class LiteDbControllerStateItem : INotifyPropertyChanged
    {
        public int Id { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
