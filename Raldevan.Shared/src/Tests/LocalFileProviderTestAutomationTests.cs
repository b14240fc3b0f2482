/*
 * Tests LocalFileProvider as an override layer above another registered provider. A Moq mock named
 * "ConfigServiceProvider" supplies production-like values. JSON keyed by that provider name is
 * loaded into the LocalFileProvider, and each test reads the flag back through
 * FeatureManager.GetFlag, passing the same provider name. The tests expect scalars to be replaced
 * outright. An array wrapped in an object with "$merge": true and "$items" is expected to be
 * appended to the mock's array, and a bare JSON array is expected to replace it. NUnit runs Setup
 * before every test, so each test starts with fresh mocks and no overrides from earlier tests.
 */
using Moq;
using NUnit.Framework;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Raldevan.Shared.Models;

namespace Raldevan.Shared.Tests
{
    /// <summary>
    /// Test automation scenarios for LocalFileProvider.
    /// 
    /// The LocalFileProvider earns its general-purpose complexity through one applied need:
    /// fast, isolated, deterministic test automation.
    /// 
    /// These tests demonstrate the three automation patterns:
    /// 1. Lowering thresholds to speed up tests
    /// 2. Merging test data into existing flags
    /// 3. Replacing arrays entirely for isolated tests
    /// </summary>
    [TestFixture]
    public class LocalFileProviderTestAutomationTests
    {
        /// <summary>
        /// These fields are rebuilt by Setup before each test, so a test can add GetFlag setups to
        /// the mock or load overrides without affecting the other tests.
        /// </summary>
        private Mock<ILogger> _loggerMock;
        /// <summary>
        /// The type is written with its namespace because FeatureManager is both the namespace
        /// segment and the class name in this reference.
        /// </summary>
        private Configuration.FeatureManager.FeatureManager _featureManager;
        private Mock<IFeatureManagerProvider> _configServiceProviderMock;
        private LocalFileProvider _localFileProvider;

        [SetUp]
        public void Setup()
        {
            _loggerMock = new Mock<ILogger>();
            _featureManager = new Configuration.FeatureManager.FeatureManager(_loggerMock.Object);
            
            // Setup mock config service with low-level flags
            _configServiceProviderMock = new Mock<IFeatureManagerProvider>();
            // This name must match the top-level key in every JSON override and the provider-name
            // argument of every GetFlag call below; if it changes here, it must change in all of
            // them.
            _configServiceProviderMock.Setup(p => p.Name).Returns("ConfigServiceProvider");
            // Sign-in resolves at once to a result that points back at this mock with
            // LoginReason.ForceAuthentication, so no real service is needed during registration or
            // lookup.
            _configServiceProviderMock.Setup(p => p.SignIn(It.IsAny<IUser>()))
                .ReturnsAsync(new FeatureSignInResult(_configServiceProviderMock.Object, LoginReason.ForceAuthentication));
            // AllFlags is empty, so the tests get their values only from the per-key GetFlag
            // setups each test adds.
            _configServiceProviderMock.Setup(p => p.AllFlags()).Returns(new Dictionary<string, IFeatureManagerItem>());
            
            // The mock is registered first and supplies the base values that the overrides apply
            // to.
            _featureManager.RegisterFeatureProvider(_configServiceProviderMock.Object);
            
            // Setup local file provider for test automation overrides
            _localFileProvider = new LocalFileProvider(_loggerMock.Object, _featureManager);
            // The LocalFileProvider is built with this same FeatureManager instance and then
            // registered with it, and the tests query that instance.
            _featureManager.RegisterFeatureProvider(_localFileProvider);
        }

        /// <summary>
        /// The mock returns a raw double here rather than a FeatureManagerItem. The default passed
        /// to GetFlag is also 5.0, so only a result of 1.0 shows that the override took effect
        /// rather than the mock value or the fallback.
        /// </summary>
        [Test]
        [Description("Test automation scenario: Lower minimum activity duration to speed up tests")]
        public void TestAutomation_LowerMinimumActivityDuration_WorksCorrectly()
        {
            // Arrange: ConfigService returns production value
            _configServiceProviderMock.Setup(p => p.GetFlag("minimumActivityDurationSeconds", It.IsAny<object>()))
                .Returns(5.0);  // Production default
            
            // Load test overrides from JSON
            var testJalnenexSettings = @"{
            ""ConfigServiceProvider"": {
                ""minimumActivityDurationSeconds"": 1.0
            }
        }";
            
            // Simulate test automation loading override via JSON
            _localFileProvider.LoadOverridesFromJson(testJalnenexSettings);
            
            // Act: FeatureManager.GetFlag should return the override value
            var result = _featureManager.GetFlag("minimumActivityDurationSeconds", 5.0, "ConfigServiceProvider");
            
            // Assert: Test should use 1-second duration instead of 5 seconds
            Assert.That(result, Is.EqualTo(1.0));
        }

        /// <summary>
        /// Two entries come from the mock and two from "$items", so a merge should yield 2 + 2 = 4
        /// entries, while a replace would yield only 2.
        /// </summary>
        [Test]
        [Description("Test automation scenario: Add test websites while keeping existing ones")]
        public void TestAutomation_AddTestWebsites_MergesWithExisting()
        {
            // Arrange: Setup existing website entries in ConfigService
            var existingWebsites = new[]
            {
                new WebsiteEntry { ApplicationName = "app.company.com", DisplayName = "Company App" },
                new WebsiteEntry { ApplicationName = "portal.company.com", DisplayName = "Portal" }
            };
            
            // The base array is wrapped in a FeatureManagerItem tagged with the provider name, and
            // that item is what the mock returns for this key.
            var configItem = new FeatureManagerItem("ConfigServiceProvider", existingWebsites);
            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(configItem);
            
            // Test automation adds test sites with merge=true
            var testJalnenexSettings = @"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""test.localhost"", ""DisplayName"": ""Test Site"" },
                        { ""ApplicationName"": ""automation.localhost"", ""DisplayName"": ""Automation Site"" }
                    ]
                }
            }
        }";
            
            // Overrides must be loaded before GetFlag runs, because the lookup in the Act step is
            // expected to see them.
            _localFileProvider.LoadOverridesFromJson(testJalnenexSettings);
            
            // Act: Get merged websites
            var result = _featureManager.GetFlag("agentWebsiteEntries", Array.Empty<WebsiteEntry>(), "ConfigServiceProvider");
            
            // Assert: Should have 4 total entries (2 original + 2 test)
            Assert.That(result.Length, Is.EqualTo(4));
            // These checks test each ApplicationName for presence only, so the order of the merged
            // entries is not checked.
            Assert.That(result.Any(e => e.ApplicationName == "app.company.com"), Is.True);
            Assert.That(result.Any(e => e.ApplicationName == "portal.company.com"), Is.True);
            Assert.That(result.Any(e => e.ApplicationName == "test.localhost"), Is.True);
            Assert.That(result.Any(e => e.ApplicationName == "automation.localhost"), Is.True);
        }

        /// <summary>
        /// Two base entries plus one merged item should give 3. The JSON item leaves out
        /// TitleBarPollingIntervalSeconds, and the assertions only check Process, so that field's
        /// value on the added entry is not tested.
        /// </summary>
        [Test]
        [Description("Test automation scenario: Add test applications while keeping existing ones")]
        public void TestAutomation_AddTestApplications_MergesWithExisting()
        {
            // Arrange: Setup existing application entries
            var existingApps = new[]
            {
                new WindowsApplicationEntry { Process = "excel", WindowTitle = "Microsoft Excel", TitleBarPollingIntervalSeconds = 5 },
                new WindowsApplicationEntry { Process = "outlook", WindowTitle = "Microsoft Outlook", TitleBarPollingIntervalSeconds = 5 }
            };
            
            // The mock returns the application array wrapped in a FeatureManagerItem, in the same
            // way as the website test.
            var configItem = new FeatureManagerItem("ConfigServiceProvider", existingApps);
            _configServiceProviderMock.Setup(p => p.GetFlag("agentWindowsApplicationEntries", It.IsAny<object>()))
                .Returns(configItem);
            
            // Test automation adds test applications
            var testJalnenexSettings = @"{
            ""ConfigServiceProvider"": {
                ""agentWindowsApplicationEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""Process"": ""testapp"", ""WindowTitle"": ""Test Application"" }
                    ]
                }
            }
        }";
            
            _localFileProvider.LoadOverridesFromJson(testJalnenexSettings);
            
            // Act: Get merged applications
            var result = _featureManager.GetFlag("agentWindowsApplicationEntries", Array.Empty<WindowsApplicationEntry>(), "ConfigServiceProvider");
            
            // Assert: Should have 3 total entries (2 original + 1 test)
            Assert.That(result.Length, Is.EqualTo(3));
            Assert.That(result.Any(e => e.Process == "excel"), Is.True);
            Assert.That(result.Any(e => e.Process == "outlook"), Is.True);
            Assert.That(result.Any(e => e.Process == "testapp"), Is.True);
        }

        /// <summary>
        /// One JSON object carries two scalar replacements and one array merge. The test expects
        /// each key to be handled on its own, without one override disturbing another.
        /// </summary>
        [Test]
        [Description("Test automation scenario: Combine multiple overrides in single file")]
        public void TestAutomation_CombinedOverrides_AllWorkCorrectly()
        {
            // Arrange: ConfigService returns production values
            _configServiceProviderMock.Setup(p => p.GetFlag("minimumActivityDurationSeconds", It.IsAny<object>()))
                .Returns(5.0);
            // The production idle time of 360.0 is expected to be replaced by the override value
            // of 30.0.
            _configServiceProviderMock.Setup(p => p.GetFlag("agentIdleTime", It.IsAny<object>()))
                .Returns(360.0);
            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(new FeatureManagerItem("ConfigServiceProvider", new[]
                {
                    new WebsiteEntry { ApplicationName = "existing.com", DisplayName = "Existing" }
                }));
            
            // Test automation loads multiple overrides via JSON
            var testJalnenexSettings = @"{
            ""ConfigServiceProvider"": {
                ""minimumActivityDurationSeconds"": 1.0,
                ""agentIdleTime"": 30.0,
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""test.local"", ""DisplayName"": ""Test"" }
                    ]
                }
            }
        }";
            
            // A single load applies all three overrides before any of the lookups run.
            _localFileProvider.LoadOverridesFromJson(testJalnenexSettings);
            
            // Act & Assert: All overrides should be applied
            var minDuration = _featureManager.GetFlag("minimumActivityDurationSeconds", 5.0, "ConfigServiceProvider");
            Assert.That(minDuration, Is.EqualTo(1.0));
            
            var idleTime = _featureManager.GetFlag("agentIdleTime", 360.0, "ConfigServiceProvider");
            Assert.That(idleTime, Is.EqualTo(30.0));
            
            // The explicit type argument has the same effect as the inferred one used in the other
            // tests. One base entry plus one merged item should give 2.
            var websites = _featureManager.GetFlag<WebsiteEntry[]>("agentWebsiteEntries", Array.Empty<WebsiteEntry>(), "ConfigServiceProvider");
            Assert.That(websites.Length, Is.EqualTo(2));
            Assert.That(websites.Any(e => e.ApplicationName == "existing.com"), Is.True);
            Assert.That(websites.Any(e => e.ApplicationName == "test.local"), Is.True);
        }

        /// <summary>
        /// No "$merge" wrapper is used; the value is a bare array. The three base entries should
        /// therefore be discarded in favour of the single test entry.
        /// </summary>
        [Test]
        [Description("Test automation scenario: Replace entire array when merge is not specified")]
        public void TestAutomation_ReplaceArrayForIsolatedTest_WorksCorrectly()
        {
            // Arrange: Setup original websites
            var originalWebsites = new[]
            {
                new WebsiteEntry { ApplicationName = "site1.com", DisplayName = "Site 1" },
                new WebsiteEntry { ApplicationName = "site2.com", DisplayName = "Site 2" },
                new WebsiteEntry { ApplicationName = "site3.com", DisplayName = "Site 3" }
            };
            
            var configItem = new FeatureManagerItem("ConfigServiceProvider", originalWebsites);
            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(configItem);
            
            // Test automation replaces array entirely (no merge flag)
            var testJalnenexSettings = @"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": [
                    { ""ApplicationName"": ""test-only.local"", ""DisplayName"": ""Test Only"" }
                ]
            }
        }";
            
            _localFileProvider.LoadOverridesFromJson(testJalnenexSettings);
            
            // Act: Get replaced websites
            var result = _featureManager.GetFlag("agentWebsiteEntries", Array.Empty<WebsiteEntry>(), "ConfigServiceProvider");
            
            // Assert: Should have only 1 entry (original entries replaced)
            Assert.That(result.Length, Is.EqualTo(1));
            // With exactly one entry left, index 0 must be the entry from the override, which
            // shows none of the base sites survived.
            Assert.That(result[0].ApplicationName, Is.EqualTo("test-only.local"));
        }
    }
}
