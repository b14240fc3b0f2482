/*
 * Async network calls that each return an INetworkResult: a ping and two session uploads for a
 * user. Only the assistant-service upload also takes timing extents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Raldevan.Base.Interfaces
{
    public interface IAssistantServiceManager
    {
        Task<INetworkResult> AssistantPingsAsync();
        Task<INetworkResult> SendSessionToAssistantServiceAsync(ISessionItem session, IUser user, IList<IAssistantCapturedActivityTimingExtent> timingExtents);
        Task<INetworkResult> SendOutlookSessionToCloudExchangeServiceAsync(ISessionItem session, IUser user);
    }
}
