using System;

using Sentry;

using UdpKit;


/// Utility functions for reporting to Sentry.
public static partial class SentryReporting
{
    internal static void SetEnvironmentDefaults(SentryOptions options)
    {
        var dsn = Environment.GetEnvironmentVariable("SENTRY_DSN");
        var environment = Environment.GetEnvironmentVariable("SENTRY_ENVIRONMENT");

        // Only an unset variable keeps the option's default. A variable set to an empty string is
        // still assigned.
        if (!string.Equals(dsn, null))
        {
            options.Dsn = dsn;
        }
        if (!string.Equals(environment, null))
        {
            options.Environment = environment;
        }
    }

    internal static SentryOptions ConfiguredOptions => Bootstrap.SentryConfiguration.ConfiguredOptions;

    internal static SentryOptions Options => Bootstrap.SentryConfiguration.DefaultOptions;

    public static IDisposable InitializeSentry => Bootstrap.SentryConfiguration.SdkHandle;

    /// Log an exception to stdout and report it to Sentry
    /// - ex: Exception to report. Automatically contains the call-stack as well as any exception causing it.
    /// - format: Format string to report. Should contain general information such as what the server/master was trying to do when exception was triggered.
    /// - args: Format arguments for `format`
    public static void LogAndReportException(Exception ex, string format, params object[] args)
    {
        var errorMessage = String.Format(format, args);
        UdpLog.Error(errorMessage);
        // The extra is set on the shared scope, so it stays attached to later events until it is
        // overwritten.
        SentrySdk.ConfigureScope(scope => { scope.SetExtra("handler_log", errorMessage); });
        LogSentryId(SentrySdk.CaptureException(ex));
    }

    /// Reports an exception to Sentry and logs to stdout
    /// - errorSummary: Description of the error (category of error, e.g., "session service label count mismatch")
    /// - format: Format string to report. Should contain specific information such as the actual error.
    /// - args: Format arguments for `format`
    public static void LogAndReportError(string errorSummary, string format, params object[] args)
    {
        var errorMessage = String.Format(format, args);
        UdpLog.Error(errorMessage);
        // Keeps the detailed text as an extra, so events can be grouped by errorSummary.
        SentrySdk.ConfigureScope(scope => { scope.SetExtra("full_error", errorMessage); });
        LogSentryId(SentrySdk.CaptureMessage(errorSummary));
    }

    internal static void LogSentryId(SentryId id)
    {
        UdpLog.Info("Sentry event id {0}", id);
    }
}

namespace Bootstrap
{
    internal static class SentryConfiguration
    {
        internal static readonly SentryOptions ConfiguredOptions;

        internal static readonly SentryOptions DefaultOptions;

        internal static readonly IDisposable SdkHandle;

        /// <summary>
        /// Runs once, on first use of any SentryReporting property backed by this class. The SDK is
        /// therefore initialized lazily, the first time InitializeSentry is read.
        /// </summary>
        static SentryConfiguration()
        {
            // Must come first: the next lines read DefaultOptions back through
            // SentryReporting.Options, which would be null before this assignment.
            // An empty DSN turns reporting off; without SENTRY_DSN, Init would throw on a null one.
            DefaultOptions = new SentryOptions { Dsn = "" };
            SentryReporting.Options.Release = UdpKit.Version.Current.ToString();
            SentryReporting.SetEnvironmentDefaults(SentryReporting.Options);
            // Same object as DefaultOptions, so both properties expose the release and environment
            // set above.
            ConfiguredOptions = SentryReporting.Options;
            SdkHandle = SentrySdk.Init(SentryReporting.ConfiguredOptions);
        }
    }
}
