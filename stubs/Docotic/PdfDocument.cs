// Stand-in for the PdfDocument/PdfInfo types of the BitMiracle Docotic.Pdf library (not served
// here): the members the core calls, reading the PDF with the PdfPig package.
using System;
using System.Linq;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace BitMiracle.Docotic.Pdf
{
    public sealed class PdfDocument : IDisposable
    {
        private readonly UglyToad.PdfPig.PdfDocument document;

        public PdfDocument(string path)
        {
            document = UglyToad.PdfPig.PdfDocument.Open(path);
            var information = document.Information;
            Info = new PdfInfo
            {
                Title = information.Title,
                Subject = information.Subject,
                Producer = information.Producer,
                Keywords = information.Keywords,
                Creator = information.Creator,
                Author = information.Author,
                CreationDate = information.GetCreatedDateTimeOffset()?.DateTime,
                ModifiedDate = information.GetModifiedDateTimeOffset()?.DateTime
            };
        }

        public PdfInfo Info { get; }

        /// <summary>
        /// The text of every page line by line, pages separated by a line break.
        /// </summary>
        public string GetText()
        {
            return string.Join("\n", document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)));
        }

        public void Dispose()
        {
            document.Dispose();
        }
    }

    public sealed class PdfInfo
    {
        public string Title { get; internal set; }
        public string Subject { get; internal set; }
        public string Producer { get; internal set; }
        public string Keywords { get; internal set; }
        public string Creator { get; internal set; }
        public string Author { get; internal set; }
        public DateTime? CreationDate { get; internal set; }
        public DateTime? ModifiedDate { get; internal set; }
    }
}
