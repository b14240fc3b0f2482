using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using StrawberryShake;
using StrawberryShake.Transport.Http;

namespace Raldevan.Shared.Configuration.State
{
    [GeneratedCode("StrawberryShake", "15.1.12.0")]
    public class GetGlobalConfigResultFactory : global::StrawberryShake.IOperationResultDataFactory<global::Raldevan.Shared.Configuration.State.GetGlobalConfigResult>
    {
        private readonly global::StrawberryShake.IEntityStore _entityStore;

        public GetGlobalConfigResultFactory(global::StrawberryShake.IEntityStore entityStore)
        {
            _entityStore = entityStore ??
                throw new global::System.ArgumentNullException(nameof(entityStore));
        }

        global::System.Type global::StrawberryShake.IOperationResultDataFactory.ResultType { get; } =
            typeof(global::Raldevan.Shared.Configuration.State.IGetGlobalConfigResult);

        public global::Raldevan.Shared.Configuration.State.GetGlobalConfigResult Create(
            global::StrawberryShake.IOperationResultDataInfo dataInfo,
            global::StrawberryShake.IEntityStoreSnapshot? snapshot = null)
        {
            snapshot ??= _entityStore.CurrentSnapshot;
            if (dataInfo is global::Raldevan.Shared.Configuration.State.GetGlobalConfigResultInfo resultInfo)
            {
                return new global::Raldevan.Shared.Configuration.State.GetGlobalConfigResult(MapIGetGlobalConfig_GetGlobalConfig(resultInfo.GetGlobalConfig, snapshot));
            }

            throw new global::System.ArgumentException("GetGlobalConfigResultInfo expected.");
        }

        private global::Raldevan.Shared.Configuration.State.IGetGlobalConfig_GetGlobalConfig MapIGetGlobalConfig_GetGlobalConfig(
            global::Raldevan.Shared.Configuration.State.GlobalConfigData? data,
            global::StrawberryShake.IEntityStoreSnapshot snapshot)
        {
            if (data is null)
            {
                return null!;
            }

            global::Raldevan.Shared.Configuration.State.IGetGlobalConfig_GetGlobalConfig result = data?.__typename switch
            {
                "GlobalConfig" => new global::Raldevan.Shared.Configuration.State.GetGlobalConfig_GetGlobalConfig_GlobalConfig(data.AgentConfigurationRefreshInterval, data.AgentLoggingEndpoint, data.AgentLoggingSecureEndpoint, data.AgentLoggingToken),
                _ => throw new global::System.NotSupportedException()
            };
            return result;
        }

        object? global::StrawberryShake.IOperationResultDataFactory.Create(
            global::StrawberryShake.IOperationResultDataInfo dataInfo,
            global::StrawberryShake.IEntityStoreSnapshot snapshot) =>
            Create(dataInfo, snapshot);
    }

    [GeneratedCode("StrawberryShake", "15.1.12.0")]
    public class GetGlobalConfigResultInfo : global::StrawberryShake.IOperationResultDataInfo
    {
        private readonly global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId> _entityIds;
        private readonly global::System.UInt64 _version;

        public GetGlobalConfigResultInfo(
            global::Raldevan.Shared.Configuration.State.GlobalConfigData? getGlobalConfig,
            global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId> entityIds,
            global::System.UInt64 version)
        {
            GetGlobalConfig = getGlobalConfig;
            _entityIds = entityIds ??
                throw new global::System.ArgumentNullException(nameof(entityIds));
            _version = version;
        }

        public global::Raldevan.Shared.Configuration.State.GlobalConfigData? GetGlobalConfig { get; }

        public global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId>
            EntityIds => _entityIds;

        public global::System.UInt64 Version => _version;

        public global::StrawberryShake.IOperationResultDataInfo WithVersion(global::System.UInt64 version) =>
            new global::Raldevan.Shared.Configuration.State.GetGlobalConfigResultInfo(GetGlobalConfig, _entityIds, version);
    }

    [GeneratedCode("StrawberryShake", "15.1.12.0")]
    public class GetCustomerSelfConfigResultInfo : global::StrawberryShake.IOperationResultDataInfo
    {
        private readonly global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId> _entityIds;
        private readonly global::System.UInt64 _version;

        public GetCustomerSelfConfigResultInfo(
            global::Raldevan.Shared.Configuration.State.CustomerConfigData? getCustomerSelfConfig,
            global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId> entityIds,
            global::System.UInt64 version)
        {
            GetCustomerSelfConfig = getCustomerSelfConfig;
            _entityIds = entityIds ??
                throw new global::System.ArgumentNullException(nameof(entityIds));
            _version = version;
        }

        public global::Raldevan.Shared.Configuration.State.CustomerConfigData? GetCustomerSelfConfig { get; }

        public global::System.Collections.Generic.IReadOnlyCollection<global::StrawberryShake.EntityId>
            EntityIds => _entityIds;

        public global::System.UInt64 Version => _version;

        public global::StrawberryShake.IOperationResultDataInfo WithVersion(global::System.UInt64 version) =>
            new global::Raldevan.Shared.Configuration.State.GetCustomerSelfConfigResultInfo(GetCustomerSelfConfig, _entityIds, version);
    }
}
