/*
 * Event arguments carrying a single WatchDirectory, with no behavior of their own.
 */
using System;

namespace FileJugglerCore.Monitor {
    public class WatchDirectoryEventArgs : EventArgs {

        public WatchDirectory WatchDirectory { get; set; }

    }
}
