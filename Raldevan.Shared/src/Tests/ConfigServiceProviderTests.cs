/*
 * Exercises ConfigServiceProvider, which is built with a logger, a config service client and a
 * status manager and gets its user, auth, environment, feature and network dependencies later
 * through Initialize. The flag tests load entries through ApplyDataBaseConfig and read them back
 * with GetFlag and AllFlags without calling Initialize. The refresh test stubs the status manager
 * and current user and calls Initialize before awaiting RefreshAsync. The ConvertToTaxonomy tests
 * reach that non-public method by reflection and check how strings from the config service become
 * taxonomy enums.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Raldevan.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Configuration;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Configuration.FeatureManager.Providers;
using Moq;
using NUnit.Framework;
using NUnit.Framework.Legacy;
using Newtonsoft.Json.Linq;
namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class ConfigServiceProviderTests
    {
        /// <summary>
        /// Moq mocks are loose by default, so any member a test does not set up returns its default
        /// value, such as false or null, instead of throwing.
        /// </summary>
        private Mock<ILogger> _loggerMock;
        private Mock<IConfigServiceClient> _clientMock;
        private Mock<IStatusManager> _statusManagerMock;
        private ConfigServiceProvider _provider;

        /// <summary>
        /// Runs before every test, so each test gets new mocks and a provider with an empty flag
        /// store; flags applied in one test cannot leak into another.
        /// </summary>
        [SetUp]
        public void SetUp()
        {
            _loggerMock = new Mock<ILogger>();
            _clientMock = new Mock<IConfigServiceClient>();
            _statusManagerMock = new Mock<IStatusManager>();

            _provider = new ConfigServiceProvider(
            _loggerMock.Object,
            _clientMock.Object,
            _statusManagerMock.Object);
        }

        /// <summary>
        /// Contains no assertions: the test passes as long as Initialize accepts the five mocked
        /// dependencies without throwing.
        /// </summary>
        [Test]
        public void Initialize_SetsDependencies()
        {
            // Arrange
            var userManagerMock = new Mock<IUserManager>();
            var auth0ClientMock = new Mock<IAuth0Client>();
            var raldevanEnvironmentMock = new Mock<IRaldevanEnvironment>();
            var featureManagerMock = new Mock<IFeatureManager>();
            var networkManagerMock = new Mock<INetworkManager>();

            // Act
            _provider.Initialize(
                userManagerMock.Object,
                auth0ClientMock.Object,
                raldevanEnvironmentMock.Object,
                featureManagerMock.Object,
                networkManagerMock.Object
            );
        }
        /// <summary>
        /// The provider comes fresh from SetUp with no flags applied, so the lookup misses and the
        /// supplied fallback "default" comes back unchanged.
        /// </summary>
        [Test]
        public void GetFlag_WhenFlagDoesNotExist_ReturnsDefault()
        {
            // Act
            var value = _provider.GetFlag("nonexistent", "default");

            // Assert
            ClassicAssert.AreEqual("default", value);
        }
        [Test]
        public void AllFlags_ReturnsAllSetFlags()
        {
            // Arrange
            var item = new FeatureManagerItem("test", "value");
            // The target-typed new() builds whatever collection type ApplyDataBaseConfig declares
            // for its parameter, and the collection initializer fills it with the single entry.
            _provider.ApplyDataBaseConfig(new()
                {
                    { "flag1", item }
                });

            // Act
            var result = _provider.AllFlags();

            // Assert
            ClassicAssert.AreEqual(1, result.Count);
            ClassicAssert.IsTrue(result.ContainsKey("flag1"));
        }
        /// <summary>
        /// Stubs the three conditions the test name lists: internet connected, capture not
        /// suspended, and a non-null current user. The config service client mock is left
        /// unconfigured, and the test asserts only that RefreshAsync returns true, not which client
        /// calls were made.
        /// </summary>
        [Test]
        public async Task Refresh_WhenStatusNotSuspendedAndConnectedAndAuthorized_CallsLoadConfigMethods()
        {
            /// Arrange
            var userManagerMock = new Mock<IUserManager>();
            var auth0ClientMock = new Mock<IAuth0Client>();
            var featureManagerMock = new Mock<IFeatureManager>();
            var networkManagerMock = new Mock<INetworkManager>();

            // Simulate allowed state
            _statusManagerMock.Setup(x => x.IsInternetConnected()).Returns(true);
            _statusManagerMock.Setup(x => x.ShouldSuspendCapture()).Returns(false);

            // Simulate user not null
            userManagerMock.Setup(u => u.CurrentUser).Returns(Mock.Of<IUser>());

            // Initialize runs before RefreshAsync so that the provider holds the stubbed user
            // manager; the environment argument is null in this test.
            _provider.Initialize(
                userManagerMock.Object,
                auth0ClientMock.Object,
                null,
                featureManagerMock.Object,
                networkManagerMock.Object
            );
            var result = await _provider.RefreshAsync();

            // Assert
            ClassicAssert.IsTrue(result);
        }

        [Test]
        public void Name_ShouldReturnClassName()
        {
            ClassicAssert.AreEqual("ConfigServiceProvider", _provider.Name);
        }

        [Test]
        public void RequiresLogin_ShouldReturnTrue()
        {
            ClassicAssert.IsTrue(_provider.RequiresLogin);
        }

        [Test]
        public void AllFlags_ShouldReturnEmptyDictionary_WhenNoFlagsSet()
        {
            // A provider with no applied config returns an empty, non-null dictionary, so callers
            // can count or enumerate it without a null check.
            var flags = _provider.AllFlags();
            ClassicAssert.IsNotNull(flags);
            ClassicAssert.IsEmpty(flags);
        }


        [Test]
        public void ApplyDataBaseConfig_ShouldUpsertFlags()
        {
            var config = new Dictionary<string, IFeatureManagerItem>
            {
                { "testFlag", new FeatureManagerItem("source", "value") }
            };

            _provider.ApplyDataBaseConfig(config);

            // The fallback here is null, so a non-null result can only come from the entry just
            // applied, not from the default.
            var value = _provider.GetFlag("testFlag", null);
            ClassicAssert.IsNotNull(value);
        }

        [Test]
        public void ApplyDataBaseConfig_UpsertsSettingsCorrectly()
        {
            // Arrange - simulate settings format from config service
            var enabledApps = new JArray { "app1", "app2" };

            var agentLoggingEndpointItem = new FeatureManagerItem("source", "value");

            // The stored value can be a JArray as well as a string; the assertions below check
            // only that both keys are present, not their values.
            var agentWebsiteEntriesItem = new FeatureManagerItem("source", enabledApps);

            var config = new Dictionary<string, IFeatureManagerItem>
            {
                // These use the feature name as the key directly
                { "agentLoggingEndpoint", agentLoggingEndpointItem },
                { "agentWebsiteEntries", agentWebsiteEntriesItem }
            };
            // Act
            _provider.ApplyDataBaseConfig(config);

            // Assert - verify items were stored
            var allFlags = _provider.AllFlags();
            // A count of exactly 2 also shows that the two keys were stored as separate entries
            // and that nothing else was added.
            ClassicAssert.AreEqual(2, allFlags.Count);
            ClassicAssert.IsTrue(allFlags.ContainsKey("agentLoggingEndpoint"));
            ClassicAssert.IsTrue(allFlags.ContainsKey("agentWebsiteEntries"));
        }

        [Test]
        public void ConvertToTaxonomy_ParsesEnumMemberAttributeValues_ReturnsCorrectTaxonomy()
        {
            // This test verifies that ConvertToTaxonomy correctly parses EnumMember attribute values
            // When config service sends "microsoft-teams" (EnumMember value), it should be parsed to TaxonomyTechnology.MicrosoftTeams
            
            // Arrange - EnumMember values as config service would send them
            var tuple = new TaxonomyTuple<string, string, string, string, string>(
                "productivity",  // domain EnumMember value
                "windows",       // source EnumMember value
                "communication", // category EnumMember value
                "microsoft-teams", // technology EnumMember value
                "manual"         // confidence EnumMember value
            );

            // Act
            // Use reflection to access the non-public ConvertToTaxonomy method
            var method = typeof(ConfigServiceProvider).GetMethod("ConvertToTaxonomy", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // GetMethod with these flags returns null if ConvertToTaxonomy is renamed, made public
            // or made static, so this check turns such a change into a clear failure message
            // instead of a NullReferenceException.
            ClassicAssert.IsNotNull(method, "ConvertToTaxonomy method should exist");
            
            // Invoke passes the tuple as the single argument. The as cast yields null rather than
            // throwing if the return value is not a Taxonomy, and the next assertion catches that.
            var result = method.Invoke(_provider, new object[] { tuple }) as Taxonomy;

            // Assert
            ClassicAssert.IsNotNull(result, "ConvertToTaxonomy should return a Taxonomy object");
            // Only Technology is checked, although domain, source, category and confidence strings
            // are also supplied.
            ClassicAssert.AreEqual(TaxonomyTechnology.MicrosoftTeams, result.Technology, 
                "Technology should be parsed from 'microsoft-teams' EnumMember value to MicrosoftTeams enum");
        }

        [Test]
        public void ConvertToTaxonomy_ParsesMultipleEnumMemberValues_ReturnsCorrectTaxonomy()
        {
            // This test verifies parsing of multiple different technologies with EnumMember values
            
            // Test with google-chrome (another kebab-case value)
            var tuple1 = new TaxonomyTuple<string, string, string, string, string>(
                "productivity", "web", "communication", "google-chrome", "manual");
            
            var method = typeof(ConfigServiceProvider).GetMethod("ConvertToTaxonomy", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Unlike the first ConvertToTaxonomy test, this one does not check the method lookup,
            // so a missing method surfaces here as a NullReferenceException. Any exception thrown
            // inside ConvertToTaxonomy arrives wrapped in a TargetInvocationException.
            var  result1 = method.Invoke(_provider, new object[] { tuple1 }) as Taxonomy;

            // Assert
            ClassicAssert.IsNotNull(result1);
            ClassicAssert.AreEqual(TaxonomyTechnology.GoogleChrome, result1.Technology,
                "Technology should be parsed from 'google-chrome' EnumMember value to GoogleChrome enum");
        }

        [Test]
        public void ConvertToTaxonomy_WithInvalidEnumMemberValue_ReturnsNullForThatField()
        {
            // Test that invalid values don't crash but return null
            
            var tuple = new TaxonomyTuple<string, string, string, string, string>(
                "productivity", "web", "communication", "invalid-technology-value", "manual");
            
            var method = typeof(ConfigServiceProvider).GetMethod("ConvertToTaxonomy", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var result = method.Invoke(_provider, new object[] { tuple }) as Taxonomy;

            // Assert
            ClassicAssert.IsNotNull(result);
            // An unmatched technology string yields a Taxonomy whose Technology is null, rather
            // than an exception or a null result overall, which also shows that the property is
            // nullable.
            ClassicAssert.IsNull(result.Technology, 
                "Technology should be null when EnumMember value doesn't match any enum value");
        }
    }
}
