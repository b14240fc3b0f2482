using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Newtonsoft.Json;

namespace Raldevan.Shared.Models
{
    /// <summary>
    /// Represents a collection of assistant metadata for a captured activity.
    /// </summary>
    public class AssistantMetaData : IAssistantMetaData
    {
        /// <summary>
        /// Document metadata for the activity.
        /// </summary>
        [JsonProperty("document")]
        public IDocumentMetaData Document { get; set; }

        /// <summary>
        /// Website metadata for the activity.
        /// </summary>
        [JsonProperty("website")]
        public IWebsiteMetaData Website { get; set; }

        /// <summary>
        /// Email metadata for the activity.
        /// </summary>
        [JsonProperty("email")]
        public IEmailMetaData Email { get; set; }

        /// <summary>
        /// MS Teams chat metadata for the activity.
        /// </summary>
        [JsonProperty("microsoft_teams_chat")]
        public IMsTeamsChatMetaData MsTeamsChat { get; set; }

        /// <summary>
        /// MS Teams document metadata for the activity.
        /// </summary>
        [JsonProperty("microsoft_teams_document")]
        public IMsTeamsDocumentMetaData MsTeamsDocument { get; set; }

        /// <summary>
        /// L1 enrichment metadata - high level categories and primary actions.
        /// </summary>
        [JsonProperty("l1")]
        public IL1MetaData L1 { get; set; }

        /// <summary>
        /// L2 enrichment metadata - detailed taxonomy path and description.
        /// </summary>
        [JsonProperty("l2")]
        public IL2MetaData L2 { get; set; }

        /// <summary>
        /// Images associated with the activity.
        /// </summary>
        [JsonProperty("images")]
        public ImageMetaData[] ImageMetaData { get; set; }
    }
}
