/*
 * Captures an exception as a report: its type name, its message, a plain-text dump of it and every
 * inner exception, and two ids hashed from message plus stack trace. SaveFile writes that dump to
 * a file in the configuration folder, headed by the type, the id and the executing assembly's full
 * name. FilePath, SavedLocal and SubmittedRemote are state that SaveFile and the caller fill in
 * after construction.
 */
using FileJugglerCore.FileSystem;
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace FileJugglerCore.ExceptionReporting
{
    public class ExceptionReport
    {
        public ExceptionReport(Exception e)
        {
            Exception = e;
            ExceptionType = e.GetType().ToString();
            Message = e.Message;
            // The outermost exception starts at indent 0; each inner exception adds 4 spaces.
            ExceptionString = GetExceptionStringRecursive(0, e);
            // ExceptionId and UniqueId hash the same string, Message + StackTrace: the first keeps
            // the int, the second its decimal text.
            ExceptionId = (e.Message + e.StackTrace).GetHashCode();

            UniqueId = GetUniqueId(e);
        }

        private string GetUniqueId(Exception exception)
        {
            var uniqueIdString = exception.Message + exception.StackTrace;
            return uniqueIdString.GetHashCode().ToString();
        }

        public Exception Exception { get; }

        public string UniqueId { get; }

        public string ExceptionType { get; private set; }
        public string Message { get; private set; }

        public int ExceptionId { get; private set; }
        public string ExceptionString { get; private set; }

        public string FilePath { get; set; }
        public bool SavedLocal { get; set; }

        public bool SubmittedRemote { get; set; }

        /// <summary>
        /// Writes five sections in order, each a header followed by content and a blank line:
        /// Message, Source, Data, Stack Trace, Inner Exception. An inner exception is rendered by
        /// recursing with indent + 4, so an inner exception of an inner exception sits at 8 spaces.
        /// </summary>
        private string GetExceptionStringRecursive(int indent, Exception e)
        {
            var result = "";

            var indentStr = new string(' ', indent);
            result += indentStr + "Message:\n";
            result += indentStr + e.Message + "\n\n";

            result += indentStr + "Source:\n";
            // A null Source, key, value, stack trace or inner exception is written as "(null)", so
            // every header always has a line under it.
            if (e.Source != null)
            {
                result += indentStr + e.Source + "\n\n";
            }
            else
            {
                result += indentStr + "(null)\n\n";
            }

            result += indentStr + "Data:\n";
            // Each Data entry becomes one "key: value" line.
            foreach (DictionaryEntry data in e.Data)
            {
                if (data.Key != null)
                {
                    result += indentStr + data.Key?.ToString() + ": ";
                }
                else
                {
                    result += indentStr + "(null): ";
                }
                if (data.Value != null)
                {
                    result += data.Value?.ToString() + "\n";
                }
                else
                {
                    result += "(null)\n";
                }
            }
            result += "\n";

            result += indentStr + "Stack Trace:\n";
            if (e.StackTrace != null)
            {
                // The stack trace is split on '\n' and each line is trimmed at the start, so its
                // frames line up with the current indent rather than the trace's own leading
                // spaces.
                var words = e.StackTrace.Split('\n');
                foreach (var word in words)
                {
                    result += indentStr + word.TrimStart() + "\n";
                }
            }
            else
            {
                result += indentStr + "(null)\n";
            }
            result += "\n";

            result += indentStr + "Inner Exception:\n";
            if (e.InnerException != null)
            {
                result += GetExceptionStringRecursive(indent + 4, e.InnerException);
            }
            else
            {
                result += indentStr + "(null)\n";
            }
            result += "\n";
            return result;
        }

        /// <summary>
        /// Failures are swallowed, so FilePath may already be set when nothing was written;
        /// SavedLocal is set only once the file is written.
        /// </summary>
        public void SaveFile()
        {
            try
            {
                // The file is named exception-<ExceptionId>.dat, so a repeat of the same message
                // and stack trace targets the same name before PathHelper.GetSafeFilename is
                // applied.
                FilePath = PathHelper.GetSafeFilename(Path.Combine(Configuration.ConfigurationPath, "exception-" + ExceptionId + ".dat"));

                var asm = Assembly.GetExecutingAssembly();

                // The header uses "\r\n", while the dump appended after it uses "\n".
                var data = ExceptionType + " (" + ExceptionId + ")\r\n\r\nAssembly " + asm.FullName + "\r\n\r\n";
                data += ExceptionString;
                File.WriteAllText(FilePath, data);
                // Reached only after WriteAllText returns without throwing.
                SavedLocal = true;
            }
            catch
            {
                // ignored
            }
        }
    }
}
