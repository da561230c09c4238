/*
 * Runs the controller against real folders to check behaviour across a whole run. It covers files
 * present at start and files arriving later, and retries after a failed action or a time-based
 * condition. It also covers the note action with and without a saved token, action chains after a
 * move, in-place renames that must not repeat, and rules added while running. Rule and controller
 * state is read back through CachedLiteDbRuleState or LiteDbControllerState after the controller
 * stops.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;
using FileJugglerCore.State.LiteDb.Controller;
using FileJugglerCore.State.LiteDb.Rules;
using FileJugglerCore.Variables.Dates;
using FileJugglerCore.Variables.FileContents;
using FileJugglerCore.Variables.FileNameAndPath;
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
            // The target path embeds the modified-date variable, which expands to yyyy-MM-dd. The
            // files were written just now, so they land in a folder named after today.
            SaveConfiguration(NewRule(watch, ContentsContain("invoice"), new MoveFile { TargetDirectory = Path.Combine(target, "|" + ModifiedDate + "|") }));

            using (new RunningController())
            {
                var day = Path.Combine(target, DateTime.Now.ToString("yyyy-MM-dd"));
                WaitUntil(() => File.Exists(Path.Combine(day, "before.txt")));
                // before.txt existed before start, while during.txt arrives while the controller
                // runs and must still be picked up.
                WriteFile("in/during.txt", "invoice 2");
                WaitUntil(() => File.Exists(Path.Combine(day, "during.txt")));
                Assert.False(File.Exists(before));
                // other.txt does not contain "invoice", so it stays.
                Assert.True(File.Exists(other));
                WaitUntil(() => LogDatabase.Execute(false, db => db.GetCollection("log").Count(LiteDB.Query.Contains("_m", "during.txt")) > 0));
            }
        }
    
        [Fact]
        public void RetriedActionAndRetryAfterAreEvaluatedAgain()
        {
            var retryWatch = Directory.CreateDirectory(Path.Combine(Work, "retry")).FullName;
            var dateWatch = Directory.CreateDirectory(Path.Combine(Work, "date")).FullName;
            // A file sits where the move target folder should be, so every move attempt fails
            // until it is deleted.
            var blocked = WriteFile("out/blocked", "a file where the target folder goes");
            WriteFile("retry/a.txt", "a");
            var young = WriteFile("date/b.txt", "b");
            // At fifty seconds old the file becomes older than a minute about ten seconds later,
            // so only the condition's retry time can get it moved.
            File.SetLastWriteTime(young, DateTime.Now.AddSeconds(-50));
            var olderThanAMinute = new DateVariableCondition { VariableId = ModifiedDate, DateInterval = DateInterval.Minutes, Number = 1 };
            SaveConfiguration(
                NewRule(retryWatch, new AllFiles(), new MoveFile { TargetDirectory = blocked }),
                NewRule(dateWatch, olderThanAMinute, new MoveFile { TargetDirectory = Path.Combine(Work, "old") }));

            using (new RunningController())
            {
                // After two seconds b.txt must not have been moved yet.
                Thread.Sleep(2000);
                Assert.True(File.Exists(young));
                File.Delete(blocked);
                // Once the blocker is gone, the retried move can create the folder. The wait is
                // given 30, a longer limit than the other waits, to cover both retries.
                WaitUntil(() => File.Exists(Path.Combine(blocked, "a.txt")) && File.Exists(Path.Combine(Work, "old", "b.txt")), 30);
            }
        }

        [Fact]
        public void CreateEvernoteUploadsWithTokenAndLogsWithoutOne()
        {
            var watch = Directory.CreateDirectory(Path.Combine(Work, "notes")).FullName;
            // The notebook is a folder whose name serves as NotebookGuid, and each created note
            // appears as a subfolder inside it.
            var notebook = Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "evernote", "Work-" + Guid.NewGuid())).FullName;
            // The tag string has empty entries and spaces, which are dropped and trimmed, leaving
            // scan and bill.
            SaveConfiguration(NewRule(watch, new AllFiles(), new CreateEvernote { NotebookGuid = Path.GetFileName(notebook), Tags = "scan,, bill," }));
            var first = WriteFile("notes/first.txt", "line one");

            using (new RunningController())
            {
                // With no token saved, the action logs that it is not authorized and creates no
                // note.
                WaitUntil(() => LogDatabase.Execute(false, db => db.GetCollection("log").Count(LiteDB.Query.Contains("_m", "not authorized")) > 0));
            }
            Assert.Empty(Directory.GetDirectories(notebook));
            // first.txt is deleted so that the second run handles only second.txt.
            File.Delete(first);

            // The token is saved in controller state, which the next controller run reads.
            using (var state = new LiteDbControllerState())
                state.Evernote.SaveAuthToken("token");
            WriteFile("notes/second.txt", "line two");
            using (new RunningController())
            {
                WaitUntil(() => Directory.GetDirectories(notebook).Length == 1);
            }
            var note = Directory.GetDirectories(notebook).Single();
            Assert.Equal("line two", File.ReadAllText(Path.Combine(note, "second.txt")));
            Assert.Equal(new[] { "scan", "bill" }, File.ReadAllLines(Path.Combine(note, "tags.txt")));
            // The note holds the file text wrapped in a div, alongside a copy of the file and its
            // tags.
            Assert.Contains("<div>line two</div>", File.ReadAllText(Path.Combine(note, "note.enml")));
        }

        [Fact]
        public void ActionsAfterAMoveRunOnTheMovedFileAndItIsRecorded()
        {
            var watch = Directory.CreateDirectory(Path.Combine(Work, "in")).FullName;
            WriteFile("in/a.txt", "a");
            // Rename and copy follow the moved file, so the copy carries the new name.
            var rule = NewRule(watch, new AllFiles(), new MoveFile { TargetDirectory = Path.Combine(Work, "out") }, new RenameFile { To = "renamed" }, new CopyFile { TargetDirectory = Path.Combine(Work, "copies") });
            SaveConfiguration(rule);

            using (new RunningController())
                WaitUntil(() => File.Exists(Path.Combine(Work, "copies", "renamed.txt")));
            Assert.True(File.Exists(Path.Combine(Work, "out", "renamed.txt")));
            // No exception report files were written during the run.
            Assert.Empty(Directory.GetFiles(Configuration.ConfigurationPath, "exception-*"));
            using (var state = new CachedLiteDbRuleState(rule.RuleId))
                Assert.Equal(1, state.ProcessedFileCount());
        }

        [Fact]
        public void FileRenamedInPlaceIsRenamedOnceUntilModified()
        {
            var watch = Directory.CreateDirectory(Path.Combine(Work, "in")).FullName;
            WriteFile("in/a.txt", "a");
            WriteFile("in/b.txt", "b");
            var rule = NewRule(watch, new AllFiles(), new RenameFile { To = "x |" + new FileNameVariable().Id + "|" });
            SaveConfiguration(rule);
            // Lists the watch folder's file names in sorted order, so folder states can be
            // compared.
            string[] Names() => Directory.GetFiles(watch).Select(Path.GetFileName).OrderBy(n => n).ToArray();

            using (new RunningController())
            {
                WaitUntil(() => Names().SequenceEqual(new[] { "x a.txt", "x b.txt" }));
                // The pause gives the controller time to rename again if it treated the renamed
                // files as new ones.
                Thread.Sleep(1500);
            }
            Assert.Equal(new[] { "x a.txt", "x b.txt" }, Names());
            using (var state = new CachedLiteDbRuleState(rule.RuleId))
                Assert.Equal(2, state.ProcessedFileCount());

            using (new RunningController())
            {
                // A fresh run loads the recorded state, so unchanged files are not renamed again.
                Thread.Sleep(1500);
                Assert.Equal(new[] { "x a.txt", "x b.txt" }, Names());
                // Modifying x a.txt makes it eligible again, so it becomes "x x a.txt" while x
                // b.txt stays as it is.
                File.AppendAllText(Path.Combine(watch, "x a.txt"), "changed");
                WaitUntil(() => Names().SequenceEqual(new[] { "x b.txt", "x x a.txt" }));
                Thread.Sleep(1500);
            }
            Assert.Equal(new[] { "x b.txt", "x x a.txt" }, Names());
        }

        [Fact]
        public void AddedRuleIsSavedAndRun()
        {
            var watch = Directory.CreateDirectory(Path.Combine(Work, "in")).FullName;
            // The saved configuration starts with one rule that watches another folder.
            SaveConfiguration(NewRule(Path.Combine(Work, "elsewhere"), new AllFiles()));
            WriteFile("in/a.txt", "a");

            using (var running = new RunningController())
            {
                // A rule added to RuleItems while running both runs on the in folder and is saved.
                // That is why loading afterwards finds two rules.
                running.Controller.RuleItems.Add(NewRule(watch, new AllFiles(), new RenameFile { To = "renamed" }));
                WaitUntil(() => File.Exists(Path.Combine(watch, "renamed.txt")));
            }
            var saved = new Configuration(new Variables.VariableEnumerator(), new ConditionEnumerator(), new ActionEnumerator()).Load();
            Assert.Equal(2, saved.Rules.Count);
            Assert.IsType<RenameFile>(((Rule)saved.Rules[1]).Actions.Single());
        }
    }
}
