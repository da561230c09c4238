/*
 * Runs the controller from a console. It starts the controller, prints a rule's monitor status
 * each time it changes, and keeps a dispatcher loop running on the main thread, which the
 * controller's state saving needs. Ctrl+C shuts the loop down, and leaving Main then disposes the
 * controller.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using FileJugglerCore;

namespace FileJuggler
{
    /// <summary>
    /// Starts the controller and runs the dispatcher loop on the main thread until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process alive, so Dispatcher.Run can return and the using
                // declaration can dispose the controller.
                e.Cancel = true;
                dispatcher.InvokeShutdown();
            };

            using var controller = new Controller();
            controller.Start();
            Console.WriteLine("Configuration folder: " + Configuration.ConfigurationPath);
            foreach (var rule in controller.Rules)
            {
                rule.Status.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(RuleStatus.MonitorStatus))
                        Console.WriteLine("Rule " + rule + ": " + rule.Status);
                };
            }
            Console.WriteLine(controller.EnabledRules.Count() + " enabled rules. Press Ctrl+C to stop.");

            Dispatcher.Run();
        }
    }
}
