/*
 * Holds a source string and an untyped data object, both set once in the constructor and read-only
 * afterwards.
 */
using Raldevan.Interfaces;

namespace Raldevan.Shared.Configuration.FeatureManager;

public class FeatureManagerItem : IFeatureManagerItem
{
    public string Source { get; }
    public object Data { get; }

    public FeatureManagerItem(string source, object data) {
        Source = source;
        Data = data;
    }
}
