/*
 * Tests a flag-override provider that finds a settings path among command-line arguments and turns
 * JSON text into overrides grouped first by a top-level section name and then by flag name. The
 * static ParseLocalSettingsArg and ParseOverrides are called directly. The instance tests go
 * through LoadOverridesFromJson and then read the stored result back through
 * TryGetOverrideWithMergeInfo, GetAllOverrides and AllFlags. Each override carries a value and an
 * IsMerge marker, which is set only when the JSON uses a wrapper object whose "$merge" is true.
 * Every provider is built from the two mocks recreated before each test, with no expectations set
 * on them.
 */
using System;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class LocalFileProviderTests
    {
        /// <summary>
        /// Assigned with null! because NUnit runs Setup before every test, so the fields are never
        /// read while null. Loose mocks with no setups return default values for any call the
        /// provider makes on them.
        /// </summary>
        private Mock<ILogger> _loggerMock = null!;
        private Mock<IFeatureManager> _featureManagerMock = null!;

        [SetUp]
        public void Setup()
        {
            // Recreated for each test so that calls recorded by one test's mocks never carry over
            // into another.
            _loggerMock = new Mock<ILogger>();
            _featureManagerMock = new Mock<IFeatureManager>();
        }

        #region ParseLocalSettingsArg Tests

        [Test]
        public void ParseLocalSettingsArg_WithDoubleDashEquals_ReturnsPath()
        {
            // The path is joined to the switch by '=' inside one argument, and the next test
            // passes it as a separate following argument; both must give the same string. The
            // leading "app.exe" element does not match the switch and does not end up in the
            // result.
            var args = new[] { "app.exe", "--localsettings=C:\\path\\to\\settings.json" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\path\\to\\settings.json"));
        }

        [Test]
        public void ParseLocalSettingsArg_WithDoubleDashSpace_ReturnsPath()
        {
            var args = new[] { "app.exe", "--localsettings", "C:\\path\\to\\settings.json" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\path\\to\\settings.json"));
        }

        [Test]
        public void ParseLocalSettingsArg_WithForwardSlashColon_ReturnsPath()
        {
            // A slash prefix with a ':' separator is accepted alongside the double-dash '=' form
            // and yields the identical path.
            var args = new[] { "app.exe", "/localsettings:C:\\path\\to\\settings.json" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\path\\to\\settings.json"));
        }

        [Test]
        public void ParseLocalSettingsArg_WithForwardSlashSpace_ReturnsPath()
        {
            // The slash switch followed by the path as its own argument, the counterpart of the
            // double-dash space form above.
            var args = new[] { "app.exe", "/localsettings", "C:\\path\\to\\settings.json" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\path\\to\\settings.json"));
        }

        [Test]
        public void ParseLocalSettingsArg_WithQuotedPath_StripsQuotes()
        {
            // Quotes wrapping the part after '=' are removed while the spaces inside the path are
            // kept, so the raw argument ends in a quote character and the result does not.
            var args = new[] { "app.exe", "--localsettings=\"C:\\path with spaces\\settings.json\"" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\path with spaces\\settings.json"));
        }

        [Test]
        public void ParseLocalSettingsArg_NoLocalSettings_ReturnsNull()
        {
            // Unrelated switches, even ones followed by a value, yield null rather than being
            // mistaken for a path.
            var args = new[] { "app.exe", "--other-flag", "value" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.Null);
        }

        [Test]
        public void ParseLocalSettingsArg_LocalSettingsWithoutPath_ReturnsNull()
        {
            // The switch is the final argument, so no following element exists to take as the
            // path, and null comes back instead of an index failure.
            var args = new[] { "app.exe", "--localsettings" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.Null);
        }

        [Test]
        public void ParseLocalSettingsArg_EmptyArgs_ReturnsNull()
        {
            // An empty array also gives null, so callers must handle a missing path even when no
            // arguments are given at all.
            var args = Array.Empty<string>();

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.Null);
        }

        [Test]
        public void ParseLocalSettingsArg_CaseInsensitive_ReturnsPath()
        {
            // The switch name is matched ignoring case: "--LOCALSETTINGS" still yields the path,
            // and the path keeps its own casing.
            var args = new[] { "app.exe", "--LOCALSETTINGS=C:\\settings.json" };

            var result = LocalFileProvider.ParseLocalSettingsArg(args);

            Assert.That(result, Is.EqualTo("C:\\settings.json"));
        }

        #endregion

        #region ParseOverrides Tests

        [Test]
        public void ParseOverrides_SimpleReplaceOverride_ParsesCorrectly()
        {
            // Each top-level property names a section, and its child properties are flags. A plain
            // number such as 2.0 becomes a replace override, and Json.NET holds that literal as a
            // double, so the unwrapped JValue equals 2.0.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""minimumActivityDurationSeconds"": 2.0
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            Assert.That(result.ContainsKey("ConfigServiceProvider"), Is.True);
            Assert.That(result["ConfigServiceProvider"].ContainsKey("minimumActivityDurationSeconds"), Is.True);

            var ov = result["ConfigServiceProvider"]["minimumActivityDurationSeconds"];
            Assert.That(ov.IsMerge, Is.False);
            Assert.That(((JValue)ov.Value!).Value, Is.EqualTo(2.0));
        }

        [Test]
        public void ParseOverrides_BooleanOverride_ParsesCorrectly()
        {
            // A boolean false is kept as a real override and is not dropped the way null is, so a
            // stored false can switch a flag off.
            var json = JObject.Parse(@"{
            ""LaunchDarklyProvider"": {
                ""outlook-tracking-enabled"": false
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            Assert.That(result.ContainsKey("LaunchDarklyProvider"), Is.True);
            var ov = result["LaunchDarklyProvider"]["outlook-tracking-enabled"];
            Assert.That(ov.IsMerge, Is.False);
            Assert.That(((JValue)ov.Value!).Value, Is.False);
        }

        [Test]
        public void ParseOverrides_MergeArrayOverride_ParsesCorrectly()
        {
            // An object whose "$merge" is true is unwrapped. The stored Value is the "$items"
            // array itself, not the wrapper object, and IsMerge is set.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""newsite.com"", ""DisplayName"": ""New Site"" }
                    ]
                }
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            Assert.That(result.ContainsKey("ConfigServiceProvider"), Is.True);
            var ov = result["ConfigServiceProvider"]["agentWebsiteEntries"];
            Assert.That(ov.IsMerge, Is.True);
            Assert.That(ov.Value, Is.InstanceOf<JArray>());

            var items = (JArray)ov.Value!;
            Assert.That(items.Count, Is.EqualTo(1));
            Assert.That(items[0]["ApplicationName"]!.Value<string>(), Is.EqualTo("newsite.com"));
        }

        [Test]
        public void ParseOverrides_MergeWithoutItems_CreatesEmptyMerge()
        {
            // When "$items" is absent, the merge override still exists with an empty JArray as its
            // value, so readers can treat a merge value as an array in both cases.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true
                }
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            var ov = result["ConfigServiceProvider"]["agentWebsiteEntries"];
            Assert.That(ov.IsMerge, Is.True);
            Assert.That(ov.Value, Is.InstanceOf<JArray>());
            Assert.That(((JArray)ov.Value!).Count, Is.EqualTo(0));
        }

        [Test]
        public void ParseOverrides_NullValue_IsIgnored()
        {
            // A JSON null drops only that one flag; its sibling in the same section is still
            // stored.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""someFlag"": null,
                ""otherFlag"": true
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            Assert.That(result["ConfigServiceProvider"].ContainsKey("someFlag"), Is.False);
            Assert.That(result["ConfigServiceProvider"].ContainsKey("otherFlag"), Is.True);
        }

        [Test]
        public void ParseOverrides_MultipleProviders_ParsesAll()
        {
            // Sections are parsed independently, and each of the two yields its own inner
            // dictionary keyed by its own flags.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""flagA"": 1
            },
            ""LaunchDarklyProvider"": {
                ""flagB"": true
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            Assert.That(result.ContainsKey("ConfigServiceProvider"), Is.True);
            Assert.That(result.ContainsKey("LaunchDarklyProvider"), Is.True);
            Assert.That(result["ConfigServiceProvider"]["flagA"].IsMerge, Is.False);
            Assert.That(result["LaunchDarklyProvider"]["flagB"].IsMerge, Is.False);
        }

        [Test]
        public void ParseOverrides_ObjectReplaceOverride_ParsesCorrectly()
        {
            // A bare array without the wrapper is a replace, not a merge, and keeps both of its
            // elements; a merge happens only through the "$merge" wrapper.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": [
                    { ""ApplicationName"": ""site1.com"", ""DisplayName"": ""Site 1"" },
                    { ""ApplicationName"": ""site2.com"", ""DisplayName"": ""Site 2"" }
                ]
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            var ov = result["ConfigServiceProvider"]["agentWebsiteEntries"];
            Assert.That(ov.IsMerge, Is.False);
            Assert.That(ov.Value, Is.InstanceOf<JArray>());
            Assert.That(((JArray)ov.Value!).Count, Is.EqualTo(2));
        }

        [Test]
        public void ParseOverrides_MergeFalse_TreatedAsObject()
        {
            // With "$merge" false the object is not treated as a merge. The whole object becomes a
            // replace value of type JObject.
            var json = JObject.Parse(@"{
            ""ConfigServiceProvider"": {
                ""complexFlag"": {
                    ""$merge"": false,
                    ""property1"": ""value1"",
                    ""property2"": 42
                }
            }
        }");

            var result = LocalFileProvider.ParseOverrides(json);

            var ov = result["ConfigServiceProvider"]["complexFlag"];
            Assert.That(ov.IsMerge, Is.False);
            Assert.That(ov.Value, Is.InstanceOf<JObject>());
        }

        #endregion

        #region LoadOverridesFromJson Tests

        [Test]
        public void LoadOverridesFromJson_ValidJson_LoadsOverrides()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            // LoadOverridesFromJson takes raw text and fills the provider's store, which
            // TryGetOverrideWithMergeInfo then reads by section name and flag name.
            var json = @"{
            ""ConfigServiceProvider"": {
                ""testFlag"": 42
            }
        }";

            provider.LoadOverridesFromJson(json);

            Assert.That(provider.TryGetOverrideWithMergeInfo("ConfigServiceProvider", "testFlag", out var info), Is.True);
            Assert.That(info!.IsMerge, Is.False);
            // Json.NET reads integer literals as Int64, which is why the expected value is 42L.
            Assert.That(((Newtonsoft.Json.Linq.JValue)info.Value!).Value, Is.EqualTo(42L));
        }

        [Test]
        public void LoadOverridesFromJson_MergeOverride_LoadsWithMergeInfo()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            // The merge marker survives the load-and-lookup round trip, with the "$items" array as
            // the stored value.
            var json = @"{
            ""ConfigServiceProvider"": {
                ""arrayFlag"": {
                    ""$merge"": true,
                    ""$items"": [1, 2, 3]
                }
            }
        }";

            provider.LoadOverridesFromJson(json);

            Assert.That(provider.TryGetOverrideWithMergeInfo("ConfigServiceProvider", "arrayFlag", out var info), Is.True);
            Assert.That(info!.IsMerge, Is.True);
            Assert.That(info.Value, Is.InstanceOf<JArray>());
        }

        #endregion

        #region TryGetOverrideWithMergeInfo Tests

        [Test]
        public void TryGetOverrideWithMergeInfo_NonExistentSource_ReturnsFalse()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            provider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""testFlag"": 42
            }
        }");

            // The lookup returns false for an unknown section, even though the same flag name
            // exists under a different section.
            var result = provider.TryGetOverrideWithMergeInfo("NonExistentProvider", "testFlag", out _);

            Assert.That(result, Is.False);
        }

        [Test]
        public void TryGetOverrideWithMergeInfo_NonExistentFlag_ReturnsFalse()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            provider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""testFlag"": 42
            }
        }");

            // A known section with an unknown flag also returns false. The out value is discarded
            // because only the return value is checked.
            var result = provider.TryGetOverrideWithMergeInfo("ConfigServiceProvider", "nonExistentFlag", out _);

            Assert.That(result, Is.False);
        }

        #endregion

        #region GetAllOverrides Tests

        [Test]
        public void GetAllOverrides_ReturnsAllLoadedOverrides()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            // Three flags spread across two sections, so both the outer and inner counts can be
            // checked.
            provider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""flag1"": 1,
                ""flag2"": 2
            },
            ""LaunchDarklyProvider"": {
                ""flag3"": true
            }
        }");

            var allOverrides = provider.GetAllOverrides();

            // The result is nested: the outer count is the number of sections (2), and each inner
            // count is that section's flags, here 2 and 1, for three flags in total.
            Assert.That(allOverrides.Count, Is.EqualTo(2));
            Assert.That(allOverrides["ConfigServiceProvider"].Count, Is.EqualTo(2));
            Assert.That(allOverrides["LaunchDarklyProvider"].Count, Is.EqualTo(1));
        }

        #endregion

        #region AllFlags Tests

        [Test]
        public void AllFlags_ReturnsFormattedFlags()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            provider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""flag1"": ""value1""
            }
        }");

            // AllFlags is keyed by flag name alone, and the section is folded into Source as
            // "LocalFileProvider:" followed by the section name.
            var allFlags = provider.AllFlags();

            Assert.That(allFlags.ContainsKey("flag1"), Is.True);
            Assert.That(allFlags["flag1"].Source, Is.EqualTo("LocalFileProvider:ConfigServiceProvider"));
        }

        [Test]
        public void AllFlags_MergeOverride_IndicatesMerge()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            provider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""arrayFlag"": {
                    ""$merge"": true,
                    ""$items"": [1]
                }
            }
        }");

            var allFlags = provider.AllFlags();

            Assert.That(allFlags.ContainsKey("arrayFlag"), Is.True);
            // For a merge override, the Data text includes the word MERGE. Only that substring is
            // checked, not the full text.
            Assert.That(allFlags["arrayFlag"].Data?.ToString(), Does.Contain("MERGE"));
        }

        #endregion

        #region Provider Interface Tests

        [Test]
        public void Name_ReturnsLocalFileProvider()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);

            // The provider name equals the prefix that AllFlags puts in front of the section name
            // in Source.
            Assert.That(provider.Name, Is.EqualTo("LocalFileProvider"));
        }

        [Test]
        public void RequiresLogin_ReturnsTrue()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);

            // RequiresLogin reports true, and the SignIn test below shows the sign-in call
            // succeeding.
            Assert.That(provider.RequiresLogin, Is.True);
        }

        [Test]
        public async Task SignIn_ReturnsSuccess()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);
            var userMock = new Mock<IUser>();

            // Sign-in completes with a Successful result and no error message, even though the
            // mocked user has no setups and returns only defaults.
            var result = await provider.SignIn(userMock.Object);

            Assert.That(result.LoginResult == Base.Enums.LoginReason.Successful, Is.True);
            Assert.That(result.ErrorMessage, Is.Null);
        }

        [Test]
        public void GetFlag_ReturnsDefaultValue()
        {
            var provider = new LocalFileProvider(_loggerMock.Object, _featureManagerMock.Object);

            // No overrides are loaded here, so this shows only that GetFlag hands back the
            // supplied default when nothing has been stored.
            var result = provider.GetFlag("anyFlag", "defaultValue");

            Assert.That(result, Is.EqualTo("defaultValue"));
        }

        #endregion
    }
}
