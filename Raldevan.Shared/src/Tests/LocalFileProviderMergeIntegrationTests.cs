/*
 * Checks how local JSON overrides in a LocalFileProvider change the flag values that
 * FeatureManager.GetFlag returns from a mocked provider named "ConfigServiceProvider". Setup
 * builds a fresh manager for each test and registers the mock first, then a LocalFileProvider
 * constructed with that same manager. Each test follows the same order: stub the mock's GetFlag
 * for one key, optionally load override JSON whose top-level key is the provider name, then call
 * GetFlag with a default and that name. The cases cover scalar replacement, whole-array
 * replacement, "$merge" appends, and the fallback to the provider's value when nothing is loaded.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Raldevan.Shared.Models;
using Moq;
using NUnit.Framework;
using System.Collections.Generic;

namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class LocalFileProviderMergeIntegrationTests
    {
        /// <summary>
        /// These fields are rebuilt in Setup before every test, so overrides loaded by one test
        /// never reach another.
        /// </summary>
        private Mock<ILogger> _loggerMock;
        private FeatureManager _featureManager;
        private Mock<IFeatureManagerProvider> _configServiceProviderMock;
        private LocalFileProvider _localFileProvider;

        [SetUp]
        public void Setup()
        {
            _loggerMock = new Mock<ILogger>();
            // The same logger mock is given to both the manager and the local provider.
            _featureManager = new FeatureManager(_loggerMock.Object);

            // Setup ConfigServiceProvider
            _configServiceProviderMock = new Mock<IFeatureManagerProvider>();
            // This name must match the top-level key in each override JSON and the third argument
            // of every GetFlag call, since those are how an override is tied to this provider.
            _configServiceProviderMock.Setup(p => p.Name).Returns("ConfigServiceProvider");
            // Sign-in is stubbed to resolve with a result that wraps the mock itself, with
            // LoginReason.VersionChanged, so no test depends on a real sign-in.
            _configServiceProviderMock.Setup(p => p.SignIn(It.IsAny<IUser>())).ReturnsAsync(new FeatureSignInResult(_configServiceProviderMock.Object, Base.Enums.LoginReason.VersionChanged, null));
            // AllFlags is stubbed with an empty dictionary, so flag values come only from the
            // per-key GetFlag stubs set up in each test.
            _configServiceProviderMock.Setup(p => p.AllFlags()).Returns(new Dictionary<string, IFeatureManagerItem>());
            _featureManager.RegisterFeatureProvider(_configServiceProviderMock.Object);

            // Setup LocalFileProvider
            _localFileProvider = new LocalFileProvider(_loggerMock.Object, _featureManager);
            // The local provider is registered after the mock and holds a reference to the same
            // manager it is registered with.
            _featureManager.RegisterFeatureProvider(_localFileProvider);
        }

        [Test]
        public void GetFlag_ReplaceOverride_ReturnsLocalValue()
        {
            // Arrange
            var defaultValue = 60.0;
            // The provider value equals the 60.0 default, so a result of 2.0 can only come from
            // the local override.
            var providerValue = (double)60;

            // It.IsAny<object>() lets this stub match whatever default the manager passes through
            // to the provider.
            _configServiceProviderMock.Setup(p => p.GetFlag("minimumActivityDurationSeconds", It.IsAny<object>()))
                .Returns(providerValue);

            // Act: Load local override
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""minimumActivityDurationSeconds"": 2.0
            }
        }");

            // Because the default is a double, the override 2.0 is compared as a double.
            var result = _featureManager.GetFlag("minimumActivityDurationSeconds", defaultValue, "ConfigServiceProvider");

            // Assert: Should return local override value
            Assert.That(result, Is.EqualTo(2.0));
        }

        /// <summary>
        /// An object holding "$merge": true and "$items" is expected to append its items after the
        /// provider's array rather than replace it.
        /// </summary>
        [Test]
        public void GetFlag_MergeArrayOverride_AppendsItems()
        {
            // Arrange
            var providerArray = new[]
            {
            new WebsiteEntry { ApplicationName = "existing.com", DisplayName = "Existing Site" }
        };

            // The default is empty, so any entries in the result must come from the provider or
            // the override.
            var defaultArray = new WebsiteEntry[] { };

            // Here the mock returns a FeatureManagerItem wrapping the array, where the scalar
            // tests return the bare value.
            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(new FeatureManagerItem("ConfigServiceProvider", providerArray));

            // Act: Load local merge override
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""newsite.com"", ""DisplayName"": ""New Site"" }
                    ]
                }
            }
        }");

            // With a WebsiteEntry[] default, the call returns a WebsiteEntry array, which is why
            // Length and indexing work below.
            var result = _featureManager.GetFlag("agentWebsiteEntries", defaultArray, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.Not.Null);
            // One provider entry plus one merged item gives 2.
            Assert.That(result.Length, Is.EqualTo(2));
            // Provider entries come first and merged items follow.
            Assert.That(result[0].ApplicationName, Is.EqualTo("existing.com"));
            Assert.That(result[1].ApplicationName, Is.EqualTo("newsite.com"));
        }

        /// <summary>
        /// A plain JSON array, without the "$merge" wrapper, is expected to replace the provider's
        /// array entirely.
        /// </summary>
        [Test]
        public void GetFlag_ReplaceArrayOverride_ReplacesEntireArray()
        {
            // Arrange
            var providerArray = new[]
            {
            new WebsiteEntry { ApplicationName = "existing.com", DisplayName = "Existing Site" },
            new WebsiteEntry { ApplicationName = "another.com", DisplayName = "Another Site" }
        };

            var defaultArray = new WebsiteEntry[] { };

            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(new FeatureManagerItem("ConfigServiceProvider", providerArray));

            // Act: Load local replacement array
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": [
                    { ""ApplicationName"": ""replaced.com"", ""DisplayName"": ""Replaced Site"" }
                ]
            }
        }");

            var result = _featureManager.GetFlag("agentWebsiteEntries", defaultArray, "ConfigServiceProvider");

            // Assert: Should only contain the replacement
            Assert.That(result, Is.Not.Null);
            // Two provider entries are dropped and one replacement remains.
            Assert.That(result.Length, Is.EqualTo(1));
            Assert.That(result[0].ApplicationName, Is.EqualTo("replaced.com"));
        }

        [Test]
        public void GetFlag_NoLocalOverride_ReturnsProviderValue()
        {
            // Arrange
            var defaultValue = 60.0;
            // 30.0 differs from the 60.0 default, so the assertion shows the provider's value was
            // used and not the default.
            var providerValue = 30.0;

            _configServiceProviderMock.Setup(p => p.GetFlag("minimumActivityDurationSeconds", It.IsAny<object>()))
                .Returns(providerValue);

            // Act: No local override loaded

            var result = _featureManager.GetFlag("minimumActivityDurationSeconds", defaultValue, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.EqualTo(30.0));
        }

        /// <summary>
        /// Merging onto an empty provider array should still work and yield only the local items.
        /// </summary>
        [Test]
        public void GetFlag_MergeWithEmptyProviderArray_ReturnsOnlyLocalItems()
        {
            // Arrange
            var providerArray = new WebsiteEntry[] { };
            var defaultArray = new WebsiteEntry[] { };

            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(new FeatureManagerItem("ConfigServiceProvider", providerArray));

            // Act: Load local merge override
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""newsite.com"", ""DisplayName"": ""New Site"" }
                    ]
                }
            }
        }");

            // Zero provider entries plus one merged item gives 1.
            var result = _featureManager.GetFlag("agentWebsiteEntries", defaultArray, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.Not.Null);
            Assert.That(result.Length, Is.EqualTo(1));
            Assert.That(result[0].ApplicationName, Is.EqualTo("newsite.com"));
        }

        /// <summary>
        /// Several "$items" should all be appended in their JSON order.
        /// </summary>
        [Test]
        public void GetFlag_MergeMultipleItems_AppendsAllItems()
        {
            // Arrange
            var providerArray = new[]
            {
            new WebsiteEntry { ApplicationName = "existing.com", DisplayName = "Existing" }
        };

            var defaultArray = new WebsiteEntry[] { };

            _configServiceProviderMock.Setup(p => p.GetFlag("agentWebsiteEntries", It.IsAny<object>()))
                .Returns(new FeatureManagerItem("ConfigServiceProvider", providerArray));

            // Act: Load local merge with multiple items
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""agentWebsiteEntries"": {
                    ""$merge"": true,
                    ""$items"": [
                        { ""ApplicationName"": ""site1.com"", ""DisplayName"": ""Site 1"" },
                        { ""ApplicationName"": ""site2.com"", ""DisplayName"": ""Site 2"" },
                        { ""ApplicationName"": ""site3.com"", ""DisplayName"": ""Site 3"" }
                    ]
                }
            }
        }");

            var result = _featureManager.GetFlag("agentWebsiteEntries", defaultArray, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.Not.Null);
            // One provider entry plus three merged items gives 4.
            Assert.That(result.Length, Is.EqualTo(4));
            // Index 0 keeps the provider entry, and indexes 1 to 3 follow the "$items" order
            // site1, site2, site3.
            Assert.That(result[0].ApplicationName, Is.EqualTo("existing.com"));
            Assert.That(result[1].ApplicationName, Is.EqualTo("site1.com"));
            Assert.That(result[2].ApplicationName, Is.EqualTo("site2.com"));
            Assert.That(result[3].ApplicationName, Is.EqualTo("site3.com"));
        }

        [Test]
        public void GetFlag_BooleanOverride_OverridesCorrectly()
        {
            // Arrange
            var defaultValue = true;
            // Provider and default are both true, so a false result can only come from the
            // override.
            var providerValue = (object)true;

            _configServiceProviderMock.Setup(p => p.GetFlag("featureEnabled", It.IsAny<object>()))
                .Returns(providerValue);

            // Act: Load local boolean override
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""featureEnabled"": false
            }
        }");

            // The bool default makes the JSON false come back as a bool that Is.False can check.
            var result = _featureManager.GetFlag("featureEnabled", defaultValue, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.False);
        }

        [Test]
        public void GetFlag_IntegerOverride_OverridesCorrectly()
        {
            // Arrange
            var defaultValue = 60;
            // Provider and default are both 60, so the result 5 can only come from the override.
            var providerValue = (object)60;

            _configServiceProviderMock.Setup(p => p.GetFlag("pollingInterval", It.IsAny<object>()))
                .Returns(providerValue);

            // Act: Load local integer override
            _localFileProvider.LoadOverridesFromJson(@"{
            ""ConfigServiceProvider"": {
                ""pollingInterval"": 5
            }
        }");

            // The int default means the JSON number 5 is expected back as an int equal to 5.
            var result = _featureManager.GetFlag("pollingInterval", defaultValue, "ConfigServiceProvider");

            // Assert
            Assert.That(result, Is.EqualTo(5));
        }
    }
}
