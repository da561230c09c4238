// Stand-in for the PdfDocument/PdfInfo types of the BitMiracle Docotic.Pdf library (not served
// here): the members the core calls, reading the PDF with the PdfPig package.
using System;
using System.Globalization;
using System.Linq;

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
                CreationDate = ParseDate(information.CreationDate),
                ModifiedDate = ParseDate(information.ModifiedDate)
            };
        }

        public PdfInfo Info { get; }

        /// <summary>
        /// The text of every page, a page per line.
        /// </summary>
        public string GetText()
        {
            return string.Join("\n", document.GetPages().Select(page => page.Text));
        }

        /// <summary>
        /// Reads a PDF date such as "D:20210325143000+01'00'"; the offset, when present, is
        /// dropped.
        /// </summary>
        private static DateTime? ParseDate(string pdfDate)
        {
            if (string.IsNullOrWhiteSpace(pdfDate))
                return null;
            var digits = new string(pdfDate.Replace("D:", "").TakeWhile(char.IsDigit).ToArray());
            var formats = new[] { "yyyyMMddHHmmss", "yyyyMMddHHmm", "yyyyMMddHH", "yyyyMMdd", "yyyyMM", "yyyy" };
            if (DateTime.TryParseExact(digits, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            return null;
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
