/*
 * Exception reported when a state file cannot be read or written. FileStreamLength stays 0 unless
 * a read opened the stream first.
 */
namespace FileJugglerCore.State
{
    public class StateFileException : System.Exception
    {
        public StateFileException(string message, System.Exception innerException = null) : base(message, innerException)
        {
        }

        public long FileStreamLength { get; set; }

        public string FilePath { get; set; }
    }
}
