/*
 * Sets up the shared process environment and the per-test folders that the core tests run in. A
 * static constructor points the configuration, data and account environment variables at one
 * temporary root. It also puts the stub commands on PATH, and all of this happens before any test
 * touches them. Each test instance then clears the saved configuration and gets a fresh work
 * folder, and helpers write files, build rules, save a configuration and poll for asynchronous
 * results. RunningController runs a Controller on its own dispatcher thread and tears it down in a
 * fixed order. Because every test shares these variables and folders, the assembly turns off
 * parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using FileJugglerCore.Conditions;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileJugglerCore.Tests
{
    /// <summary>
    /// One temporary root for the whole run: the configuration (XDG_CONFIG_HOME), the trash
    /// (XDG_DATA_HOME) and the Evernote stand-in's account live there, and stubs/cmd goes on PATH.
    /// Each test gets an empty configuration folder and a work folder of its own.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Computed once per process; the GUID gives each run its own root, so separate runs do not
        /// share configuration, trash or work folders.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "filejuggler-tests-" + Guid.NewGuid().ToString("N"));

        static TestEnvironment()
        {
            // Set in the static constructor so they are in place before the first test instance is
            // built, and so before code under test reads them.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
            Environment.SetEnvironmentVariable("EVERNOTE_ACCOUNT", Path.Combine(Root, "evernote"));
            var repository = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder until some ancestor holds stubs/cmd, so the
            // lookup does not depend on how deep the build output is.
            while (!Directory.Exists(Path.Combine(repository.FullName, "stubs", "cmd")))
                repository = repository.Parent;
            // Prepended, so commands in stubs/cmd are found before any of the same name elsewhere
            // on PATH.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(repository.FullName, "stubs", "cmd") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        protected TestEnvironment()
        {
            // Both configuration folders are removed so a test never starts with rules saved by an
            // earlier test.
            if (Directory.Exists(Configuration.ConfigurationPath))
                Directory.Delete(Configuration.ConfigurationPath, true);
            if (Directory.Exists(Configuration.ConfigurationPathV2))
                Directory.Delete(Configuration.ConfigurationPathV2, true);
            // A GUID-named folder under Root, so tests never see each other's input files.
            Work = Directory.CreateDirectory(Path.Combine(Root, "work-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>
        /// An empty folder for this test's files.
        /// </summary>
        protected string Work { get; }

        /// <summary>
        /// Creates any missing parent folders first, so relativePath may name subfolders:
        /// "Reports/Q1 summary.txt" makes Work/Reports and returns the full file path.
        /// </summary>
        protected string WriteFile(string relativePath, string content)
        {
            var path = Path.Combine(Work, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        protected static RuleFileInformation FileInformation(string path, params Variable[] userVariables)
        {
            return new RuleFileInformation(path, userVariables);
        }

        /// <summary>
        /// Builds a rule with exactly one watch directory; the actions array is copied into a new
        /// list.
        /// </summary>
        protected static Rule NewRule(string watchFolder, Condition condition, params Actions.Action[] actions)
        {
            var rule = new Rule { Description = "Test rule", Condition = condition, Actions = actions.ToList() };
            rule.WatchDirectories.Add(new WatchDirectory { Path = watchFolder });
            return rule;
        }

        /// <summary>
        /// Writes the given rules through Configuration.Save, so they land in the configuration
        /// folder under the XDG_CONFIG_HOME set above.
        /// </summary>
        protected static void SaveConfiguration(params RuleItem[] ruleItems)
        {
            var configurationData = new ConfigurationData();
            configurationData.Rules.AddRange(ruleItems);
            new Configuration(new VariableEnumerator(), new ConditionEnumerator(), new Actions.ActionEnumerator()).Save(configurationData);
        }

        /// <summary>
        /// Polls every 100 ms and checks the condition before the timeout, so one that is already
        /// true returns at once. Otherwise the test fails with "Timed out waiting" once the given
        /// seconds (20 by default) have passed.
        /// </summary>
        protected static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.Elapsed.TotalSeconds < seconds, "Timed out waiting");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Virtual so derived tests can add their own cleanup; the base class has nothing to
        /// release.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A Controller started as the program starts it: on a thread that then runs the dispatcher
    /// loop.
    /// </summary>
    public sealed class RunningController : IDisposable
    {
        /// <summary>
        /// The thread that owns the dispatcher and the Controller.
        /// </summary>
        private readonly Thread thread;
        /// <summary>
        /// Assigned on the worker thread; Dispose uses it to end that thread's dispatcher loop.
        /// </summary>
        private Dispatcher dispatcher;

        public RunningController()
        {
            // Released by the worker once Start has returned or thrown, so the constructor waits
            // for startup either way.
            using var started = new ManualResetEventSlim();
            Exception startError = null;
            thread = new Thread(() =>
            {
                // Read on the new thread, so this dispatcher and the Controller created next both
                // belong to that thread.
                dispatcher = Dispatcher.CurrentDispatcher;
                Controller = new Controller();
                try
                {
                    Controller.Start();
                }
                catch (Exception e)
                {
                    // Kept for the constructor to rethrow; returning here skips Dispatcher.Run, so
                    // the thread ends.
                    startError = e;
                    return;
                }
                finally
                {
                    // In finally so the waiting constructor is released on success and failure
                    // alike.
                    started.Set();
                }
                // Blocks, processing the dispatcher queue, until Dispose calls InvokeShutdown.
                Dispatcher.Run();
            });
            thread.Start();
            started.Wait();
            // A failed start surfaces as an exception from the constructor, on the caller's
            // thread.
            if (startError != null)
                throw startError;
        }

        public Controller Controller { get; private set; }

        public void Dispose()
        {
            // The loop is shut down and the thread joined before the Controller is disposed, so
            // nothing on that thread still runs when Dispose is called on it.
            dispatcher.InvokeShutdown();
            thread.Join();
            Controller.Dispose();
        }
    }
}
