namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// The configuration service's GraphQL client: one query for each level of configuration.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IConfigServiceClient
    {
        IGetGlobalConfigQuery GetGlobalConfig { get; }

        IGetCustomerSelfConfigQuery GetCustomerSelfConfig { get; }

        IGetUserSelfConfigQuery GetUserSelfConfig { get; }
    }
}
