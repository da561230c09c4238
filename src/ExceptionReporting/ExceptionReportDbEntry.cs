/*
 * One database row per reported exception, holding its UniqueId, its local report time and whether
 * it went to the remote service.
 */
using System;

namespace FileJugglerCore.ExceptionReporting
{
    public class ExceptionReportDbEntry
    {
        public ExceptionReportDbEntry()
        {

        }
        public int Id { get; set; }
        public string UniqueId { get; set; }

        public DateTime Reported { get; set; }

        public bool SubmittedRemote { get; set; }
    }
}
