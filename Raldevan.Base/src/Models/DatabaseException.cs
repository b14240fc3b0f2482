/*
 * Serialisable, sealed exception with no message, signalling a database failure.
 */
namespace Raldevan.Base.Models;

[Serializable]
public sealed class DatabaseException : Exception
{
    public DatabaseException()
    {
    }
}
