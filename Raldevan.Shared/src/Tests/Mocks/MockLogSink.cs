using System.Collections.Concurrent;
using System.Text;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Raldevan.Shared.Tests.Mocks
{
    /// <summary>
    /// A Serilog sink that intercepts log events for verification in tests.
    /// </summary>
    public class MockLogSink : ILogEventSink
    {
        private readonly IFormatProvider? _formatProvider;
        /// <summary>
        /// Concurrent queue because Serilog may call Emit from several threads at once during a
        /// test; events keep their arrival order.
        /// </summary>
        private readonly ConcurrentQueue<LogEvent> _logEvents = new();

        public MockLogSink(IFormatProvider? formatProvider = null)
        {
            _formatProvider = formatProvider;
        }

        /// <summary>
        /// Live view of the queue, not a snapshot; enumerating it while events arrive does not
        /// throw.
        /// </summary>
        public IEnumerable<LogEvent> LogEvents => _logEvents;

        public void Emit(LogEvent logEvent)
        {
            _logEvents.Enqueue(logEvent);
        }

        /// <summary>
        /// Formats the log message with its properties for easy inspection.
        /// </summary>
        public string RenderMessage(LogEvent logEvent)
        {
            // A null format provider makes Serilog fall back to the current culture.
            return logEvent.RenderMessage(_formatProvider);
        }

        /// <summary>
        /// Returns a formatted string containing all intercepted log messages and their properties.
        /// Useful for debugging test failures.
        /// </summary>
        public string DumpAllMessages()
        {
            var sb = new StringBuilder();
            foreach (var e in _logEvents)
            {
                sb.AppendLine($"[{e.Timestamp}] [{e.Level}] {RenderMessage(e)}");
                if (e.Exception != null)
                {
                    sb.AppendLine($"Exception: {e.Exception}");
                }
                foreach (var p in e.Properties)
                {
                    sb.AppendLine($"{p.Key}: {p.Value}");
                }
                sb.AppendLine("---");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true if any rendered log message contains the specified substring.
        /// </summary>
        public bool ContainsMessage(string messageSubstring)
        {
            // Match is ordinal and case-sensitive against the rendered text, so a formatted
            // property value can satisfy it.
            return _logEvents.Any(e => RenderMessage(e).Contains(messageSubstring));
        }

        /// <summary>
        /// Returns true if there is a log message containing a property with the given value.
        /// </summary>
        public bool ContainsPropertyWithValue(string propertyName, string valueSubstring)
        {
            // Property values compare by their ToString form, so string scalars are matched
            // including their surrounding quotes.
            return _logEvents.Any(e =>
                e.Properties.TryGetValue(propertyName, out var val) &&
                val.ToString().Contains(valueSubstring));
        }

        public void Clear()
        {
            while (_logEvents.TryDequeue(out _)) ;
        }
    }

    /// <summary>
    /// Extensions to easily inject the MockLogSink into Serilog configurations.
    /// </summary>
    public static class MockLogSinkExtensions
    {
        public static LoggerConfiguration MockSink(this LoggerSinkConfiguration loggerSinkConfiguration, MockLogSink sink)
        {
            return loggerSinkConfiguration.Sink(sink);
        }

        /// <summary>
        /// Sets the minimum level and attaches a fresh sink; the caller still builds the logger and
        /// must keep the returned sink to inspect it.
        /// </summary>
        public static MockLogSink CreateMockSink(this LoggerConfiguration loggerConfiguration, LogEventLevel minimumLevel = LogEventLevel.Verbose)
        {
            var sink = new MockLogSink();
            loggerConfiguration
                .MinimumLevel.Is(minimumLevel)
                .WriteTo.MockSink(sink);
            return sink;
        }
    }
}
