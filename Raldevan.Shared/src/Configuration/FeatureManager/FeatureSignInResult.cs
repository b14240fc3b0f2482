/*
 * Records a sign-in outcome: a login reason, an optional error message, and the name of the
 * provider it came from.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;

namespace Raldevan.Shared.Configuration.FeatureManager;

public class FeatureSignInResult : IFeatureSignInResult
{
    public LoginReason LoginResult { get; }
    /// <summary>
    /// The name is read from the stored provider on each access, so a null provider fails here
    /// rather than in the constructor.
    /// </summary>
    public string ProviderName => Provider.Name;
    public string ErrorMessage { get; }

    private IFeatureManagerProvider Provider { get; }

    public FeatureSignInResult(IFeatureManagerProvider provider, LoginReason? loginResult = null, string errorMessage = null) {
        // A null or omitted reason becomes UNSUCCESSFUL, so a result built from only a provider
        // reports failure.
        LoginResult = loginResult ?? LoginReason.UNSUCCESSFUL;
        Provider = provider;
        ErrorMessage = errorMessage;
    }
}
