/*
 * One settable slot per metadata kind: document, website, email, Teams chat, Teams document, plus
 * L1 and L2, gathered into one container.
 */
namespace Raldevan.Base.Interfaces
{
    public interface IAssistantMetaData
    {
        public IDocumentMetaData Document { get; set; }
        public IWebsiteMetaData Website { get; set; }
        public IEmailMetaData Email { get; set; }
        public IMsTeamsChatMetaData MsTeamsChat { get; set; }
        public IMsTeamsDocumentMetaData MsTeamsDocument { get; set; }
        public IL1MetaData L1 { get; set; }
        public IL2MetaData L2 { get; set; }


    }
}
