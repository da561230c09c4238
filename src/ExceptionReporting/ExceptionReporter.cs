/*
 * Handles an exception in three steps. It sends the exception to Sentry if the user consented,
 * remote sending was not skipped and the submission limit for that id is not reached. It then
 * writes the local report file and appends a row to a LiteDB file under the State folder. The row
 * is written after the submission because it copies report.SubmittedRemote. Each database access
 * opens the file for that call only.
 */
using FileJugglerCore.FileSystem;
using Sentry;
using System;
using System.IO;
using System.Linq;

namespace FileJugglerCore.ExceptionReporting
{
    public class ExceptionReporter
    {
        private string exceptionReportDatabaseFilePath;

        /// <summary>
        /// Creates the State folder if needed, so the database file can be created inside it.
        /// </summary>
        public ExceptionReporter()
        {
            var stateLocation = Path.Combine(Configuration.ConfigurationPath, "State");

            if (!Directory.Exists(stateLocation))
            {
                Directory.CreateDirectory(stateLocation);
            }

            exceptionReportDatabaseFilePath = Path.Combine(stateLocation, "Errors.db");
        }


        public ExceptionReport ReportException(Exception exception, bool explicitConstent = false, bool skipRemoteSubmit = false)
        {
            var exceptionReport = new ExceptionReport(exception);

            // Consent is read from the registry on every report; an explicit flag overrides a
            // stored "no".
            var userConsentRemote = UserConsentRemoteSubmit | explicitConstent;
            var withinRemoteSubmissionLimit = !RemoteSubmissionLimitReached(exceptionReport.UniqueId);

            if (userConsentRemote && !skipRemoteSubmit && withinRemoteSubmissionLimit)
            {
                SubmitException(exceptionReport);
            }

            // The local file and the database row are written whatever happened to the remote
            // submission.
            SaveLocal(exceptionReport);
            SaveDbEntry(exceptionReport);

            return exceptionReport;
        }

        public bool RemoteSubmissionLimitReached(string uniqueId)
        {
            try
            {
                using var db = new State.LiteDb.LiteDbFile(exceptionReportDatabaseFilePath);
                var col = db.GetCollection<ExceptionReportDbEntry>();

                // Counts earlier rows with this UniqueId that were sent remotely.
                var remotes = col.Count(LiteDB.Query.And(
                        LiteDB.Query.EQ("UniqueId", uniqueId),
                        LiteDB.Query.EQ("SubmittedRemote", true)));

                // For example, 9 earlier submissions give false and allow one more; at 10 further
                // sending stops.
                return remotes >= 10;
            }
            catch
            {
                // Any database failure counts as under the limit, so a submission can still
                // happen.
                return false;
            }
        }

        private void SaveDbEntry(ExceptionReport report)
        {
            try
            {
                using var db = new State.LiteDb.LiteDbFile(exceptionReportDatabaseFilePath);

                var exceptionDbEntry = new ExceptionReportDbEntry
                {
                    SubmittedRemote = report.SubmittedRemote,
                    Reported = DateTime.Now,
                    UniqueId = report.UniqueId
                };

                var col = db.GetCollection<ExceptionReportDbEntry>();

                col.Insert(exceptionDbEntry);
            }
            catch
            {
                // ignored
            }
        }

        private void SaveLocal(ExceptionReport report)
        {
            try
            {
                report.SaveFile();
            }
            catch
            {
                // ignored
            }
        }

        private void SubmitException(ExceptionReport report)
        {
            try
            {
                // The SDK is initialised for this one capture and shut down when the returned
                // handle is disposed at the end of the block.
                using (SentrySdk.Init(options =>
                {
                    options.Dsn = "https://YOUR_SENTRY_KEY@YOUR_ORG.ingest.sentry.io/YOUR_PROJECT_ID";
                    options.Debug = true;
                    options.TracesSampleRate = 1.0;
                }))
                {
                    // Tagging with unique_id lets a remote event be matched to its local report
                    // and database row.
                    report.Exception.AddSentryTag("unique_id", report.UniqueId);

                    SentrySdk.CaptureException(report.Exception);

                }
                // Set only if initialisation and capture did not throw.
                report.SubmittedRemote = true;
            }
            catch (Exception ex)
            {
                // A failure while submitting is only saved as a local file; it gets no database
                // row and is not submitted.
                var failureReport = new ExceptionReport(ex);

                SaveLocal(failureReport);
            }
        }

        public bool UserConsentRemoteSubmit
        {
            get
            {
                return new ExceptionReportingConsentRegistrySetting().GetValue();
            }
        }
    }
}
