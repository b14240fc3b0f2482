using System;

namespace Raldevan.Base.Interfaces
{
    public interface IAssistantCapturedActivity
    {
        /// <summary>
        /// This is the id of the UserActivityRequest that is sent to the AssistantService. It is removed from any Analytics reports
        /// through the Analytic Attributes
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// This is the customers unique identifier. It is removed from any Analytics reports
        /// through the Analytic Attributes
        /// </summary>
        public string CustomerId { get; set; }

        /// <summary>
        /// This is the user's unique that is identified by the customers Identity Provider through the claims returned at login.
        /// (e.g. ID from Azure AD/ 10-digit from ClassLink ... ) It is removed from any Analytics reports
        /// through the Analytic Attributes
        /// </summary>
        public string UserId { get; set; }

        public string Source { get; set; }
        /// <summary>
        /// StartTime and EndTime are set separately; nothing in this contract forces EndTime to be
        /// later than StartTime.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ITaxonomy Taxonomy { get; set; }
        public string Title { get; set; }
        public String Detail { get; set; }
        /// <summary>
        /// Holds the per-kind details: the document, website, e-mail and Teams slots, plus the L1
        /// and L2 data.
        /// </summary>
        public IAssistantMetaData MetaData { get; set; }
        /// <summary>
        /// This has no setter, so it is a derived text form of the span rather than a stored value.
        /// </summary>
        public string DurationAsString { get; }
    }
}
