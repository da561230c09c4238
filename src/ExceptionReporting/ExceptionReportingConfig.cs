namespace FileJugglerCore.ExceptionReporting
{
    /// <summary>
    /// Static, so one value is shared across the whole process.
    /// </summary>
    public static class ExceptionReportingConfig
    {
        public static string SentryDsn { get; set; }
        public static string SentryRelease { get; set; }
    }
}
