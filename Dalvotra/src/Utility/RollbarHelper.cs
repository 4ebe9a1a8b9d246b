/*
 * Sets up Rollbar error reporting for the app. ConfigureRollbarSingleton configures the shared
 * Rollbar instance, routes its internal events and the queue controller's to a console-logging
 * handler, and attaches a reporting person. RegisterForGlobalExceptionHandling makes process-wide
 * unhandled and unobserved task exceptions get reported as Critical. Both paths use the single
 * RollbarLocator.RollbarInstance, so reports carry whatever configuration it holds at that moment.
 */
using Rollbar;
using Rollbar.DTOs;
using System;
using System.Threading.Tasks;
using Dalvotra;
using Dalvotra.Views;

namespace Dalvotra.Utility
{
    /// <summary>
    /// Helper class for Rollbar
    /// </summary>
    public static class RollbarHelper
    {
        /// <summary>
        /// Registers for global exception handling.
        /// </summary>
        public static void RegisterForGlobalExceptionHandling()
        {
            // The blocking logger makes the handler wait up to RollbarTimeout for the report to go
            // out.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // ExceptionObject is typed as object, so the as-cast gives null for non-Exception
                // values and the wrapper then has no inner exception.
                var exception = new Exception("CurrentDomainOnUnhandledException", args.ExceptionObject as Exception);

                RollbarLocator.RollbarInstance
                    .AsBlockingLogger(RollbarTimeout)
                    .Critical(exception);
            };

            // Raised when a faulted task's exception was never observed before the task is
            // collected.
            TaskScheduler.UnobservedTaskException += (sender, args) =>
            {
                var exception = new ApplicationException("TaskSchedulerOnUnobservedTaskException", args.Exception);

                RollbarLocator.RollbarInstance
                    .AsBlockingLogger(RollbarTimeout)
                    .Critical(exception);
            };
        }

        /// <summary>
        /// Configures the rollbar singleton.
        /// </summary>
        public static void ConfigureRollbarSingleton()
        {
            const string RollbarAccessToken = "YOUR_ROLLBAR_ACCESS_TOKEN";
            const string Environment = "production";

            // ScrubFields names payload fields whose values Rollbar masks before sending.
            var rollbarConfig = new RollbarConfig(RollbarAccessToken)
            {
                Environment = Environment,
                ScrubFields = new[] { "access_token", "username" }
            };

            // Configure returns the same singleton, so the handler attaches to the configured
            // instance.
            RollbarLocator.RollbarInstance
                .Configure(rollbarConfig)
                .InternalEvent += OnRollbarInternalEvent;

            RollbarQueueController.Instance.InternalEvent += OnRollbarInternalEvent;

            // Runs after Configure because it writes into the instance's Config.
            SetRollbarReportingUser(GridPage.versionNumber, App.PhoneModel, "SAMPLEUSER");
        }

        /// <summary>
        /// Sets the person that Rollbar reports are attributed to.
        /// </summary>
        /// <param name="id">The id to register for.</param>
        /// <param name="email">The email to register for.</param>
        /// <param name="userName">Name of the user.</param>
        private static void SetRollbarReportingUser(string id, string email, string userName)
        {
            var person = new Person(id)
            {
                Email = email,
                UserName = userName
            };

            // Stored on the shared config, so it applies to every later report.
            RollbarLocator.RollbarInstance.Config.Person = person;
        }

        /// <summary>
        /// Handles Rollbar internal events when Rollbar information is sent to Rollbar servers.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="RollbarEventArgs"/> instance containing the event data.</param>
        private static void OnRollbarInternalEvent(object sender, RollbarEventArgs e)
        {
            // Every internal event's trace is written out before the type checks.
            Console.WriteLine(e.TraceAsString());

            if (e is RollbarApiErrorEventArgs)
                return;

            if (e is CommunicationEventArgs)
                return;

            if (e is CommunicationErrorEventArgs)
                return;
        }

        /// <summary>
        /// The rollbar timeout.
        /// </summary>
        public static readonly TimeSpan RollbarTimeout = TimeSpan.FromSeconds(10);
    }
}
