/*
 * Holds a single settable Title for a Teams chat.
 */
namespace Raldevan.Base.Interfaces
{
    public interface IMsTeamsChatMetaData
    {
        string Title { get; set; }
    }
}
