/*
 * Stores one flag as its own document; its setter raises PropertyChanged, and that rewrites this
 * document in LiteDB.
 */
namespace FileJugglerCore.State.LiteDb.Controller
{
    public class LiteDbMessagesState : LiteDbControllerStateItem
    {
        private bool rulesAreStillRunningMessageshown;

        public bool RulesAreStillRunningMessageshown
        {
            get => rulesAreStillRunningMessageshown;
            set
            {
                rulesAreStillRunningMessageshown = value;
                OnPropertyChanged(nameof(RulesAreStillRunningMessageshown));
            }
        }
    }
}
