/*
 * Evaluates conditions directly against file information built from a written file, with no
 * controller running. It covers list conditions, text matching on variables, date comparisons with
 * their retry time, and size and type checks. Evaluate returns only the boolean, while the date
 * test reads the full result to see RetryAfter. A logger with no sinks is shared by every call.
 */
using System;
using System.IO;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Log;
using FileJugglerCore.Variables;
using FileJugglerCore.Variables.Dates;
using FileJugglerCore.Variables.FileContents;
using FileJugglerCore.Variables.FileNameAndPath;
using Serilog;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class ConditionTests : TestEnvironment
    {
        private static readonly IFileJugglerLogger Logger = new FileJugglerLogger(new LoggerConfiguration().CreateLogger());
        private static readonly Guid FileName = new FileNameVariable().Id;

        private static bool Evaluate(Condition condition, string path, params Variable[] userVariables)
        {
            // User variables are passed into FileInformation so that conditions can look up
            // variables beyond the built-in ones, such as the word list below.
            return condition.Evaluate(FileInformation(path, userVariables), Logger).Result;
        }

        private static TextVariableCondition NameCondition(TextSearchExpressionType expression, string text)
        {
            return new TextVariableCondition { VariableId = FileName, ExpressionType = expression, SearchText = text };
        }

        [Fact]
        public void AllAndAnyLists()
        {
            var path = WriteFile("report.txt", "x");
            var isReport = NameCondition(TextSearchExpressionType.Is, "REPORT");
            var isOther = NameCondition(TextSearchExpressionType.Is, "other");
            // Is ignores case, so "REPORT" matches report.txt, and AllFiles holds for any file.
            Assert.True(Evaluate(new ConditionListAll { Conditions = { new AllFiles(), isReport } }, path));
            Assert.False(Evaluate(new ConditionListAll { Conditions = { isReport, isOther } }, path));
            Assert.True(Evaluate(new ConditionListAny { Conditions = { isOther, isReport } }, path));
            Assert.False(Evaluate(new ConditionListAny { Conditions = { isOther } }, path));
        }

        [Fact]
        public void TextSearchInTextAndVariables()
        {
            var path = WriteFile("Annual report 2020.txt", "x");
            Assert.True(Evaluate(NameCondition(TextSearchExpressionType.Contains, "report"), path));
            // The asterisk acts as a wildcard between the words.
            Assert.True(Evaluate(NameCondition(TextSearchExpressionType.Contains, "annual * 2020"), path));
            Assert.False(Evaluate(NameCondition(TextSearchExpressionType.DoesNotContain, "report"), path));
            // Is also ignores surrounding spaces.
            Assert.True(Evaluate(NameCondition(TextSearchExpressionType.Is, " annual report 2020 "), path));
            // IsNot compares the whole name, so a name that merely starts with "annual" still
            // counts as not equal.
            Assert.True(Evaluate(NameCondition(TextSearchExpressionType.IsNot, "annual"), path));
            // IsNothing is false for a non-empty name, but for an empty file the contents variable
            // counts as nothing.
            Assert.False(Evaluate(NameCondition(TextSearchExpressionType.IsNothing, null), path));
            var empty = new FileContentsVariable().Id;
            Assert.True(Evaluate(new TextVariableCondition { VariableId = empty, ExpressionType = TextSearchExpressionType.IsNothing }, WriteFile("empty.txt", "")));

            // This word-list variable has a fresh id, so it can only be found because it is passed
            // in as a user variable.
            var words = new FileContentsWordlistVariable { Id = Guid.NewGuid(), Words = { "budget", "report" } };
            // Left at its default expression type, the condition holds because the name contains
            // "report".
            var byWordList = new TextVariableCondition { VariableId = FileName, SearchType = TextSearchType.Variable, SearchVariableId = words.Id };
            Assert.True(Evaluate(byWordList, path, words));
            // With Is, the whole name would have to equal a list word, so the condition fails.
            byWordList.ExpressionType = TextSearchExpressionType.Is;
            Assert.False(Evaluate(byWordList, path, words));

            var other = WriteFile("Annual report 2020.md", "x");
            // The search text is another variable of the same file. "Annual report 2020" does not
            // contain "Annual report 2020.md", so DoesNotContain holds.
            var byName = new TextVariableCondition { VariableId = FileName, SearchType = TextSearchType.Variable, SearchVariableId = new FileNameWithExtensionVariable().Id, ExpressionType = TextSearchExpressionType.DoesNotContain };
            Assert.True(Evaluate(byName, other));
        }

        [Fact]
        public void DateOlderAndNewerWithRetryAfter()
        {
            var path = WriteFile("dated.txt", "x");
            // The file was modified thirty minutes ago, so older-than-one-hour is false.
            var modified = DateTime.Now.AddMinutes(-30);
            File.SetLastWriteTime(path, modified);
            var olderThanAnHour = new DateVariableCondition { VariableId = new ModifiedDateVariable().Id, DateInterval = DateInterval.Hours, Number = 1 };

            var result = olderThanAnHour.Evaluate(FileInformation(path), Logger);
            Assert.False(result.Result);
            // RetryAfter is when the condition can first become true: the modified time plus one
            // hour and one second, about half an hour from now.
            Assert.Equal(modified.AddHours(1).AddSeconds(1), result.RetryAfter.Value, TimeSpan.FromMilliseconds(1));

            // Twenty minutes is less than the thirty-minute age, so the condition now holds.
            olderThanAnHour.Number = 20;
            olderThanAnHour.DateInterval = DateInterval.Minutes;
            Assert.True(Evaluate(olderThanAnHour, path));
            // Comparing against a fixed date long past needs no later check, so RetryAfter stays
            // null.
            var newer = new DateVariableCondition { VariableId = new ModifiedDateVariable().Id, Comparison = Comparison.NewerThan, DateInterval = DateInterval.DateTime, Date = new DateTime(2000, 1, 1) };
            result = newer.Evaluate(FileInformation(path), Logger);
            Assert.True(result.Result);
            Assert.Null(result.RetryAfter);
        }

        [Fact]
        public void SizeAndType()
        {
            // 2048 'x' characters give a 2048-byte file.
            var path = WriteFile("photo.jpg", new string('x', 2048));
            var size = new FileSizeVariable().Id;
            // 2048 bytes is larger than 1 KB.
            Assert.True(Evaluate(new FileSizeVariableCondition { VariableId = size, ExpressionType = FileSizeExpression.LargerThan, Size = 1, Unit = FileSizeUnit.KiloBytes }, path));
            // Smaller than 2048 bytes is false, because an equal size is not smaller.
            Assert.False(Evaluate(new FileSizeVariableCondition { VariableId = size, ExpressionType = FileSizeExpression.SmallerThan, Size = 2048, Unit = FileSizeUnit.Bytes }, path));
            // 2048 bytes is smaller than 1 MB.
            Assert.True(Evaluate(new FileSizeVariableCondition { VariableId = size, ExpressionType = FileSizeExpression.SmallerThan, Size = 1, Unit = FileSizeUnit.MegaBytes }, path));

            var type = new FileTypeVariable().Id;
            // The jpg extension makes the file an image, so IsNot Image is false.
            Assert.True(Evaluate(new FileTypeVariableCondition { VariableId = type, FileTypeSelected = FileTypes.Image }, path));
            Assert.False(Evaluate(new FileTypeVariableCondition { VariableId = type, FileTypeSelected = FileTypes.Image, FileTypeExpression = FileTypeExpressions.IsNot }, path));
        }
    }
}
