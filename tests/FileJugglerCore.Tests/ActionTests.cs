/*
 * Drives each action type end to end: a test writes files into a work folder, saves a one-rule
 * configuration, starts a controller and blocks until a filesystem or log predicate holds, then
 * checks the result. Run wraps that save, start and wait cycle. Several Run calls in one test
 * therefore act in sequence on the same watch folder, each with its own rule. Outcomes that leave
 * no file behind, such as skipped targets, command output or refusals, are detected through
 * Logged, which searches the log database for a message fragment.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.Log;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables.FileNameAndPath;
using Xunit;

namespace FileJugglerCore.Tests
{
    /// <summary>
    /// Each action in a rule run by the Controller on a watched folder.
    /// </summary>
    public class ActionTests : TestEnvironment
    {
        /// <summary>
        /// Id of the file-name variable. It is both the variable a name condition tests and,
        /// wrapped in pipes, a placeholder inside action templates.
        /// </summary>
        private static readonly Guid FileName = new FileNameVariable().Id;

        private string Watch => Path.Combine(Work, "watch");

        /// <summary>
        /// Matches a file whose name equals the given text. The tests pass names without the
        /// extension, so "f" selects f.txt.
        /// </summary>
        private static Condition NameIs(string name)
        {
            return new TextVariableCondition { VariableId = FileName, ExpressionType = TextSearchExpressionType.Is, SearchText = name };
        }

        /// <summary>
        /// Runs a rule watching Watch (and its subfolders when asked) until done is true.
        /// </summary>
        private void Run(Condition condition, Actions.Action action, Func<bool> done, bool subfolders = false)
        {
            var rule = NewRule(Watch, condition, action);
            // The rule has a single watch directory, since Single would throw otherwise. Subfolder
            // watching stays off unless asked, so files below Watch are not seen.
            rule.WatchDirectories.Single().WatchSubDirs = subfolders;
            SaveConfiguration(rule);
            // The controller runs only inside this using block. By the time Run returns the
            // predicate has held, and the next Run starts with the configuration it has just
            // saved.
            using (new RunningController())
                WaitUntil(done);
        }

        private static bool Logged(string text)
        {
            // Counts records in the log collection whose _m field contains the text; one match is
            // enough.
            return LogDatabase.Execute(false, db => db.GetCollection("log").Count(LiteDB.Query.Contains("_m", text)) > 0);
        }

        [Fact]
        public void MoveKeepsSubfoldersAndHandlesExistingTargets()
        {
            // All three targets already exist with "old" contents, so each run tests a different
            // TargetFileExists setting against an occupied path.
            var target = Path.Combine(Work, "target");
            WriteFile("watch/a/b/f.txt", "new");
            WriteFile("watch/a/b/g.txt", "new");
            WriteFile("watch/a/b/h.txt", "new");
            WriteFile("target/a/b/f.txt", "old");
            WriteFile("target/a/b/g.txt", "old");
            WriteFile("target/a/b/h.txt", "old");

            // With TargetFileExists left unset, the existing f.txt is kept and the moved file gets
            // a _2 suffix, so the wait is on f_2.txt. MaintainSubfolderStructure recreates a/b
            // under the target.
            Run(NameIs("f"), new MoveFile { TargetDirectory = target, MaintainSubfolderStructure = true }, () => File.Exists(Path.Combine(target, "a", "b", "f_2.txt")), true);
            // Overwrite replaces the target g.txt. The target name does not change, so the wait is
            // on the source vanishing instead.
            Run(NameIs("g"), new MoveFile { TargetDirectory = target, MaintainSubfolderStructure = true, TargetFileExists = TargetFileExistsHandling.Overwrite }, () => !File.Exists(Path.Combine(Watch, "a", "b", "g.txt")), true);
            // Skip leaves both files in place, so only the log message shows that the rule ran.
            Run(NameIs("h"), new MoveFile { TargetDirectory = target, MaintainSubfolderStructure = true, TargetFileExists = TargetFileExistsHandling.Skip }, () => Logged("Skipping file"), true);

            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a", "b", "f.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a", "b", "g.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a", "b", "h.txt")));
            Assert.True(File.Exists(Path.Combine(Watch, "a", "b", "h.txt")));
        }

        [Fact]
        public void CopyFollowsTargetFile()
        {
            var source = WriteFile("watch/a/report.txt", "text");
            var target = Path.Combine(Work, "copies");
            // FollowTargetFile makes later actions in the rule act on the copy rather than the
            // original. That is why the rename shows up under copies/a.
            var copy = new CopyFile { TargetDirectory = target, MaintainSubfolderStructure = true, FollowTargetFile = true };
            var rule = NewRule(Watch, NameIs("report"), copy, new RenameFile { To = "renamed" });
            rule.WatchDirectories.Single().WatchSubDirs = true;
            SaveConfiguration(rule);
            using (new RunningController())
                WaitUntil(() => File.Exists(Path.Combine(target, "a", "renamed.txt")));
            // The original is still at its first path, so the rename touched only the copy.
            Assert.True(File.Exists(source));
        }

        [Fact]
        public void RenameWithVariablesAndChangeExtension()
        {
            WriteFile("watch/notes.txt", "x");
            // The template inserts the file name and the extension variable, which includes the
            // dot. The extension is then kept, so notes.txt becomes "notes (.txt).txt".
            Run(NameIs("notes"), new RenameFile { To = "|" + FileName + "| (|" + new FileExtensionVariable().Id + "|)" }, () => File.Exists(Path.Combine(Watch, "notes (.txt).txt")));
            // The second rule matches the name produced by the first run and replaces only the
            // final extension.
            Run(NameIs("notes (.txt)"), new ChangeExtension { Extension = ".md" }, () => File.Exists(Path.Combine(Watch, "notes (.txt).md")));
        }

        [Fact]
        public void SortInFoldersByTypeMonthAndDay()
        {
            // All files get the same fixed modification time, so the month and day folder names
            // are predictable.
            var modified = new DateTime(2021, 3, 5);
            File.SetLastWriteTime(WriteFile("watch/song.mp3", "x"), modified);
            File.SetLastWriteTime(WriteFile("watch/memo.txt", "x"), modified);
            File.SetLastWriteTime(WriteFile("watch/photo.jpg", "x"), modified);
            var sorted = Path.Combine(Work, "sorted");
            // The ByMonth folder name is the year plus the month name from the current culture, so
            // this expected name follows the machine's language.
            var month = "2021 " + System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(3);

            // ByFileType places the mp3 in an Audio folder under the target.
            Run(NameIs("song"), new SortInFolders { TargetDirectory = sorted, SortType = SortType.ByFileType }, () => File.Exists(Path.Combine(sorted, "Audio", "song.mp3")));
            Run(NameIs("memo"), new SortInFolders { TargetDirectory = sorted, SortType = SortType.ByMonth }, () => File.Exists(Path.Combine(sorted, month, "memo.txt")));
            // A second photo in a subfolder, written after the earlier runs, checks how ByDay
            // places files below the watch root.
            File.SetLastWriteTime(WriteFile("watch/sub/photo.jpg", "x"), modified);
            // Without a TargetDirectory, ByDay creates the day folder next to each file. The two
            // photos therefore end up in separate day folders, one in Watch and one in sub.
            Run(NameIs("photo"), new SortInFolders { SortType = SortType.ByDay }, () => File.Exists(Path.Combine(Watch, "2021 3 5", "photo.jpg")) && File.Exists(Path.Combine(Watch, "sub", "2021 3 5", "photo.jpg")), true);
        }

        [Fact]
        public void ExtractZipIntoItsFolder()
        {
            // The watch folder must exist before the archive is created in it. The zip holds one
            // entry inside a nested folder.
            Directory.CreateDirectory(Watch);
            using (var archive = ZipFile.Open(Path.Combine(Watch, "bundle.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("inner/readme.txt").Open()))
                writer.Write("inside");
            // Extract unpacks into a folder named after the archive, beside it, and keeps the
            // entry's inner path.
            Run(NameIs("bundle"), new Extract(), () => File.Exists(Path.Combine(Watch, "bundle", "inner", "readme.txt")));
            Assert.Equal("inside", File.ReadAllText(Path.Combine(Watch, "bundle", "inner", "readme.txt")));
        }

        [Fact]
        public void AddToZipKeepsSubfoldersAndRenamesRepeatedNames()
        {
            var zip = Path.Combine(Work, "archive", "files.zip");
            WriteFile("watch/a/doc.txt", "first");
            // The first run creates the zip, along with its parent folder. The entry is stored
            // under the file's subfolder path a/.
            Run(NameIs("doc"), new AddToZip { TargetZipFile = zip, MaintainSubfolderStructure = true }, () => File.Exists(zip), true);
            // New contents give the file a new modification time, so the next rule picks it up
            // again.
            File.WriteAllText(Path.Combine(Watch, "a", "doc.txt"), "second");
            // The second add finds a/doc.txt already in the archive and stores the new file as
            // a/doc_2.txt.
            Run(NameIs("doc"), new AddToZip { TargetZipFile = zip, MaintainSubfolderStructure = true }, () => Logged("Added file to zip file"), true);

            using var archive = ZipFile.OpenRead(zip);
            Assert.Equal(new[] { "a/doc.txt", "a/doc_2.txt" }, archive.Entries.Select(e => e.FullName).OrderBy(n => n));

            // A relative TargetZipFile is refused, and the refusal is logged.
            Run(NameIs("doc"), new AddToZip { TargetZipFile = "relative.zip" }, () => Logged("must be a full path"), true);
        }

        [Fact]
        public void DeleteAndRecycleRemoveEmptiedSubfoldersButNotTheWatchFolder()
        {
            // old.log is the only file in sub, so deleting it empties that folder.
            WriteFile("watch/sub/old.log", "x");
            WriteFile("watch/bin.txt", "x");
            // RemoveEmptyFolder removes the emptied sub folder, which is what the wait checks.
            Run(NameIs("old"), new DeleteFile { RemoveEmptyFolder = true }, () => !Directory.Exists(Path.Combine(Watch, "sub")), true);
            Run(NameIs("bin"), new SendToRecycleBin { RemoveEmptyFolder = true }, () => !File.Exists(Path.Combine(Watch, "bin.txt")));

            // The watch folder itself survives, even though the recycle run left it empty.
            Assert.True(Directory.Exists(Watch));
            // The recycled file goes to a trash folder under Root. Its contents land in files, and
            // info holds a .trashinfo record whose Path line gives the original location.
            var trash = Path.Combine(Root, "data", "Trash");
            Assert.Equal("x", File.ReadAllText(Path.Combine(trash, "files", "bin.txt")));
            Assert.Contains("Path=" + Path.Combine(Watch, "bin.txt"), File.ReadAllText(Path.Combine(trash, "info", "bin.txt.trashinfo")));
        }

        [Fact]
        public void RunCommandLogsOutputAndExitCode()
        {
            WriteFile("watch/input.txt", "x");
            // The command template receives the file name, and the command's standard output
            // appears in the log.
            Run(NameIs("input"), new RunCommand { Command = "echo handled |" + FileName + "|" }, () => Logged("handled input"));
            WriteFile("watch/fail.txt", "x");
            // A nonzero exit code is logged with its value.
            Run(NameIs("fail"), new RunCommand { Command = "exit 3" }, () => Logged("Command exited with exit code 3"));
            WriteFile("watch/Tom & Jerry.txt", "x");
            // The name contains an ampersand. The logged command shows it substituted verbatim
            // inside one quoted command string.
            Run(NameIs("Tom & Jerry"), new RunCommand { Command = "echo handled |" + FileName + "|" }, () => Logged("Ran command: \"echo handled Tom & Jerry\""));

            // PATH is process-wide, so it is saved here and restored in finally. While it points
            // at a missing folder the command cannot be started, and that failure is logged.
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", "/nowhere");
            try
            {
                WriteFile("watch/nocmd.txt", "x");
                Run(NameIs("nocmd"), new RunCommand { Command = "exit 0" }, () => Logged("Could not start command"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void NotifyAndWriteMessageToLog()
        {
            // Console output is captured in a StringWriter. The synchronized wrapper lets the
            // controller write to it while the test reads it.
            var console = new StringWriter();
            var original = Console.Out;
            Console.SetOut(TextWriter.Synchronized(console));
            try
            {
                WriteFile("watch/news.txt", "x");
                // NotifyMe prints a line starting with [Notification] and the rule name, followed
                // by the message with the file name filled in.
                Run(NameIs("news"), new NotifyMe { Message = "Arrived: |" + FileName + "|" }, () => console.ToString().Contains("[Notification] Test rule: Arrived: news"));
                // A new rule matches the same file again, and WriteMessageToLog stores the
                // expanded message in the log.
                Run(NameIs("news"), new WriteMessageToLog { Message = "Seen |" + FileName + "|" }, () => Logged("Seen news"));
            }
            finally
            {
                // Restoring Console.Out keeps later output away from this writer.
                Console.SetOut(original);
            }
        }

        [Fact]
        public void FileInConfigurationFolderIsRefusedAsUnsafe()
        {
            // A rule that watches the configuration folder itself is refused with an
            // unsafe-directory log message, and the file is left in place.
            var unsafeFile = Path.Combine(Configuration.ConfigurationPath, "keep.txt");
            Directory.CreateDirectory(Configuration.ConfigurationPath);
            File.WriteAllText(unsafeFile, "x");
            var rule = NewRule(Configuration.ConfigurationPath, NameIs("keep"), new DeleteFile());
            SaveConfiguration(rule);
            using (new RunningController())
                WaitUntil(() => Logged("Directory is marked unsafe"));
            Assert.True(File.Exists(unsafeFile));
        }
    }
}
