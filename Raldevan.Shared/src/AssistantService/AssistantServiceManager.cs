using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Models;
using Raldevan.Shared.Networking;

namespace Raldevan.Shared.AssistantService
{
    /// <summary>
    /// Talks to the assistant service (pings and captured activities) and to the exchange service
    /// (Outlook sessions) at the addresses the environment flags give.
    /// </summary>
    public class AssistantServiceManager(ILogger logger, IFeatureManager featureManager, INetworkManager networkManager, IUserManager userManager)
        : IAssistantServiceManager
    {
        private const string ActivitySource = "client-assistant-windows";

        public Task<INetworkResult> AssistantPingsAsync()
        {
            var body = networkManager.SerializeObject(new PingsPayload(System.Environment.MachineName));
            return networkManager.AssistantPingsAsync(ServiceUri(FeatureCatalog.Environment.AssistantServiceBaseUrl, "pings"),
                userManager.CurrentUser?.AccessToken, body);
        }

        public Task<INetworkResult> SendSessionToAssistantServiceAsync(ISessionItem session, IUser user, IList<IAssistantCapturedActivityTimingExtent> timingExtents)
        {
            var activity = new AssistantCapturedActivity
            {
                Id = session.Id.ToString(),
                CustomerId = user.CustomerId,
                UserId = user.Id,
                Source = ActivitySource,
                StartTime = session.StartTimeUtc,
                EndTime = session.StopTimeUtc ?? DateTime.UtcNow,
                AbsoluteEndTime = session.StopTimeUtc ?? DateTime.UtcNow,
                Title = session.ActiveWindowInformation?.Title,
                Detail = session.ActiveWindowInformation?.Details,
                TimingExtents = timingExtents
            };
            return PostAsync(FeatureCatalog.Environment.AssistantServiceBaseUrl, activity, user);
        }

        public Task<INetworkResult> SendOutlookSessionToCloudExchangeServiceAsync(ISessionItem session, IUser user)
        {
            var activity = new CloudExchangeActivity
            {
                Id = session.Id.ToString(),
                StartTime = session.StartTimeUtc,
                EndTime = session.StopTimeUtc ?? DateTime.UtcNow
            };
            return PostAsync(FeatureCatalog.Environment.ExchangeServiceBaseUrl, activity, user);
        }

        private async Task<INetworkResult> PostAsync(Tuple<string, string, string> baseUrlFlag, object activity, IUser user)
        {
            if (user?.AccessToken == null)
            {
                logger.Debug("No signed-in user; the activity is not sent");
                return NetworkResult.CreateUnAuthorizedNetworkResult();
            }

            return await networkManager.PostAsync(ServiceUri(baseUrlFlag, "activities"), user.AccessToken, networkManager.SerializeObject(activity));
        }

        private Uri ServiceUri(Tuple<string, string, string> baseUrlFlag, string path) =>
            new(featureManager.GetFlag(baseUrlFlag).TrimEnd('/') + "/" + path);
    }
}
