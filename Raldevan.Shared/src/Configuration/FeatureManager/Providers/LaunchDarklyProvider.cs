using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LaunchDarkly.Sdk;
using LaunchDarkly.Sdk.Client;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;

namespace Raldevan.Shared.Configuration.FeatureManager.Providers
{
    /// <summary>
    /// LaunchDarkly flag provider: at sign-in it evaluates the user's flags, with the customer's
    /// keys from the configuration service, against the environment's relay. Registered after the
    /// configuration service's provider, whose keys it reads.
    /// </summary>
    public sealed class LaunchDarklyProvider : ILaunchDarklyProvider
    {
        private static readonly TimeSpan MaxWaitTime = TimeSpan.FromSeconds(10);

        private readonly ILogger _logger;
        private readonly IFeatureManager _featureManager;

        /// <summary>
        /// Replaced whole by each sign-in or offline start.
        /// </summary>
        private Dictionary<string, IFeatureManagerItem> _flags = new();

        public string Name => FeatureCatalog.LaunchDarklyProvider;

        public bool RequiresLogin => true;

        public LaunchDarklyProvider(ILogger logger, IFeatureManager featureManager)
        {
            _logger = logger;
            _featureManager = featureManager;
        }

        /// <summary>
        /// A customer without keys has no LaunchDarkly flags. A relay that refuses or can't be
        /// reached keeps the flags there were; neither refuses the sign-in.
        /// </summary>
        public async Task<IFeatureSignInResult?> SignIn(IUser user)
        {
            var customerKey = _featureManager.GetFlag(FeatureCatalog.Environment.LaunchDarklyCustomerKey);
            var environmentKey = _featureManager.GetFlag(FeatureCatalog.Environment.LaunchDarklyEnvironmentKey);
            var relay = _featureManager.GetFlag(FeatureCatalog.Environment.LaunchDarklyRelay);
            if (string.IsNullOrEmpty(customerKey) || string.IsNullOrEmpty(environmentKey) || string.IsNullOrEmpty(relay))
            {
                _flags = new();
                return new FeatureSignInResult(this, LoginReason.Logged_In);
            }

            try
            {
                var context = Context.NewMulti(Context.New("user", user.Id), Context.New("customer", customerKey));
                var client = await LdClient.InitAsync(environmentKey, new Uri(relay), context, MaxWaitTime).ConfigureAwait(false);
                _flags = client.AllFlags().ToDictionary(flag => flag.Key, flag => (IFeatureManagerItem)new FeatureManagerItem(Name, flag.Value));
            }
            catch (Exception e)
            {
                _logger.Warn("Failed to load LaunchDarkly flags; the previous ones stay", e);
            }

            return new FeatureSignInResult(this, LoginReason.Logged_In);
        }

        /// <summary>
        /// Null for a flag it doesn't have, so that the registry's kept value stays.
        /// </summary>
        public object? GetFlag(string flagName, object defaultValue)
        {
            return _flags.TryGetValue(flagName, out var flag) ? flag : null;
        }

        public Dictionary<string, IFeatureManagerItem> AllFlags()
        {
            return _flags;
        }

        /// <summary>
        /// The flags saved with the user at the last online sign-in, for an offline start.
        /// </summary>
        public void ApplyDatabaseLaunchDarklyUser(IUserEntry userEntry, Dictionary<string, IFeatureManagerItem> items)
        {
            _flags = items ?? new();
        }
    }
}
