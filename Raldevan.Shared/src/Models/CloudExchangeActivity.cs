using System;
using Raldevan.Interfaces;
using Newtonsoft.Json;
using Raldevan.Base.Extensions;

namespace Raldevan.Shared.Models
{
    public class CloudExchangeActivity : ICloudExchangeActivity
    {
        /// <summary>
        /// Folder name constants; Folder itself is an object, so these do not constrain it.
        /// </summary>
        public const string SentFolder = "sent";
        public const string InboxFolder = "inbox";


        /// <summary>
        /// This id is only internal to the Assistant. Created during the capture of the activity 
        /// at the Assistant.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Read-only and always equal to Id; it is serialized but never read back, since it has no
        /// setter.
        /// </summary>
        [JsonProperty("record_key")]
        public string RecordKey => Id;

        [JsonProperty("search_key")]
        public string SearchKey { get; set; }

        [JsonProperty("started_at")]
        public DateTime StartTime { get; set; }

        [JsonProperty("stopped_at")]
        public DateTime EndTime { get; set; }

        [JsonProperty("folder")]
        public CloudExchangeFolder Folder { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// This is for the type of email we think it is, bsed on the email address to ISP domain mapping data
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("internet_account_name")]
        public string InternetAccountName { get; set; }

        /// <summary>
        /// Duration represented as a formatted string (e.g., 1h 30m 15s).
        /// Used for user-facing display purposes.
        /// </summary>
        [JsonIgnore]
        public string DurationAsString => DateTimeExtensions.FormattedStringFromSeconds(DurationInSeconds);

        /// <summary>
        /// Negative when EndTime is earlier than StartTime; DateTime kinds are not reconciled.
        /// </summary>
        private double DurationInSeconds => (EndTime - StartTime).TotalSeconds;
    }

    public class CloudExchangeFolder
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("preset")]
        public string FolderPreset { get; set; }
    }
}
