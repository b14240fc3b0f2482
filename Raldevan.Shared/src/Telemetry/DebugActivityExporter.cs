using System.Diagnostics;

using OpenTelemetry;

namespace Raldevan.Shared.Telemetry
{
    /// <summary>
    /// OpenTelemetry exporter for debugging - walks the activities and their tags of each batch.
    /// </summary>
    public class DebugActivityExporter : BaseExporter<Activity>
    {
        /// <summary>
        /// Tags are enumerated and discarded, so nothing is written anywhere; every batch reports
        /// success to the processor.
        /// </summary>
        public override ExportResult Export(in Batch<Activity> batch)
        {
            foreach (var activity in batch)
            {
                foreach (var tag in activity.Tags)
                {
                }
            }
            return ExportResult.Success;
        }
    }
}
