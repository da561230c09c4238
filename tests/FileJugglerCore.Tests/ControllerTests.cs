using System;
using System.IO;
using System.Linq;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;
using FileJugglerCore.Variables.Dates;
using FileJugglerCore.Variables.FileContents;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class ControllerTests : TestEnvironment
    {
        private static readonly Guid FileContents = new FileContentsVariable().Id;
        private static readonly Guid ModifiedDate = new ModifiedDateVariable().Id;

        private static Condition ContentsContain(string word)
        {
            return new TextVariableCondition { VariableId = FileContents, SearchText = word };
        }

        [Fact]
        public void RuleMovesMatchingFilesFromWatchedFolder()
        {
            var watch = Directory.CreateDirectory(Path.Combine(Work, "in")).FullName;
            var target = Path.Combine(Work, "out");
            var before = WriteFile("in/before.txt", "invoice 1");
            var other = WriteFile("in/other.txt", "a letter");
            SaveConfiguration(NewRule(watch, ContentsContain("invoice"), new MoveFile { TargetDirectory = Path.Combine(target, "|" + ModifiedDate + "|") }));

            using (new RunningController())
            {
                var day = Path.Combine(target, DateTime.Now.ToString("yyyy-MM-dd"));
                WaitUntil(() => File.Exists(Path.Combine(day, "before.txt")));
                WriteFile("in/during.txt", "invoice 2");
                WaitUntil(() => File.Exists(Path.Combine(day, "during.txt")));
                Assert.False(File.Exists(before));
                Assert.True(File.Exists(other));
                WaitUntil(() => LogDatabase.Execute(false, db => db.GetCollection("log").Count(LiteDB.Query.Contains("_m", "during.txt")) > 0));
            }
        }
    }
}
