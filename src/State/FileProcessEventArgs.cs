/*
 * Event data that carries the path of the file an event is about.
 */
using System;

namespace FileJugglerCore.State
{
    public class FileProcessEventArgs : EventArgs
    {
        public FileProcessEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; set; }
    }
}
