/*
 * Tests how FeatureManager signs a user in across its registered providers and raises
 * FeatureFlagsReady with the collected results. Setup builds a fresh manager for each test with
 * two mocked providers that succeed by default. The payload test overrides those mocked sign-ins
 * after registration, because Moq resolves a setup when the call is made. The last test registers
 * real providers instead of mocks to check the outcome codes they report on success.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Moq;
using NUnit.Framework;
using NUnit.Framework.Legacy;
using Raldevan.Shared.Configuration.FeatureManager;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class FeatureManagerTests
{

    /// <summary>
    /// These fields are rebuilt in Setup before every test, so handlers and setups from one test
    /// never reach another.
    /// </summary>
    private Mock<ILogger> _loggerMock;
    private FeatureManager _featureManager;
    private Mock<IFeatureManagerProvider> _provider1Mock;
    private Mock<IFeatureManagerProvider> _provider2Mock;
    private Mock<IUser> _userMock;


    [SetUp]
    public void Setup()
    {
        _loggerMock = new Mock<ILogger>();
        _featureManager = new FeatureManager(_loggerMock.Object);

        _provider1Mock = new Mock<IFeatureManagerProvider>();
        _provider2Mock = new Mock<IFeatureManagerProvider>();
        _userMock = new Mock<IUser>();

        // Results expose a ProviderName, and the payload test compares it against these exact
        // strings.
        _provider1Mock.Setup(p => p.Name).Returns("Provider1");
        _provider1Mock.Setup(p => p.SignIn(It.IsAny<IUser>()))
            .ReturnsAsync(new FeatureSignInResult(_provider1Mock.Object, LoginReason.Successful, null));
        _provider2Mock.Setup(p => p.Name).Returns("Provider2");
        _provider2Mock.Setup(p => p.SignIn(It.IsAny<IUser>()))
            .ReturnsAsync(new FeatureSignInResult(_provider2Mock.Object, LoginReason.Successful, null));
        // Registration order fixes the order of the results: index 0 is Provider1 and index 1 is
        // Provider2, as the payload test asserts.
        _featureManager.RegisterFeatureProvider(_provider1Mock.Object);
        _featureManager.RegisterFeatureProvider(_provider2Mock.Object);

    }

    [Test]
    public async Task SignIn_Raises_FeatureFlagsReady_Event_Exactly_Once()
    {
        // Arrange
        int eventRaisedCount = 0;
        IList<IFeatureSignInResult>? receivedResults = null;

        _featureManager.FeatureFlagsReady += (sender, results) =>
        {
            eventRaisedCount++;
            receivedResults = results;
        };

        // Act
        IList<IFeatureSignInResult> signInResults = await _featureManager.SignIn(_userMock.Object);

        // Assert
        Assert.That(eventRaisedCount, Is.EqualTo(1), "FeatureFlagsReady event should be raised exactly once.");
        Assert.That(receivedResults, Is.Not.Null, "Event handler should have received results.");
        // Is.EqualTo on two lists compares them element by element, so this checks content only;
        // the last test uses Is.SameAs to check that they are the same instance.
        Assert.That(receivedResults, Is.EqualTo(signInResults), "Event payload should match the results returned by SignIn.");
        Assert.That(receivedResults?.Count, Is.EqualTo(2), "Event payload should contain results for both providers.");
    }

    [Test]
    public async Task SignIn_FeatureFlagsReady_Payload_Matches_Provider_Results()
    {
        // Arrange
        var provider1Result = new FeatureSignInResult(_provider1Mock.Object, LoginReason.Successful, null);
        // The second provider fails with ProviderError and a message, to show that a failed
        // provider still appears in the payload and that its ErrorMessage is carried through.
        var provider2Result = new FeatureSignInResult(_provider2Mock.Object, LoginReason.ProviderError, "Provider 2 failed");

        // These setups come later than the ones in Setup, and Moq uses the most recent matching
        // setup, so they take effect for this test only.
        _provider1Mock.Setup(p => p.SignIn(It.IsAny<IUser>())).ReturnsAsync(provider1Result);
        _provider2Mock.Setup(p => p.SignIn(It.IsAny<IUser>())).ReturnsAsync(provider2Result);

        IList<IFeatureSignInResult>? receivedResults = null;

        _featureManager.FeatureFlagsReady += (sender, results) =>
        {
            receivedResults = results;
        };

        // Act
        await _featureManager.SignIn(_userMock.Object);

        // Assert
        Assert.That(receivedResults, Is.Not.Null);
        Assert.That(receivedResults?.Count, Is.EqualTo(2));

        // Verify first result
        Assert.That(receivedResults?[0].LoginResult, Is.EqualTo(provider1Result.LoginResult));
        Assert.That(receivedResults?[0].ProviderName, Is.EqualTo("Provider1"));

        // Verify second result
        Assert.That(receivedResults?[1].LoginResult, Is.EqualTo(provider2Result.LoginResult));
        Assert.That(receivedResults?[1].ProviderName, Is.EqualTo("Provider2"));
        Assert.That(receivedResults?[1].ErrorMessage, Is.EqualTo(provider2Result.ErrorMessage));
    }

    [Test]
    public async Task SignIn_WithTheProgramsProviders_ReportsLoggedInForEach()
    {
        // The user manager accepts a sign-in only when every result is Logged_In, so the config
        // service's and the local file's success outcomes must both count as Logged_In.
        var featureManager = new FeatureManager(_loggerMock.Object);
        var statusManager = new Mock<IStatusManager>();
        // The config service client is a bare Mock.Of, so any member it is asked for returns its
        // default value.
        featureManager.RegisterFeatureProvider(new Raldevan.Shared.Configuration.FeatureManager.Providers.ConfigServiceProvider(
            _loggerMock.Object, Mock.Of<Raldevan.Shared.Configuration.IConfigServiceClient>(), statusManager.Object));
        // LocalFileProvider is given the same manager it is registered with.
        featureManager.RegisterFeatureProvider(new Raldevan.Shared.Configuration.FeatureManager.Providers.LocalFileProvider(_loggerMock.Object, featureManager));
        IList<IFeatureSignInResult>? ready = null;
        featureManager.FeatureFlagsReady += (_, results) => ready = results;

        var results = await featureManager.SignIn(_userMock.Object);

        Assert.That(results.Select(r => r.LoginResult), Is.EqualTo(new[] { LoginReason.Logged_In, LoginReason.Logged_In }));
        // The event must carry the very list that SignIn returned, not a copy.
        Assert.That(ready, Is.SameAs(results));
    }
}
