using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;

namespace Raldevan.Interfaces;

/// <summary>
/// Reads flags from the registered providers and signs them in.
/// </summary>
public interface IFeatureManager
{
    event EventHandler<IList<IFeatureSignInResult>> FeatureFlagsReady;
    void ApplyDatabaseConfigServiceSettings(Dictionary<string, IFeatureManagerItem> items);
    void ApplyDatabaseLaunchDarklyUser(IUserEntry resultUserEntry, Dictionary<string, IFeatureManagerItem> items);
    Dictionary<string, IFeatureManagerItem> AllLaunchDarklyFlags();
    IEnumerable<(string FlagName, string Source, object? Value)> GetAllFlags();
    bool RegisterFeatureProvider(IFeatureManagerProvider provider);
    Task<IList<IFeatureSignInResult>> SignIn(IUser user);
    TType? GetFlag<TType>(string flagName, TType? defaultValue, string source);
    TType? GetFlag<TType>(Tuple<string, TType?, string> tpl);
}

/// <summary>
/// A flag value with the name of the provider it came from.
/// </summary>
public interface IFeatureManagerItem
{
    string Source { get; }
    object Data { get; }
}

/// <summary>
/// A source of flags, registered with the feature manager under its name.
/// </summary>
public interface IFeatureManagerProvider
{
    string Name { get; }
    bool RequiresLogin { get; }
    Task<IFeatureSignInResult?> SignIn(IUser user);
    object? GetFlag(string flagName, object defaultValue);
    Dictionary<string, IFeatureManagerItem> AllFlags();
}

public interface IConfigServiceProvider : IFeatureManagerProvider
{
    void ApplyDataBaseConfig(Dictionary<string, IFeatureManagerItem> items);
    Task<bool> RefreshAsync();
}

public interface ILocalFileProvider : IFeatureManagerProvider
{
    IReadOnlyDictionary<string, IReadOnlyDictionary<string, object?>> GetAllOverrides();
}

public interface ILaunchDarklyProvider : IFeatureManagerProvider
{
    void ApplyDatabaseLaunchDarklyUser(IUserEntry userEntry, Dictionary<string, IFeatureManagerItem> items);
}
