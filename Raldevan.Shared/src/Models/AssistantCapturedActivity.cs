/*
 * Carries a captured activity as JSON, mapping each property to a snake_case key, with an
 * interface-typed taxonomy, metadata and a list of start/stop timing extents. The display duration
 * comes only from StartTime and EndTime and is left out of the JSON.
 */
using System;
using System.Collections.Generic;
using Raldevan.Base.Extensions;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Newtonsoft.Json;

namespace Raldevan.Shared.Models
{
    /// <summary>
    /// Represents an API view model to generate a new captured activity entry.
    /// </summary>
    public class AssistantCapturedActivity : IAssistantCapturedActivity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("started_at")]
        public DateTime StartTime { get; set; }

        [JsonProperty("stopped_at")]
        public DateTime EndTime { get; set; }

        [JsonProperty("absolute_end_time")]
        public DateTime AbsoluteEndTime { get; set; }

    /// <summary>
    /// Unlike MetaData and TimingExtents, this interface-typed property names a converter bound to
    /// the concrete Taxonomy class for JSON handling.
    /// </summary>
    [JsonProperty("taxonomy")]
    [JsonConverter(typeof(ConcreteTypeConverter<Taxonomy>))]
    public ITaxonomy Taxonomy { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("detail")]
        public string Detail { get; set; }

        [JsonProperty("metadata")]
        public IAssistantMetaData MetaData { get; set; }

    [JsonProperty("timing_extents")]
    public IList<IAssistantCapturedActivityTimingExtent> TimingExtents { get; set; }

        /// <summary>
        /// Duration represented as a formatted string (e.g., 1h 30m 15s).
        /// Used for user-facing display purposes.
        /// </summary>
        [JsonIgnore]
        public string DurationAsString => DateTimeExtensions.FormattedStringFromSeconds(DurationInSeconds);

        /// <summary>
        /// Ignores AbsoluteEndTime and the timing extents. For example, a start of 10:00:00 and an
        /// end of 11:30:15 give 5415 seconds, and an EndTime earlier than StartTime gives a
        /// negative count.
        /// </summary>
        private double DurationInSeconds => (EndTime - StartTime).TotalSeconds;
    }

        /// <summary>
        /// Timing extent for a captured activity.
        /// </summary>
        public class AssistantCapturedActivityTimingExtent : IAssistantCapturedActivityTimingExtent
        {
            /// <summary>
            /// Each extent is one start/stop pair, and none of them feed the duration above.
            /// </summary>
            [JsonProperty("start")]
            public DateTime Start { get; set; }

            [JsonProperty("stop")]
            public DateTime Stop { get; set; }
        }
}
