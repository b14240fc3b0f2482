namespace Raldevan.Base.Constants;
#pragma warning disable CA1034
/// <summary>
/// Names shared across telemetry so that producers and queries use the same activity, event and
/// attribute strings.
/// </summary>
public static class TelemetryConstants
{
    /// <summary>
    /// Dotted names follow the OpenTelemetry style used for activity sources.
    /// </summary>
    public static class ActivityNames
    {
        public const string SessionEnrichment = "session.enrichment";
        public const string SessionProcessing = "session.processing";
    }

    /// <summary>
    /// nameof keeps each value equal to its member name, so renaming a member changes the emitted
    /// event name.
    /// </summary>
    public static class EventNames
    {
        public const string MsWordEnrichment = nameof(MsWordEnrichment);
        public const string MsExcelEnrichment = nameof(MsExcelEnrichment);
        public const string StartingNewSession = nameof(StartingNewSession);
        public const string SwitchingSessions = nameof(SwitchingSessions);
        public const string UpdatingCurrentSession = nameof(UpdatingCurrentSession);
    }

    /// <summary>
    /// Keys are written into exported telemetry; changing a value splits queries across old and new
    /// data.
    /// </summary>
    public static class AttributeKeys
    {
        public const string WindowTitle = "window.title";
        public const string ProcessName = "process.name";
        public const string ProcessDisplayName = "process.display_name";
        public const string SessionId = "session.id";
        public const string SessionType = "session.type";
        public const string ServiceEnvironment = "service.environment";
        public const string StackTrace = "exception.stack_trace";
        public const string ApplicationName = "application";
        /// <summary>
        /// This is a value, not a key; it pairs with ApplicationName.
        /// </summary>
        public const string ApplicationValue = "raldevan";
        public const string ApplicationIdentifier = "raldevan.ai/service.identifier";
        public const string DeploymentEnvironment = "deployment.environment";

    }

    /// <summary>
    /// Values match the member names exactly and are compared as plain strings downstream.
    /// </summary>
    public static class SessionTypes
    {
        public const string Browser = "Browser";
        public const string L2Web = "L2Web";
        public const string UiAutomation = "UiAutomation";
        public const string Outlook = "Outlook";
        public const string L1 = "L1";
        public const string L2App = "L2App";
    }

    /// <summary>
    /// We use these for `BatchExportProcessor<Activity>`.  The idea is small batches and short transmission
    /// intervals, to ensure a high volume of timely telemetry entries.
    ///
    /// Since telemetry entries are fairly uniform and small in size, the bigger concern with a large
    /// `MaxQueueSize`or `MaxExportBatchSize`is memory consumption in the event the network is down for a protracted period
    /// of time.  Our small batches virtually eliminate this risk.   If we have a 40kb cache per entry,
    /// a the default batch capacity is 512, which is roughly 20mb.
    ///
    ///
    /// You can control the (approximate) memory consumption directly via `MaxQueueSize`.
    /// </summary>
    public static class BatchingConfig
    {
        // ReSharper disable RedundantDefaultMemberInitializer
        /// <summary>
        /// Long downtimes can accumulate a lot of entries.   We can’t worry about memory usage in those scenarios.
        /// It’s safe to assume that 512 is the sweet spot for memory consumption
        /// </summary>
        public const int MaxQueueSize = 512;

        /// <summary>
        /// 10s is the magic number here.   It’s frequent enough that we get regular telemetry updates,
        /// but probably not so frequent that we run afoul of CosmosDB’s per-second throttling per partition key
        /// </summary>
        public const int ScheduledDelayMilliseconds = 10000;

        /// <summary>
        /// Timeout for processing the entire queue at a given interval.
        /// </summary>
        public const int ExporterTimeoutMilliseconds = 30000;

        /// <summary>
        /// The default batch size is 512.   This is too large of a batch for our scenario.
        /// 128 is a smaller batch, which reduces risk if a given batch fails to send.
        /// The entire batch will fail to send, and 512 entries is a lot to lose from the telemetry stream.  128 reduces this risk
        /// </summary>
        public const int MaxExportBatchSize = 128;
        // ReSharper restore RedundantDefaultMemberInitializer
    }
}
#pragma warning restore CA1034
