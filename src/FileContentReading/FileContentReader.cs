using System;
using System.IO;

namespace FileJugglerCore.FileContentReading
{
    /// <summary>
    /// Base of the readers that get the text out of one kind of file.
    /// </summary>
    public abstract class FileContentReader
    {
        protected FileContentReader(FileInfo fileInfo)
        {
            FilePath = fileInfo.FullName;
        }

        public string FilePath { get; }

        public abstract string ReadContent();
    }

    public class FileContentReaderException : Exception
    {
        public FileContentReaderException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
