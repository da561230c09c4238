/*
 * Stored update information: the latest build, whether an update is available, and a list of
 * ignored builds. Both property setters raise PropertyChanged, which leads to a save.
 */
using System.Collections.ObjectModel;

namespace FileJugglerCore.State.LiteDb.Controller
{
    public class LiteDbUpdatesState : LiteDbControllerStateItem
    {
        /// <summary>
        /// Starts with an empty list so that subscribing to IgnoreBuilds.CollectionChanged does not
        /// fail on a new object.
        /// </summary>
        public LiteDbUpdatesState()
        {
            IgnoreBuilds = new ObservableCollection<string>();
        }

        /// <summary>
        /// Replacing the list through this setter raises no event.
        /// </summary>
        public ObservableCollection<string> IgnoreBuilds { get; set; }

        private string latestBuild;
        public string LatestBuild
        {
            get => latestBuild;
            set
            {
                latestBuild = value;
                OnPropertyChanged(nameof(LatestBuild));
            }
        }

        private bool updateAvailable;
        public bool UpdateAvailable
        {
            get => updateAvailable;
            set
            {
                updateAvailable = value;
                OnPropertyChanged(nameof(UpdateAvailable));
            }
        }
    }
}
