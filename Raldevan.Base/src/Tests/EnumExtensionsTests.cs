using Raldevan.Base.Enums;
using Raldevan.Base.Extensions;
using NUnit.Framework;

namespace Raldevan.Base.Tests
{
    /// <summary>
    /// These checks pin the exact lowercase, hyphen-separated text each enum member maps to, so
    /// renaming a member or changing its mapped value breaks them.
    /// </summary>
    [TestFixture]
    public class EnumExtensionsTests
    {
        /// <summary>
        /// Tests that <see cref="EnumExtensions.GetEnumMemberValue{TEnum}"/> returns the correct
        /// values for the <see cref="TaxonomyTechnology"/>,
        /// <see cref="TaxonomyDomain"/>, <see cref="TaxonomySource"/>
        /// and <see cref="TaxonomyCategory"/> enums.
        /// </summary>
        [Test]
        public void GetEnumMemberValue_ReturnsCorrectValue_ForTaxonomyEnums()
        {
            // Technology enum
            string techValue = TaxonomyTechnology.MicrosoftVisualStudio.GetEnumMemberValue();

            // The null check runs first so a missing mapping fails with its own message instead of
            // a less clear equality failure.
            Assert.That(techValue, Is.Not.Null, "GetEnumMemberValue should not return null");
            Assert.That(techValue, Is.EqualTo("microsoft-visual-studio"),
                $"Expected 'microsoft-visual-studio', got '{techValue}'");

            // Domain enum
            string domainValue = TaxonomyDomain.Work.GetEnumMemberValue();
            Assert.That(domainValue, Is.Not.Null);
            Assert.That(domainValue, Is.EqualTo("work"));

            // Source enum
            string sourceValue = TaxonomySource.Windows.GetEnumMemberValue();
            Assert.That(sourceValue, Is.Not.Null);
            Assert.That(sourceValue, Is.EqualTo("windows"));

            // Category enum
            string categoryValue = TaxonomyCategory.Document.GetEnumMemberValue();
            Assert.That(categoryValue, Is.Not.Null);
            Assert.That(categoryValue, Is.EqualTo("document"));
        }

        /// <summary>
        /// Tests that several different technology enum values are
        /// returned as their expected values.
        /// </summary>
        [Test]
        public void GetEnumMemberValue_WorksForAllTechnologyValues()
        {
            // Test a couple more technology values
            Assert.That(TaxonomyTechnology.MicrosoftEdge.GetEnumMemberValue(), Is.EqualTo("microsoft-edge"));
            // Multi-word names keep a hyphen at every word boundary, for example GoogleChrome
            // becomes google-chrome.
            Assert.That(TaxonomyTechnology.GoogleChrome.GetEnumMemberValue(), Is.EqualTo("google-chrome"));
            Assert.That(TaxonomyTechnology.MicrosoftTeams.GetEnumMemberValue(), Is.EqualTo("microsoft-teams"));
        }
    }
}
