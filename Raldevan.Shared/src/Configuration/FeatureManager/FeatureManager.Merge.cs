using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Raldevan.Shared.Configuration.FeatureManager
{
    public partial class FeatureManager
    {
        /// <summary>
        /// Reads a flag of the configuration service by name.
        /// </summary>
        public TType GetFlag<TType>(string flagName, TType defaultValue)
        {
            return GetFlag(flagName, defaultValue, FeatureCatalog.ConfigServiceProvider);
        }

        /// <summary>
        /// Enum.TryParse by type, which .NET Framework lacks: names and numeric strings.
        /// </summary>
        private static bool TryParseEnum(Type enumType, string value, bool ignoreCase, out object result)
        {
            try
            {
                result = Enum.Parse(enumType, value, ignoreCase);
                return true;
            }
            catch (Exception e) when (e is ArgumentException or OverflowException)
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// A local merge override: the provider's items first, then the override's items that are
        /// not already there. A result that can't be read back as TType leaves the provider value.
        /// </summary>
        private static TType MergeArrayOverride<TType>(TType providerValue, JToken overrideItems, TType defaultValue)
        {
            try
            {
                var serializer = JsonSerializer.Create(GlobalJsonSettings);
                var merged = providerValue == null ? new JArray() : JToken.FromObject(providerValue, serializer) as JArray ?? new JArray();
                foreach (var item in overrideItems as JArray ?? new JArray())
                {
                    if (!merged.Any(existing => JToken.DeepEquals(existing, item)))
                    {
                        merged.Add(item);
                    }
                }

                return merged.ToObject<TType>(serializer) ?? defaultValue;
            }
            catch (Exception)
            {
                return providerValue;
            }
        }
    }
}
