/*
 * Carries a document's title, leading body text, path and retrieval time as JSON using snake_case
 * keys. ToLoggedObject builds a separate dictionary for logging. That dictionary holds the body's
 * length but never its text.
 */
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

public class DocumentMetaData : IDocumentMetaData
{
    [JsonProperty("title")]
    public string Title { get; set; }

    [JsonProperty("body_first_1000_characters")]
    public string BodyFirst1KChars { get; set; }

    [JsonProperty("path")]
    public string Path { get; set; }

    [JsonProperty("retrieval_ms")]
    public double RetrievalMs { get; set; }

    /// <summary>
    /// Title and RetrievalMs are always included, even when Title is null; the optional keys are
    /// added only when they have values.
    /// </summary>
    public object ToLoggedObject()
    {
        var toReturn = new Dictionary<string, object>
        {
            ["Title"] = Title,
            ["RetrievalMs"] = RetrievalMs
        };

        // An empty body is still logged, as length 0; only a null body leaves out bodyLength.
        if (BodyFirst1KChars != null)
        {
            toReturn.Add("bodyLength", BodyFirst1KChars.Length);
        }

        // Unlike the body, an empty path is treated the same as a missing one and left out.
        if (!string.IsNullOrEmpty(Path))
        {
            toReturn.Add("path", Path);
        }

        return toReturn;
    }
}
