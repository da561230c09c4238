/*
 * Writes small real PDF, Word, MP3 and GIF files with known properties and text, for the variable
 * tests to read back. Each method writes to the path it is given and returns that same path.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace FileJugglerCore.Tests
{
    /// <summary>
    /// Real files of the kinds the variables read, made for the tests.
    /// </summary>
    public static class TestFiles
    {
        /// <summary>
        /// Lines are drawn in 12 pt Helvetica, each 20 points below the previous one starting at y
        /// = 700; the second line, for example, sits at y = 680.
        /// </summary>
        public static string Pdf(string path, string title, string author, params string[] lines)
        {
            var builder = new PdfDocumentBuilder();
            builder.DocumentInformation.Title = title;
            builder.DocumentInformation.Author = author;
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            var page = builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4);
            for (var i = 0; i < lines.Length; i++)
            {
                page.AddText(lines[i], 12, new PdfPoint(25, 700 - 20 * i), font);
            }
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>
        /// Builds an archive holding only word/document.xml, with one paragraph and a single run
        /// per string. The strings are inserted as they are, without XML escaping.
        /// </summary>
        public static string Docx(string path, params string[] paragraphs)
        {
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("word/document.xml").Open(), Encoding.UTF8))
            {
                writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                    + string.Concat(paragraphs.Select(p => "<w:p><w:r><w:t>" + p + "</w:t></w:r></w:p>"))
                    + "</w:body></w:document>");
            }
            return path;
        }

        /// <summary>
        /// Silent MPEG-1 layer III frames (128 kbit/s, 44.1 kHz) with an ID3v2 title.
        /// </summary>
        public static string Mp3(string path, string title)
        {
            // Twenty copies of this 417-byte frame make an 8340-byte body; only the first three
            // bytes of each frame are set.
            var frame = new byte[417];
            frame[0] = 0xFF;
            frame[1] = 0xFB;
            frame[2] = 0x90;
            File.WriteAllBytes(path, Enumerable.Repeat(frame, 20).SelectMany(f => f).ToArray());
            // TagLib reopens the file just written and saves the title into it.
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Save();
            }
            return path;
        }

        /// <summary>
        /// A GIF of the given size whose one image is a single colour.
        /// </summary>
        public static string Gif(string path, ushort width, ushort height)
        {
            // BinaryWriter writes width and height as little-endian 16-bit values, once in the
            // header and again for the image.
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("GIF89a"));
                writer.Write(width);
                writer.Write(height);
                writer.Write(new byte[] { 0x80, 0, 0, 0, 0, 0, 255, 255, 255, 0x2C, 0, 0, 0, 0 });
                writer.Write(width);
                writer.Write(height);
                writer.Write(new byte[] { 0, 2, 2, 0x4C, 0x01, 0, 0x3B });
            }
            return path;
        }
    }
}
