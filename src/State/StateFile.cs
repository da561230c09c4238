/*
 * Keeps one StateData object in step with a binary file. The object is loaded at construction,
 * then written back whole each time its PropertyChanged fires. Reads, writes and deletes of the
 * path run inside a FileMutex for that path. Failures are reported through ExceptionReporter and
 * never thrown. A file that cannot be read is deleted and replaced with a fresh T, so Data is
 * never null after construction.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using FileJugglerCore.ExceptionReporting;

namespace FileJugglerCore.State
{
    public class StateFile<T> where T : StateData, new()
    {
        /// <summary>
        /// The mutex must exist before Read uses it. The handler is attached after Read, so it
        /// subscribes to whichever object Read produced.
        /// </summary>
        public StateFile(string filePath)
        {
            this.filePath = filePath;
            fileMutex = new FileMutex(filePath);
            Read();
            Data.PropertyChanged += StatePropertyChanged;
        }

        public T Data { get; private set; }

        private void Read()
        {
            if (File.Exists(filePath))
            {
                fileMutex.TakeAndRun(() =>
                {
                    // Stays null if the stream never opened, so the report includes a length only
                    // when one was measured.
                    long? fileStreamLength = null;
                    try
                    {
                        using (var inputStream = new FileStream(filePath, FileMode.Open))
                        {
                            var formatter = new BinaryFormatter();
                            fileStreamLength = inputStream.Length;
                            // A file holding another type fails this cast, and the exception is
                            // handled like any other read failure.
                            Data = (T) formatter.Deserialize(inputStream);
                        }
                    }
                    catch (Exception exception)
                    {
                        var stateFileException = new StateFileException(
                            $"{typeof(T).Name}: Read threw exception",
                            exception);
                        if (fileStreamLength != null)
                        {
                            stateFileException.FileStreamLength = fileStreamLength.Value;
                        }

                        stateFileException.FilePath = filePath;
                        new ExceptionReporter().ReportException(stateFileException);
                    }

                    // Data is still null here only when the read failed. The unreadable file is
                    // deleted so the next load starts fresh, and a failed delete is ignored.
                    if (Data == null)
                    {
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                });
            }

            // Covers both an absent file and a failed read.
            Data ??= new T();
        }

        /// <summary>
        /// The directory is created outside the mutex. FileMode.Create truncates any existing file
        /// before the whole object is serialized again.
        /// </summary>
        private void Write()
        {
            EnsureDirectoryExists();
            fileMutex.TakeAndRun(() =>
            {
                try
                {
                    using (var outputStream = new FileStream(filePath, FileMode.Create))
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(outputStream, Data);
                    }
                }
                catch (Exception exception)
                {
                    var stateFileException = new StateFileException(
                        $"{typeof(T).Name}: Write threw exception",
                        exception);
                    stateFileException.FilePath = filePath;
                    new ExceptionReporter().ReportException(stateFileException);
                }
            });
        }
        
        /// <summary>
        /// Only the file is removed; Data stays in memory, and the next change event writes the
        /// file again.
        /// </summary>
        public void Delete()
        {
            if (File.Exists(filePath))
            {
                fileMutex.TakeAndRun(() =>
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception e)
                    {
                        new ExceptionReporter().ReportException(e);
                    }
                });
            }
        }

        private void EnsureDirectoryExists()
        {
            var directoryName = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        private readonly FileMutex fileMutex;
        private readonly string filePath;

        /// <summary>
        /// Runs synchronously on whichever thread raised the event, so every change waits for a
        /// full file rewrite.
        /// </summary>
        private void StatePropertyChanged(object sender, EventArgs eventArgs)
        {
            Write();
        }
    }
}
