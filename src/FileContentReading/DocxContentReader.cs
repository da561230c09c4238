/*
 * Extracts plain text from a .docx file by opening it as a zip archive and loading
 * word/document.xml. Each paragraph element contributes its text runs, tabs and breaks in document
 * order, followed by a line break. ReadContent wraps any failure in a FileContentReaderException
 * that names the file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace FileJugglerCore.FileContentReading
{
    /// <summary>
    /// Reads the text of a Word (.docx) document: the paragraphs of word/document.xml, one per
    /// line.
    /// </summary>
    public class DocxContentReader : FileContentReader
    {
        private static readonly XNamespace WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        public DocxContentReader(FileInfo fileInfo) : base(fileInfo)
        {
        }

        public override string ReadContent()
        {
            try
            {
                // ReadContent always uses Windows line endings.
                return ExtractWordDocumentText(false);
            }
            catch (Exception ex)
            {
                throw new FileContentReaderException($"Could not read text from {Path.GetFileName(FilePath)}: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Tabs and breaks inside a paragraph become a tab and a line break.
        /// </summary>
        public string ExtractWordDocumentText(bool unixLineEndings)
        {
            var newLine = unixLineEndings ? "\n" : "\r\n";
            XDocument document;
            using (var archive = ZipFile.OpenRead(FilePath))
            using (var stream = archive.GetEntry("word/document.xml").Open())
            {
                document = XDocument.Load(stream);
            }

            var text = new StringBuilder();
            // Descendants also returns paragraphs nested inside other elements, and each is
            // visited on its own.
            foreach (var paragraph in document.Descendants(WordNamespace + "p"))
            {
                // Keeps only the elements whose nearest enclosing paragraph is this one. Text of a
                // nested paragraph is then written once, under that paragraph, and not again for
                // the outer one.
                foreach (var element in paragraph.Descendants().Where(e => e.Ancestors(WordNamespace + "p").First() == paragraph))
                {
                    if (element.Name == WordNamespace + "t")
                        text.Append(element.Value);
                    else if (element.Name == WordNamespace + "tab")
                        text.Append('\t');
                    else if (element.Name == WordNamespace + "br" || element.Name == WordNamespace + "cr")
                        text.Append(newLine);
                }
                // Every paragraph ends with a line break, so the text ends with one too. Example:
                // paragraphs "A" and "B" give "A\r\nB\r\n".
                text.Append(newLine);
            }

            return text.ToString();
        }
    }
}
