using System;
using System.IO;
using System.Text;

namespace FileJugglerCore.FileContentReading
{
    /// <summary>
    /// Reads a file as text, trying strict UTF-8 first and falling back to the machine's default
    /// encoding.
    /// </summary>
    public class TextFileContentReader : FileContentReader
    {
        public TextFileContentReader(FileInfo fileInfo) : base(fileInfo)
        {
        }

        public override string ReadContent()
        {
            try
            {
                // Keeps the file's own line endings; only ReadText(true) turns CRLF into LF.
                return ReadText(false);
            }
            catch (Exception ex)
            {
                // Wraps any failure, including I/O errors, with the file name and keeps the
                // original as the inner exception.
                throw new FileContentReaderException($"Could not read text from {Path.GetFileName(FilePath)}: {ex.Message}", ex);
            }
        }


    public string ReadText(bool unixLineEndings)
    {
        var bytes = File.ReadAllBytes(FilePath);

        // We should be able to succesfully detect the encoding if UTF-8 with BOM is present.
        var text = GetUtf8String(bytes);
        if (text == null)
        {
            // Invalid UTF-8 characters. Use machine's default encoding.
            text = GetDefaultString(bytes);
        }

                    if (unixLineEndings)
        {
            // Only CRLF pairs change; a lone CR stays.
            text = text.Replace("\r\n", "\n");
        }

        return text;
        }

        private string GetUtf8String(byte[] bytes)
        {
            // The second argument makes invalid bytes throw instead of becoming U+FFFD, which is
            // how invalid UTF-8 gets detected here.
            var encoding = new UTF8Encoding(true, true);
            try
            {
                // A byte order mark is no part of the text.
                return encoding.GetString(bytes).TrimStart('\uFEFF');
            }
            catch (DecoderFallbackException)
            {
                // Invalid UTF-8 characters
                return null;
            }
        }

        private string GetDefaultString(byte[] bytes)
        {
            // On .NET Framework this is the ANSI code page, so the same bytes can decode
            // differently on another machine.
            var encoding = Encoding.Default;
            return encoding.GetString(bytes);
        }

    }
}
