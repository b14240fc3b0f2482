using Newtonsoft.Json.Linq;

namespace Raldevan.Shared.Configuration.FeatureManager.Providers
{
    /// <summary>
    /// One flag value from the local settings file: it either replaces the provider's value or
    /// adds its items to the provider's array.
    /// </summary>
    public sealed class LocalSettingsOverride
    {
        private LocalSettingsOverride(JToken value, bool isMerge)
        {
            Value = value;
            IsMerge = isMerge;
        }

        public JToken Value { get; }
        public bool IsMerge { get; }

        public static LocalSettingsOverride Merge(JArray items) => new(items, true);

        public static LocalSettingsOverride Replace(JToken value) => new(value, false);
    }
}
