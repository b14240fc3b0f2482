/*
 * Exercises SentryConnectivityService against a mocked INetworkManager, so no real network traffic
 * occurs. A fresh logger mock, network mock and service are built before every test. Each test
 * scripts what PingAsync returns, calls CheckConnectivityAsync with a DSN, and then checks the
 * boolean result and the exact ping that was sent. The cases cover a successful ping, a plain
 * failure, a failure whose message reports an authorization error, and DSNs that are empty, blank
 * or not URLs.
 */
using System.Net;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces.Networking;
using Raldevan.Shared.Sentry;
using Moq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class SentryConnectivityServiceTests
{
    private Mock<ILogger> _loggerMock;
    private Mock<INetworkManager> _networkManagerMock;
    private SentryConnectivityService _service;
    private const string ValidDsn = "https://public@sentry.example.com/1";

    /// <summary>
    /// Recreating the mocks for every test keeps the setups and recorded calls of one test out of
    /// the Verify checks of another.
    /// </summary>
    [SetUp]
    public void Setup()
    {
        _loggerMock = new Mock<ILogger>();
        _networkManagerMock = new Mock<INetworkManager>();
        _service = new SentryConnectivityService(_loggerMock.Object, _networkManagerMock.Object);
    }

    [Test]
    public async Task CheckConnectivityAsync_WithValidDsnAndSuccessfulConnection_ReturnsTrue()
    {
        // Arrange
        _networkManagerMock.Setup(n => n.PingAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>()))
            .ReturnsAsync(NetworkResult.Ok);

        // Act
        var result = await _service.CheckConnectivityAsync(ValidDsn);

        // Assert
        Assert.That(result, Is.True);
        // The https scheme with no explicit port leads to port 443. The timeout argument is
        // checked against the service's own public constant, so changing that constant does not
        // break this check.
        _networkManagerMock.Verify(n => n.PingAsync(
            "sentry.example.com", 
            443, 
            SentryConnectivityService.ConnectivityTimeoutSeconds), 
            Times.Once);
    }

    [Test]
    public async Task CheckConnectivityAsync_WithValidDsnAndFailedConnection_ReturnsFalse()
    {
        // Arrange
        _networkManagerMock.Setup(n => n.PingAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>()))
            .ReturnsAsync(NetworkResult.Fail("ping unsuccessful"));

        // Act
        var result = await _service.CheckConnectivityAsync(ValidDsn);

        // Assert
        Assert.That(result, Is.False);
        _networkManagerMock.Verify(n => n.PingAsync(
            "sentry.example.com", 
            443, 
            SentryConnectivityService.ConnectivityTimeoutSeconds), 
            Times.Once);
    }

    /// <summary>
    /// This setup differs from the plain failure test only in the failure message, yet the expected
    /// result flips to true, so the service's answer depends on the text of the failed result.
    /// </summary>
    [Test]
    public async Task CheckConnectivityAsync_WithAuthorizationError_ReturnsTrue()
    {
        // Arrange
        _networkManagerMock.Setup(n => n.PingAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>()))
            .ReturnsAsync(NetworkResult.Fail("401 Unauthorized"));

        // Act
        var result = await _service.CheckConnectivityAsync(ValidDsn);

        // Assert
        Assert.That(result, Is.True, "Authorization errors should be treated as reachable to avoid restart loops");
        _networkManagerMock.Verify(n => n.PingAsync(
            "sentry.example.com", 
            443, 
            SentryConnectivityService.ConnectivityTimeoutSeconds), 
            Times.Once);
    }

    [Test]
    public async Task CheckConnectivityAsync_WithNetworkException_ReturnsFalse()
    {
        // Arrange
        _networkManagerMock.Setup(n => n.PingAsync(It.IsAny<string>(), It.IsAny<int>(), It.IsAny<int>()))
            .ReturnsAsync(NetworkResult.Fail("network failure"));

        // Act
        var result = await _service.CheckConnectivityAsync(ValidDsn);

        // Assert
        Assert.That(result, Is.False);
        _networkManagerMock.Verify(n => n.PingAsync(
            "sentry.example.com", 
            443, 
            SentryConnectivityService.ConnectivityTimeoutSeconds), 
            Times.Once);
    }

    /// <summary>
    /// Null, empty and whitespace-only DSNs all take the same path and must yield false without
    /// throwing.
    /// </summary>
    [TestCase(null)]
    [TestCase("")]
    [TestCase(" ")]
    public async Task CheckConnectivityAsync_WithInvalidDsn_ReturnsFalse(string? dsn)
    {
        // Act
        var result = await _service.CheckConnectivityAsync(dsn);

        // Assert
        Assert.That(result, Is.False);
        _networkManagerMock.Verify(n => n.GetAsync(It.IsAny<Uri>(), It.IsAny<string>()), Times.Never);
    }

    /// <summary>
    /// A string with no scheme or host cannot be parsed as a URL, so the service must return false
    /// instead of attempting a request.
    /// </summary>
    [Test]
    public async Task CheckConnectivityAsync_WithMalformedDsn_ReturnsFalse()
    {
        // Arrange
        var malformedDsn = "invalid-url";

        // Act
        var result = await _service.CheckConnectivityAsync(malformedDsn);

        // Assert
        Assert.That(result, Is.False);
        _networkManagerMock.Verify(n => n.GetAsync(It.IsAny<Uri>(), It.IsAny<string>()), Times.Never);
    }
}
