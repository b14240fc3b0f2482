/*
 * Immutable result of one browser read, including how long it took.
 */
namespace Raldevan.Base.Models
{
    public record BrowserAttributes(
        string Url,
        string Title,
        bool IsIncognito,
        long RetrievalMs);
}
