/*
 * Checks that each kind of variable yields the expected text for files built in the test's work
 * folder. The kinds covered are names and paths, dates and custom date formats, audio, image and
 * PDF properties, and file contents found by regex, pattern, word list, dictionary or date. Every
 * lookup goes through RuleFileInformation. Any user-defined variable is passed in so it can be
 * found by its Id. A variable with no content for a file is reported as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileJugglerCore.FileContentReading;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.Audio;
using FileJugglerCore.Variables.CustomDateAndTime;
using FileJugglerCore.Variables.Dates;
using FileJugglerCore.Variables.FileContents;
using FileJugglerCore.Variables.FileNameAndPath;
using FileJugglerCore.Variables.Image;
using FileJugglerCore.Variables.PDF;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class VariableTests : TestEnvironment
    {
        /// <summary>
        /// Looks the variable up by Id in a fresh RuleFileInformation. User-defined variables with
        /// new Ids must also be given in userVariables, which is why callers pass them twice.
        /// Returns null rather than content when HasContent is false.
        /// </summary>
        private static string Content(string path, Variable variable, params Variable[] userVariables)
        {
            var variableWithContent = FileInformation(path, userVariables).GetVariableWithContent(variable.Id);
            return variableWithContent.HasContent ? variableWithContent.Content : null;
        }

        [Fact]
        public void NameAndPathVariables()
        {
            var path = WriteFile("Reports/Q1 summary.txt", "12345");
            var folder = Path.GetDirectoryName(path);
            Assert.Equal("Q1 summary", Content(path, new FileNameVariable()));
            Assert.Equal("Q1 summary.txt", Content(path, new FileNameWithExtensionVariable()));
            Assert.Equal(".txt", Content(path, new FileExtensionVariable()));
            Assert.Equal(path, Content(path, new FilePathVariable()));
            Assert.Equal(folder, Content(path, new FolderPathVariable()));
            Assert.Equal("Reports", Content(path, new FolderNameVariable()));
            // Size is the byte count of the written text: five ASCII characters give "5".
            Assert.Equal("5", Content(path, new FileSizeVariable()));
            Assert.Equal("Document", Content(path, new FileTypeVariable()));
            // An Id matching no known or passed variable throws rather than returning empty
            // content.
            Assert.Throws<KeyNotFoundException>(() => FileInformation(path).GetVariableWithContent(Guid.NewGuid()));
        }

        [Fact]
        public void DateVariablesAndCustomFormat()
        {
            var path = WriteFile("dated.txt", "x");
            File.SetCreationTime(path, new DateTime(2019, 1, 2));
            File.SetLastWriteTime(path, new DateTime(2020, 5, 6, 7, 8, 9));
            File.SetLastAccessTime(path, new DateTime(2021, 3, 4));
            Assert.Equal("2020-05-06", Content(path, new ModifiedDateVariable()));
            Assert.Equal("2021-03-04", Content(path, new AccessedDateVariable()));
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Content(path, new CurrentDateVariable()));
            // The created date is compared with what the file system reports back, not with the
            // value set above.
            Assert.Equal(File.GetCreationTime(path).ToString("yyyy-MM-dd"), Content(path, new CreatedDateVariable()));

            // Format parts are joined in order: modified time 2020-05-06 07:08:09 gives "2020",
            // "_", "05", " ", "07", so "2020_05 07".
            var custom = new ModifiedCustomDateVariable { Id = Guid.NewGuid(), FormatPattern = new List<string> { "yyyy", "_", "MM", " ", "HH" } };
            Assert.Equal("2020_05 07", Content(path, custom, custom));
        }

        [Fact]
        public void AudioImageAndPdfProperties()
        {
            var song = TestFiles.Mp3(Path.Combine(Work, "song.mp3"), "Morning");
            Assert.Equal("Morning", Content(song, new TitleAudioVariable()));

            var image = TestFiles.Gif(Path.Combine(Work, "picture.gif"), 4000, 3000);
            Assert.Equal("4000", Content(image, new WidthImageVariable()));
            Assert.Equal("3000", Content(image, new HeightImageVariable()));
            // 4000 × 3000 = 12,000,000 pixels, reported as "12" megapixels.
            Assert.Equal("12", Content(image, new MegaPixelsImageVariable()));

            var pdf = TestFiles.Pdf(Path.Combine(Work, "paper.pdf"), "Annual report", "Ada", "text");
            Assert.Equal("Annual report", Content(pdf, new PdfTitleVariable()));
            Assert.Equal("Ada", Content(pdf, new PdfAuthorVariable()));
            // A property the file type lacks yields no content, so Content returns null.
            Assert.Null(Content(song, new PdfTitleVariable()));

            // One variable read for one file, then for another that has no such property.
            var title = new TitleAudioVariable();
            // The same instance is reused, and HasContent must end false, so the title read from
            // the first file is not kept.
            title.GetContent(FileInformation(song));
            title.GetContent(FileInformation(pdf));
            Assert.False(title.HasContent);
            var pdfTitle = new PdfTitleVariable();
            pdfTitle.GetContent(FileInformation(pdf));
            pdfTitle.GetContent(FileInformation(song));
            Assert.False(pdfTitle.HasContent);
        }

        [Fact]
        public void FileContentsOfTextPdfAndWordFiles()
        {
            var contents = new FileContentsVariable();
            Assert.Equal("plain text", Content(WriteFile("a.txt", "plain text"), contents));
            var pdf = TestFiles.Pdf(Path.Combine(Work, "a.pdf"), "t", "a", "Customer: Globex", "Total: 12");
            // Only checks that the second line appears somewhere in the extracted text.
            Assert.Contains("Total: 12", Content(pdf, contents));
            var customer = new FileContentsRegexVariable { Id = Guid.NewGuid(), RegularExpression = @"Customer: (\w+)", CaptureGroupUsage = RegexCaptureGroupUsage.UseFirstCaptureGroup };
            // UseFirstCaptureGroup returns what (\w+) captured, so "Globex" rather than "Customer:
            // Globex".
            Assert.Equal("Globex", Content(pdf, customer, customer));
            var docx = TestFiles.Docx(Path.Combine(Work, "a.docx"), "First paragraph", "Second");
            // Through the variable every paragraph, the last included, ends in "\r\n";
            // ExtractWordDocumentText(true) gives "\n" endings instead.
            Assert.Equal("First paragraph\r\nSecond\r\n", Content(docx, contents));
            Assert.Equal("First paragraph\nSecond\n", new DocxContentReader(new FileInfo(docx)).ExtractWordDocumentText(true));
            // A GIF yields no readable text, so the contents variable has no content.
            Assert.Null(Content(TestFiles.Gif(Path.Combine(Work, "a.gif"), 1, 1), contents));
        }

        [Fact]
        public void FileContentsSearchVariables()
        {
            // One text holding a match for each search variable defined below.
            var path = WriteFile("bill.txt", "Bill from acme: order 123-45, INV-9876, paid on 25/03/2021. I like Banana split.");
            var regex = new FileContentsRegexVariable { Id = Guid.NewGuid(), RegularExpression = @"INV-(\d+)", CaptureGroupUsage = RegexCaptureGroupUsage.UseFirstCaptureGroup };
            // "order" must come before the match, and the Match parts in sequence form
            // \d{3}-\d{2}, found as "123-45".
            var pattern = new FileContentsPatternVariable { Id = Guid.NewGuid(), BeforeMatch = { "order" }, Match = { @"\d{3}", "-", @"\d{2}" } };
            var words = new FileContentsWordlistVariable { Id = Guid.NewGuid(), Words = { "apple", "banana" } };
            var dictionary = new FileContentsDictionaryVariable { Id = Guid.NewGuid(), Dictionary = { new VariableDictionaryItem { Find = "acme", Return = "ACME Corp" } } };
            var date = new FileContentsDateVariable { Id = Guid.NewGuid() };

            Assert.Equal("9876", Content(path, regex, regex));
            Assert.Equal("123-45", Content(path, pattern, pattern));
            // "banana" matches "Banana" in the text, and the result keeps the file's
            // capitalisation.
            Assert.Equal("Banana", Content(path, words, words));
            // Finding "acme" returns the dictionary's Return value, not the matched text.
            Assert.Equal("ACME Corp", Content(path, dictionary, dictionary));
            // 25/03/2021 is read day first and reported as yyyy-MM-dd.
            Assert.Equal("2021-03-25", Content(path, date, date));
            // Casting to IDateVariable exposes the parsed DateTime behind the formatted text.
            Assert.Equal(new DateTime(2021, 3, 25), ((IDateVariable)FileInformation(path, date).GetVariableWithContent(date.Id)).Date);
            // ExtractFromText parses a string directly: two-digit year 99 becomes 1999, while 21
            // after a month name becomes 2021.
            date.ExtractFromText("paid 25/03/99");
            Assert.Equal(new DateTime(1999, 3, 25), date.Date);
            date.ExtractFromText("due 5 March 21");
            Assert.Equal(new DateTime(2021, 3, 5), date.Date);

            // The pattern occurs nowhere in the text, so the variable has no content and Content
            // returns null.
            var missing = new FileContentsRegexVariable { Id = Guid.NewGuid(), RegularExpression = "nowhere" };
            Assert.Null(Content(path, missing, missing));
        }
    }
}
