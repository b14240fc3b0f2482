/*
 * Checks that an AssistantCapturedActivity's nested Taxonomy enums travel through Json.NET as
 * their lowercase or kebab-case EnumMember strings rather than their C# member names. One test
 * serializes with StringEnumConverter and inspects the raw JSON text. One deserializes
 * hand-written JSON with default settings. One serializes, deserializes and compares each of the
 * four taxonomy fields. Each test builds its own objects, so the tests share no state and can run
 * in any order.
 */
using System;
using Raldevan.Shared.Models;
using NUnit.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class AssistantCapturedActivitySerializationTests
    {
        /// <summary>
        /// The serialized JSON is checked by string matching rather than parsing, so the test pins
        /// down the exact key names, the value strings and the absence of whitespace between them.
        /// </summary>
        [Test]
        public void AssistantCapturedActivity_Serializes_TaxonomyWithEnumMemberValues()
        {
            // Arrange
            var activity = new AssistantCapturedActivity
            {
                Id = "test-id",
                CustomerId = "customer-123",
                UserId = "user-456",
                Source = "client-assistant-windows",
                StartTime = new DateTime(2025, 1, 15, 10, 0, 0, DateTimeKind.Utc),
                EndTime = new DateTime(2025, 1, 15, 10, 5, 0, DateTimeKind.Utc),
                Taxonomy = new Base.Models.Taxonomy
                {
                    Domain = Base.Enums.TaxonomyDomain.Work,        // Enum member is "work"
                    Source = Base.Enums.TaxonomySource.Windows,     // Enum member is "windows"
                    Category = Base.Enums.TaxonomyCategory.Document, // Enum member is "document"
                    Technology = Base.Enums.TaxonomyTechnology.MicrosoftVisualStudio // Enum member is "microsoft-visual-studio"
                },
                Title = "Test Activity",
                Detail = "Test Detail"
            };

            // Act - Serialize
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new StringEnumConverter() }
            };
            // Formatting.None keeps the output on one line with no spaces, and the substring
            // checks below rely on that; indented output would put a space after each colon, and
            // "\"domain\":\"work\"" would no longer match. StringEnumConverter writes an enum's
            // EnumMember value when one is declared and its member name otherwise, so a member
            // without the attribute shows up here as a PascalCase value.
            var json = JsonConvert.SerializeObject(activity, Newtonsoft.Json.Formatting.None, jsonSerializerSettings);

            // Assert - Log JSON for verification
            Console.WriteLine($"Serialized JSON: {json}");

            // Verify taxonomy object exists
            Assert.That(json, Does.Contain("\"taxonomy\":{"), "Should have taxonomy object");
            
            // Verify enum member values are used (lowercase/kebab-case per EnumMember attributes)
            Assert.That(json, Does.Contain("\"domain\":\"work\""), $"Expected lowercase 'work', but got: {json}");
            // The activity's own Source, "client-assistant-windows", cannot satisfy this substring
            // because the opening quote must sit directly before windows, so a match can only come
            // from the taxonomy value.
            Assert.That(json, Does.Contain("\"source\":\"windows\""), $"Expected lowercase 'windows', but got: {json}");
            Assert.That(json, Does.Contain("\"category\":\"document\""), $"Expected lowercase 'document', but got: {json}");
            Assert.That(json, Does.Contain("\"technology\":\"microsoft-visual-studio\""), $"Expected kebab-case 'microsoft-visual-studio', but got: {json}");
            
            // Verify it does NOT use PascalCase names
            Assert.That(json, Does.Not.Contain("\"Work\""), $"Should not contain PascalCase 'Work' in JSON, but got: {json}");
            Assert.That(json, Does.Not.Contain("\"Windows\""), $"Should not contain PascalCase 'Windows' in JSON, but got: {json}");
            Assert.That(json, Does.Not.Contain("\"Document\""), $"Should not contain PascalCase 'Document' in JSON, but got: {json}");
            Assert.That(json, Does.Not.Contain("\"MicrosoftVisualStudio\""), $"Should not contain PascalCase 'MicrosoftVisualStudio' in JSON, but got: {json}");
        }

        /// <summary>
        /// No serializer settings are passed, so the kebab-case strings must map back to enum
        /// members with the default Json.NET configuration plus whatever the model types themselves
        /// declare. Fields absent from the JSON, such as UserId or the times, keep their default
        /// values.
        /// </summary>
        [Test]
        public void AssistantCapturedActivity_Deserializes_TaxonomyWithEnumMemberValues()
        {
            // Arrange - JSON using enum member values (lowercase/kebab-case)
            var json = @"{
            ""id"": ""test-id"",
            ""taxonomy"": {
                ""domain"": ""work"",
                ""source"": ""windows"",
                ""category"": ""document"",
                ""technology"": ""microsoft-visual-studio""
            }
        }";

            // Act
            var activity = JsonConvert.DeserializeObject<AssistantCapturedActivity>(json);

            // Assert
            Assert.That(activity, Is.Not.Null);
            // The null-forgiving operators rest on the preceding Is.Not.Null assertions, which
            // stop the test before any dereference if the activity or its taxonomy is missing.
            Assert.That(activity!.Taxonomy, Is.Not.Null);
            Assert.That(activity.Taxonomy!.Domain, Is.EqualTo(Base.Enums.TaxonomyDomain.Work));
            Assert.That(activity.Taxonomy.Source, Is.EqualTo(Base.Enums.TaxonomySource.Windows));
            Assert.That(activity.Taxonomy.Category, Is.EqualTo(Base.Enums.TaxonomyCategory.Document));
            Assert.That(activity.Taxonomy.Technology, Is.EqualTo(Base.Enums.TaxonomyTechnology.MicrosoftVisualStudio));
        }

        [Test]
        public void AssistantCapturedActivity_RoundTrip_PreservesEnumValues()
        {
            // Arrange
            var originalActivity = new AssistantCapturedActivity
            {
                Id = "roundtrip-test",
                Taxonomy = new Base.Models.Taxonomy
                {
                    Domain = Base.Enums.TaxonomyDomain.Work,
                    Source = Base.Enums.TaxonomySource.Mobile,
                    Category = Base.Enums.TaxonomyCategory.Chat,
                    Technology = Base.Enums.TaxonomyTechnology.GoogleChrome
                }
            };

            // Act - Serialize and deserialize
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new StringEnumConverter() }
            };
            // Serialization uses the converter, but deserialization on the next line uses default
            // settings, so the round trip also confirms that both sides read and write the same
            // string form without sharing configuration.
            var json = JsonConvert.SerializeObject(originalActivity, jsonSerializerSettings);
            var deserializedActivity = JsonConvert.DeserializeObject<AssistantCapturedActivity>(json);

            // Assert
            Assert.That(deserializedActivity, Is.Not.Null);
            Assert.That(deserializedActivity!.Taxonomy, Is.Not.Null);
            // Mobile and GoogleChrome are used here, not the values from the first test, so the
            // round trip covers more members.
            Assert.That(deserializedActivity.Taxonomy!.Domain, Is.EqualTo(originalActivity.Taxonomy!.Domain));
            Assert.That(deserializedActivity.Taxonomy.Source, Is.EqualTo(originalActivity.Taxonomy.Source));
            Assert.That(deserializedActivity.Taxonomy.Category, Is.EqualTo(originalActivity.Taxonomy.Category));
            Assert.That(deserializedActivity.Taxonomy.Technology, Is.EqualTo(originalActivity.Taxonomy.Technology));
        }
    }
}
