/*
 * Read-only sign-in outcome: provider name, error message and LoginReason.
 */
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces
{
    public interface IFeatureSignInResult
    {
        string ProviderName { get; }
        string ErrorMessage { get; }
        LoginReason LoginResult { get; }
    }
}
