/*
 * Serializable map of string keys to IgnoreFileDates. Changes to the dictionary raise no event, so
 * callers must invoke OnPropertyChanged to have StateFile write the file.
 */
using System;
using System.Collections.Concurrent;

namespace FileJugglerCore.State
{
    [Serializable]
    public class UserIgnoreState : StateData
    {
        public UserIgnoreState()
        {
            UserIgnoreFiles = new ConcurrentDictionary<string, IgnoreFileDates>();
        }

        public ConcurrentDictionary<string, IgnoreFileDates> UserIgnoreFiles { get; private set; }

        /// <summary>
        /// Hides the protected base method with a public one so that code outside the class can
        /// trigger a save.
        /// </summary>
        public new void OnPropertyChanged()
        {
            base.OnPropertyChanged();
        }
    }
}
