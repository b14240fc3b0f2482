namespace Microsoft.Extensions.DependencyInjection;

using System.CodeDom.Compiler;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::Microsoft.Extensions.DependencyInjection.Extensions;
using global::Raldevan.Shared.Configuration;
using global::Raldevan.Shared.Configuration.State;
using global::StrawberryShake;
using global::StrawberryShake.Configuration;
using global::StrawberryShake.Transport.Http;
using global::StrawberryShake.Serialization;

[GeneratedCode("StrawberryShake", "15.1.12.0")]
public static class ConfigServiceClientServiceCollectionExtensions
{
    public static IClientBuilder<ConfigServiceClientStoreAccessor> AddConfigServiceClient(this IServiceCollection services,
      ExecutionStrategy strategy = ExecutionStrategy.CacheAndNetwork)
    {
        var serviceCollection = new ServiceCollection();

        services.AddSingleton(
            sp =>
            {
                ConfigureClient(sp, serviceCollection, strategy);
                return new ClientServiceProvider(serviceCollection.BuildServiceProvider());
            });

        services.AddSingleton<ConfigServiceClientStoreAccessor>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return new ConfigServiceClientStoreAccessor(serviceProvider.GetRequiredService<IOperationStore>(),
                serviceProvider.GetRequiredService<IEntityStore>(),
                serviceProvider.GetRequiredService<IEntityIdSerializer>(),
                serviceProvider.GetRequiredService<IEnumerable<IOperationRequestFactory>>(),
                serviceProvider.GetRequiredService<IEnumerable<IOperationResultDataFactory>>());
        });

        services.AddSingleton<global::Raldevan.Shared.Configuration.GetCustomerSelfConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.GetCustomerSelfConfigQuery>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.GetGlobalConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.GetGlobalConfigQuery>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.GetUserSelfConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.GetUserSelfConfigQuery>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigQuery>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetGlobalConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.IGetGlobalConfigQuery>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetUserSelfConfigQuery>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.IGetUserSelfConfigQuery>();
        });

        services.AddSingleton<global::Raldevan.Shared.Configuration.ConfigServiceClient>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.ConfigServiceClient>();
        });
        services.AddSingleton<global::Raldevan.Shared.Configuration.IConfigServiceClient>(sp =>
        {
            var serviceProvider = sp.GetRequiredService<ClientServiceProvider>();
            return serviceProvider.GetRequiredService<global::Raldevan.Shared.Configuration.IConfigServiceClient>();
        });

        return new ClientBuilder<ConfigServiceClientStoreAccessor>("ConfigServiceClient", services, serviceCollection);
    }

    private static IServiceCollection ConfigureClient(
        IServiceProvider parentServices,
        ServiceCollection services,
        ExecutionStrategy strategy = ExecutionStrategy.CacheAndNetwork)
    {
        services.TryAddSingleton<IEntityStore, EntityStore>();
        services.TryAddSingleton<IOperationStore>(sp => new OperationStore(sp.GetRequiredService<IEntityStore>()));

        services.AddSingleton<IHttpConnection>(sp =>
        {
            var clientFactory = parentServices.GetRequiredService<global::System.Net.Http.IHttpClientFactory>();
            return new HttpConnection(() => clientFactory.CreateClient("ConfigServiceClient"));
        });

        services.AddSingleton<ISerializer, LogLevelSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.StringSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.BooleanSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.ByteSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.ShortSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.IntSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.LongSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.FloatSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.DecimalSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.UrlSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.UUIDSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.IdSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.DateTimeSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.DateSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.LocalDateSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.LocalDateTimeSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.LocalTimeSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.ByteArraySerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.TimeSpanSerializer>();
        services.AddSingleton<ISerializer, global::StrawberryShake.Serialization.JsonSerializer>();
        services.AddSingleton<ISerializer>(new global::StrawberryShake.Serialization.StringSerializer("TzDbTimezone"));

        services.AddSingleton<ISerializerResolver>(sp =>
            new SerializerResolver(parentServices.GetRequiredService<IEnumerable<ISerializer>>().Concat(sp.GetRequiredService<IEnumerable<ISerializer>>())));

        services.AddSingleton<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>, global::Raldevan.Shared.Configuration.State.GetCustomerSelfConfigResultFactory>();

        services.AddSingleton<IOperationResultDataFactory>(sp
            => sp.GetRequiredService<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>>());

        services.AddSingleton<IOperationRequestFactory>(sp
            => sp.GetRequiredService<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigQuery>());

        services.AddSingleton<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>, global::Raldevan.Shared.Configuration.State.GetCustomerSelfConfigBuilder>();

        services.AddSingleton<IOperationExecutor<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>>(sp => new OperationExecutor<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>(
            sp.GetRequiredService<IHttpConnection>(),
            () => sp.GetRequiredService<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigResult>>(),
            () => sp.GetRequiredService<IResultPatcher<global::System.Text.Json.JsonDocument>>(),
            sp.GetRequiredService<IOperationStore>(),
            strategy));

        services.AddSingleton<IResultPatcher<global::System.Text.Json.JsonDocument>, global::StrawberryShake.Json.JsonResultPatcher>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.GetCustomerSelfConfigQuery>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetCustomerSelfConfigQuery>(sp => sp.GetRequiredService<global::Raldevan.Shared.Configuration.GetCustomerSelfConfigQuery>());

        services.AddSingleton<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>, global::Raldevan.Shared.Configuration.State.GetGlobalConfigResultFactory>();

        services.AddSingleton<IOperationResultDataFactory>(sp
            => sp.GetRequiredService<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>>());

        services.AddSingleton<IOperationRequestFactory>(sp
            => sp.GetRequiredService<global::Raldevan.Shared.Configuration.IGetGlobalConfigQuery>());

        services.AddSingleton<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>, global::Raldevan.Shared.Configuration.State.GetGlobalConfigBuilder>();

        services.AddSingleton<IOperationExecutor<global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>>(sp => new OperationExecutor<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>(
            sp.GetRequiredService<IHttpConnection>(),
            () => sp.GetRequiredService<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetGlobalConfigResult>>(),
            () => sp.GetRequiredService<IResultPatcher<global::System.Text.Json.JsonDocument>>(),
            sp.GetRequiredService<IOperationStore>(),
            strategy));

        services.AddSingleton<IResultPatcher<global::System.Text.Json.JsonDocument>, global::StrawberryShake.Json.JsonResultPatcher>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.GetGlobalConfigQuery>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetGlobalConfigQuery>(sp => sp.GetRequiredService<global::Raldevan.Shared.Configuration.GetGlobalConfigQuery>());

        services.AddSingleton<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>, global::Raldevan.Shared.Configuration.State.GetUserSelfConfigResultFactory>();

        services.AddSingleton<IOperationResultDataFactory>(sp
            => sp.GetRequiredService<IOperationResultDataFactory<global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>>());

        services.AddSingleton<IOperationRequestFactory>(sp
            => sp.GetRequiredService<global::Raldevan.Shared.Configuration.IGetUserSelfConfigQuery>());

        services.AddSingleton<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>, global::Raldevan.Shared.Configuration.State.GetUserSelfConfigBuilder>();

        services.AddSingleton<IOperationExecutor<global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>>(sp => new OperationExecutor<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>(
            sp.GetRequiredService<IHttpConnection>(),
            () => sp.GetRequiredService<IOperationResultBuilder<global::System.Text.Json.JsonDocument, global::Raldevan.Shared.Configuration.IGetUserSelfConfigResult>>(),
            () => sp.GetRequiredService<IResultPatcher<global::System.Text.Json.JsonDocument>>(),
            sp.GetRequiredService<IOperationStore>(),
            strategy));

        services.AddSingleton<IResultPatcher<global::System.Text.Json.JsonDocument>, global::StrawberryShake.Json.JsonResultPatcher>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.GetUserSelfConfigQuery>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.IGetUserSelfConfigQuery>(sp => sp.GetRequiredService<global::Raldevan.Shared.Configuration.GetUserSelfConfigQuery>());

        services.AddSingleton<IEntityIdSerializer, ConfigServiceClientEntityIdFactory>();

        services.AddSingleton<global::Raldevan.Shared.Configuration.ConfigServiceClient>();
        services.AddSingleton<global::Raldevan.Shared.Configuration.IConfigServiceClient>(sp => sp.GetRequiredService<global::Raldevan.Shared.Configuration.ConfigServiceClient>());

        return services;
    }

    private sealed class ClientServiceProvider : IServiceProvider, IDisposable
    {
        private readonly IServiceProvider _provider;

        public ClientServiceProvider(IServiceProvider provider) => _provider = provider;

        public object GetService(Type serviceType) => _provider.GetService(serviceType);

        public void Dispose()
        {
            if (_provider is IDisposable d) d.Dispose();
        }
    }
}
