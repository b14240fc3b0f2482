/*
 * Supplies StrawberryShake's StoreAccessor for this client by passing its five dependencies
 * straight to the base constructor: the operation store, the entity store, the entity id
 * serializer, the request factories and the result data factories. It adds no members of its own,
 * so all store access behavior comes from the base class.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class ConfigServiceClientStoreAccessor
        : global::StrawberryShake.StoreAccessor
    {
        public ConfigServiceClientStoreAccessor(
            global::StrawberryShake.IOperationStore operationStore,
            global::StrawberryShake.IEntityStore entityStore,
            global::StrawberryShake.IEntityIdSerializer entityIdSerializer,
            global::System.Collections.Generic.IEnumerable<global::StrawberryShake.IOperationRequestFactory> requestFactories,
            global::System.Collections.Generic.IEnumerable<global::StrawberryShake.IOperationResultDataFactory> resultDataFactories)
            : base(
                operationStore,
                entityStore,
                entityIdSerializer,
                requestFactories,
                resultDataFactories)
        {
        }
    }
}
