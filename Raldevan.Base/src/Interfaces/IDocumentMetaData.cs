/*
 * Settable document title, body excerpt, path and retrieval milliseconds, plus ToLoggedObject
 * returning an object.
 */
namespace Raldevan.Base.Interfaces
{
    public interface IDocumentMetaData
    {
        public string Title { get; set; }
        public string BodyFirst1KChars { get; set; }
        public string Path { get; set; }
        public double RetrievalMs { get; set; }
        object ToLoggedObject();
    }
}
