/*
 * Implements StrawberryShake's IEntityIdSerializer without supporting any entity type: both Parse
 * and Format end by throwing NotSupportedException, whatever they are given.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class ConfigServiceClientEntityIdFactory
        : global::StrawberryShake.IEntityIdSerializer
    {
        /// <summary>
        /// Settings for a compact JSON writer with indentation turned off, shared as one static
        /// instance.
        /// </summary>
        private static readonly global::System.Text.Json.JsonWriterOptions _options =
            new global::System.Text.Json.JsonWriterOptions { Indented = false };

        /// <inheritdoc />
        public global::StrawberryShake.EntityId Parse(global::System.Text.Json.JsonElement obj)
        {
            // GetProperty throws KeyNotFoundException when the element has no __typename, so an
            // input without a type fails here, before the NotSupportedException is reached.
            var typeName = obj.GetProperty("__typename").GetString();

            throw new global::System.NotSupportedException();
        }

        /// <inheritdoc />
        public global::System.String Format(global::StrawberryShake.EntityId entityId)
        {
            var internalId = entityId.Name;

            throw new global::System.NotSupportedException();
        }
    }
}
