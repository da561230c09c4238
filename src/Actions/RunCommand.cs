/*
 * Runs the configured command through cmd.exe for the rule's file and succeeds only when the
 * command exits with code 0. Variable content is passed in environment variables rather than
 * written into the command line. A second copy of the command, with the content inserted, is used
 * only for the log and status text. The process is kept in a field so that two reader threads can
 * log its standard output and error line by line while the calling thread waits for it to exit.
 */
using FileJugglerCore.Attributes;
using FileJugglerCore.RuleExecution;
using FileJugglerCore.Variables;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace FileJugglerCore.Actions
{
    [ClassName("Run command")]
    [ClassGroupName("3")]
    [ClassOrder(8)]
    public class RunCommand : Action, IUsesVariables
    {
        /// <summary>
        /// Shared with the reader threads and set anew on each run.
        /// </summary>
        private Process process;
        private string command;

        public string Command { get => command; set => command = value; }

        protected override ActionStatus RunInternal()
        {
            // Used only for logging and the status text; the command that actually runs is built
            // from command below.
            var workingCommand = VariableHandler.InsertVariableContent(command, FileInformation);
            Logger.Debug("Running command: {command}", workingCommand);
            SourceRule.Status.BeginAction("Running command: " + workingCommand);

            // The variables' content reaches the command through environment variables, read with
            // delayed expansion (!name!) after the command line is parsed, so a file name can't
            // add commands to it. A command without variables runs without delayed expansion, so
            // its own '!' stay.
            var processStartInfo = new ProcessStartInfo("cmd.exe");
            var shellCommand = command;
            foreach (var variableId in VariableHandler.ParseVariablesInString(command))
            {
                // One environment variable per variable id, named from the id; null content is
                // passed as an empty string.
                var name = "FILEJUGGLER_" + variableId.ToString("N");
                processStartInfo.EnvironmentVariables[name] = FileInformation.GetVariableWithContent(variableId).Content ?? "";
                // The placeholder |id| in the command is replaced by the !name! reference that cmd
                // expands.
                shellCommand = shellCommand.Replace("|" + variableId + "|", "!" + name + "!");
            }
            // The whole command is wrapped in quotes after /C, and /V:ON is added only when some
            // placeholder was replaced.
            processStartInfo.Arguments = (shellCommand == command ? " /C \"" : " /V:ON /C \"") + shellCommand + "\"";
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            // Redirecting the streams requires UseShellExecute to be false, which is set above.
            processStartInfo.RedirectStandardInput = true;

            process = new Process();
            process.StartInfo = processStartInfo;

            bool success;
            try
            {
                // A start that throws is logged and handled like an unsuccessful start, ending in
                // Fail.
                success = process.Start();
            }
            catch (Exception e)
            {
                Logger.Error(e, "Could not start command: {command}", workingCommand);
                success = false;
            }

            if (success)
            {
                // Output and error are drained on separate threads, so neither pipe can fill up
                // and stall the command while the other one is being read.
                var readOutput = new Thread(ReadStandardOutput);
                var readError = new Thread(ReadStandardError);
                readOutput.CurrentUICulture = new CultureInfo("en-US");
                readError.CurrentUICulture = new CultureInfo("en-US");
                readOutput.Start();
                readError.Start();

                // Closing input gives the command end of input instead of leaving it waiting for
                // more.
                process.StandardInput.Close();
                // This waits for the process only; the reader threads are not joined and can still
                // be logging afterwards.
                process.WaitForExit();

                SourceRule.Status.EndAction();

                if (process.ExitCode == 0)
                {
                    Logger.Information("Ran command: {command}", workingCommand);
                    return ActionStatus.Success;
                }

                // Any non-zero exit code is logged and gives Fail.
                Logger.Error("Command exited with exit code {exitCode}: {command}", process.ExitCode, workingCommand);
            }
            else
                SourceRule.Status.EndAction();

            return ActionStatus.Fail;
        }

        /// <summary>
        /// Every output line is logged at Information level; an exception ends the reading with a
        /// warning.
        /// </summary>
        private void ReadStandardOutput()
        {
            try
            {
                foreach (var line in GetProcessOutput(process.StandardOutput))
                    Logger.Information(line);
            }
            catch
            {
                Logger.Warning("Could not read standard output from command");
            }
        }

        /// <summary>
        /// Error output is also logged at Information level, not as errors.
        /// </summary>
        private void ReadStandardError()
        {
            try
            {
                foreach (var line in GetProcessOutput(process.StandardError))
                    Logger.Information(line);
            }
            catch
            {
                Logger.Warning("Could not read standard error from command");
            }
        }

        /// <summary>
        /// Each ReadLine has its own try, because a yield return can't sit inside a try that has a
        /// catch. A read error ends the sequence as if the stream had ended.
        /// </summary>
        private IEnumerable<string> GetProcessOutput(StreamReader streamReader)
        {
            string line = null;
            try
            {
                line = streamReader.ReadLine();
            }
            catch
            {
                //yield doesnt support proper catch
            }

            while (line != null)
            {
                yield return line;

                try
                {
                    line = streamReader.ReadLine();
                }
                catch
                {
                    //yield doesnt support proper catch
                    line = null;
                }
            }
        }

        /// <summary>
        /// Each variable in Command is reported as requiring content.
        /// </summary>
        public IEnumerable<VariableUsage> GetUsedVariables()
        {
            foreach (var variableId in VariableHandler.ParseVariablesInString(Command))
            {
                yield return new VariableUsage()
                {
                    VariableId = variableId,
                    ContentRequired = true
                };
            }
        }
    }
}
