/*
 * Supplies a feature manager that only returns fixed answers. Settings and user calls are ignored,
 * flag listings come back empty, provider registration reports false, and sign-in completes at
 * once with an empty result list. Flag reads return the caller's default, apart from one
 * hard-coded integer flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;

namespace Raldevan.Assistant.Forms;

internal class MinimalFeatureManager : IFeatureManager
{
    /// <summary>
    /// Nothing in this class raises this event, so subscribers are never called from here.
    /// </summary>
    public event EventHandler<IList<IFeatureSignInResult>>? FeatureFlagsReady;

    public void ApplyDatabaseConfigServiceSettings(Dictionary<string, IFeatureManagerItem> items)
    {
    }

    public void ApplyDatabaseLaunchDarklyUser(IUserEntry resultUserEntry, Dictionary<string, IFeatureManagerItem> items)
    {
    }

    public Dictionary<string, IFeatureManagerItem> AllLaunchDarklyFlags()
    {
        return new Dictionary<string, IFeatureManagerItem>();
    }

    public IEnumerable<(string FlagName, string Source, object? Value)> GetAllFlags()
    {
        return Enumerable.Empty<(string, string, object?)>();
    }

    public bool RegisterFeatureProvider(IFeatureManagerProvider provider)
    {
        return false;
    }

    public Task<IList<IFeatureSignInResult>> SignIn(IUser user)
    {
        return Task.FromResult<IList<IFeatureSignInResult>>(new List<IFeatureSignInResult>());
    }

    public TType? GetFlag<TType>(string flagName, TType? defaultValue, string source)
    {
        // The type check is exact: GetFlag<int>("ClientNameMaxLength", 50, s) yields 1000, but
        // GetFlag<int?> with the same name yields the passed default, since typeof(int?) is not
        // typeof(int).
        if (flagName == "ClientNameMaxLength" && typeof(TType) == typeof(int))
        {
            // Boxing through object lets the int constant be cast to the generic TType.
            return (TType?)(object?)1000;
        }

        return defaultValue;
    }

    public TType? GetFlag<TType>(Tuple<string, TType?, string> tpl)
    {
        // Item1 is the flag name, Item2 the default and Item3 the source, so this gives the same
        // result as the three-argument overload.
        return GetFlag(tpl.Item1, tpl.Item2, tpl.Item3);
    }
}
