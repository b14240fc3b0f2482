/*
 * Checks that Taxonomy goes to and from JSON through Newtonsoft.Json using lower-case, hyphenated
 * values for its four enum properties instead of the enum names. One test covers each direction,
 * so a mapping that breaks either one fails.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Models;
using Newtonsoft.Json;
using NUnit.Framework;

namespace Raldevan.Base.Tests;

[TestFixture]
public class TaxonomyJsonConverterTests
{
    [Test]
    public void Serialize_EmitsEnumMemberValues()
    {
        var taxonomy = new Taxonomy
        {
            Domain = TaxonomyDomain.Work,
            Category = TaxonomyCategory.Document,
            Technology = TaxonomyTechnology.MicrosoftVisualStudio,
            Source = TaxonomySource.Windows
        };

        var json = JsonConvert.SerializeObject(taxonomy);

        // These substring checks depend on compact output, with no spaces around the colon, and on
        // lower-case property names.
        Assert.That(json, Does.Contain("\"domain\":\"work\""));
        Assert.That(json, Does.Contain("\"category\":\"document\""));
        Assert.That(json, Does.Contain("\"technology\":\"microsoft-visual-studio\""));
        Assert.That(json, Does.Contain("\"source\":\"windows\""));
    }

    [Test]
    public void Deserialize_UsesEnumMemberValues()
    {
        const string json = @"{
  ""domain"": ""work"",
  ""category"": ""document"",
  ""technology"": ""microsoft-visual-studio"",
  ""source"": ""windows""
}";

        var taxonomy = JsonConvert.DeserializeObject<Taxonomy>(json);

        Assert.That(taxonomy, Is.Not.Null);
        // The "!" only silences the nullable warning, because the assertion above already fails
        // the test when the result is null.
        Assert.That(taxonomy!.Domain, Is.EqualTo(TaxonomyDomain.Work));
        Assert.That(taxonomy.Category, Is.EqualTo(TaxonomyCategory.Document));
        Assert.That(taxonomy.Technology, Is.EqualTo(TaxonomyTechnology.MicrosoftVisualStudio));
        Assert.That(taxonomy.Source, Is.EqualTo(TaxonomySource.Windows));
    }
}
