/*
 * Settable title and description templates, dynamic metadata, a suggested taxonomy and a duration
 * in milliseconds.
 */
using Raldevan.Base.Models;

namespace Raldevan.Base.Interfaces
{
    public interface IL2MetaData
    {
        public string TitleBarTemplate { get; set; }
        public string DescriptionTemplate { get; set; }
        public Metadata DynamicMetadata { get; set; }
        public Taxonomy SuggestedTaxonomy { get; set; }
        public double DurationMs { get; set; }
    }
}
