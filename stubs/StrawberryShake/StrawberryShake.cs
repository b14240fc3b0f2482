// Stand-in for the StrawberryShake GraphQL client runtime (not served by the package registry):
// the types the generated configuration-service result classes and ConfigServiceProvider use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StrawberryShake
{
    /// <summary>
    /// One error of a GraphQL answer.
    /// </summary>
    public interface IClientError
    {
        string Message { get; }
    }

    public sealed class ClientError(string message) : IClientError
    {
        public string Message { get; } = message;
    }

    public interface IOperationResult
    {
        object? Data { get; }
        IReadOnlyList<IClientError> Errors { get; }
    }

    public interface IOperationResult<out TResultData> : IOperationResult where TResultData : class
    {
        new TResultData? Data { get; }
    }

    public sealed class OperationResult<TResultData>(TResultData? data, IReadOnlyList<IClientError>? errors = null)
        : IOperationResult<TResultData> where TResultData : class
    {
        public TResultData? Data { get; } = data;
        object? IOperationResult.Data => Data;
        public IReadOnlyList<IClientError> Errors { get; } = errors ?? Array.Empty<IClientError>();
    }

    public static class OperationResultExtensions
    {
        /// <summary>
        /// Throws the answer's errors as one GraphQLClientException.
        /// </summary>
        public static void EnsureNoErrors(this IOperationResult result)
        {
            if (result.Errors.Count > 0)
            {
                throw new GraphQLClientException(result.Errors);
            }
        }
    }

    /// <summary>
    /// Errors of a GraphQL answer; with a single error its message is the exception's message.
    /// </summary>
    public class GraphQLClientException : Exception
    {
        public GraphQLClientException(string message) : this(new IClientError[] { new ClientError(message) })
        {
        }

        public GraphQLClientException(IReadOnlyList<IClientError> errors)
            : base(errors.Count == 1 ? errors[0].Message : "Multiple GraphQL errors occurred:" + string.Concat(errors.Select(e => System.Environment.NewLine + e.Message)))
        {
            Errors = errors;
        }

        public IReadOnlyList<IClientError> Errors { get; }
    }

    public enum ExecutionStrategy
    {
        NetworkOnly,
        CacheFirst,
        CacheAndNetwork
    }

    /// <summary>
    /// One operation as it is sent: its name, its document and its variables.
    /// </summary>
    public sealed class OperationRequest(string name, string document, IReadOnlyDictionary<string, object?>? variables = null)
    {
        public string Name { get; } = name;
        public string Document { get; } = document;
        public IReadOnlyDictionary<string, object?> Variables { get; } = variables ?? new Dictionary<string, object?>();
    }

    public interface IOperationRequestFactory
    {
    }
}

namespace StrawberryShake.Internal
{
    public static class ComparisonHelper
    {
        public static bool SequenceEqual<T>(IEnumerable<T>? first, IEnumerable<T>? second) =>
            ReferenceEquals(first, second) || first != null && second != null && first.SequenceEqual(second);
    }
}

namespace StrawberryShake.Serialization
{
    public interface ISerializer
    {
        string TypeName { get; }
    }

    public interface IInputValueFormatter : ISerializer
    {
        object? Format(object? runtimeValue);
    }

    public interface ILeafValueParser<in TSerialized, out TRuntime> : ISerializer
    {
        TRuntime Parse(TSerialized serializedValue);
    }
}

namespace StrawberryShake.Transport.Http
{
    /// <summary>
    /// The HTTP transport's namespace; the generated query interfaces import it.
    /// </summary>
    internal static class HttpTransport
    {
    }
}
