// Stand-in for the Mixpanel analytics client (an analytics service, not rebuilt here): it keeps
// each tracked event in memory and answers that it was accepted.
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Mixpanel
{
    public class MixpanelClient(string token)
    {
        public string Token { get; } = token;

        public ConcurrentQueue<(string Event, object Properties)> TrackedEvents { get; } = new();

        public Task<bool> TrackAsync(string @event, object properties)
        {
            TrackedEvents.Enqueue((@event, properties));
            return Task.FromResult(true);
        }
    }
}
