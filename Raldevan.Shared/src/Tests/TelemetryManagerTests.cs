/*
 * Checks that TelemetryManager starts with OpenTelemetry disabled and that DisableTelemetryAsync
 * logs as expected on first and repeated calls. The environment is mocked as non-dev "prd". The
 * private enabled flag is read through reflection, because the tests observe it without any public
 * accessor.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Telemetry;
using Moq;
using NUnit.Framework;
using System.Diagnostics;
using System.Reflection;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class TelemetryManagerTests
{
    private Mock<ILogger> _loggerMock = null!;
    private Mock<IFeatureManager> _featureManagerMock = null!;
    private Mock<IRaldevanEnvironment> _raldevanEnvironmentMock = null!;
    private TelemetryManager _telemetryManager = null!;

    // Helper method to access private fields for assertion purposes
    private bool IsOtelEnabled(TelemetryManager manager)
    {
        // The field is looked up by name; if it is missing the lookup yields null, and the helper
        // falls back to false.
        var field = typeof(TelemetryManager).GetField("_otelEnabled", BindingFlags.NonPublic | BindingFlags.Instance);
        return (bool)(field?.GetValue(manager) ?? false);
    }

        [SetUp]
        public void Setup()
        {
            _loggerMock = new Mock<ILogger>();
            _featureManagerMock = new Mock<IFeatureManager>();
            _raldevanEnvironmentMock = new Mock<IRaldevanEnvironment>();
    
            // Setup default environment to Production to avoid dev logic interference initial tests
            _raldevanEnvironmentMock.Setup(e => e.Name).Returns("prd");
            _raldevanEnvironmentMock.Setup(e => e.IsDev).Returns(false);

            _telemetryManager = new TelemetryManager(_loggerMock.Object, _featureManagerMock.Object, _raldevanEnvironmentMock.Object);
        }

    [TearDown]
    public void TearDown()
    {
        _telemetryManager?.Dispose();
    }

    [Test]
    public void InitialState_TelemetryIsDisabled()
    {
        // Assert
        Assert.That(IsOtelEnabled(_telemetryManager), Is.False, "Telemetry should be disabled initially.");
        
        // Verify StartActivity returns null when disabled
        var activity = _telemetryManager.StartActivity("test", ActivityKind.Internal);
        // While disabled, StartActivity is expected to hand back no Activity at all.
        Assert.That(activity, Is.Null, "StartActivity should return null when disabled.");
    }

    [Test]
    public async Task DisableTelemetry_Success_DisablesAndLogs()
    {
        // Act
        await _telemetryManager.DisableTelemetryAsync();

        // Assert
        Assert.That(IsOtelEnabled(_telemetryManager), Is.False);
        
        // A successful disable must log at least one Info message and no Error.
        _loggerMock.Verify(l => l.Info(It.IsAny<string>()), Times.AtLeastOnce());
        _loggerMock.Verify(l => l.Error(It.IsAny<Exception>(), It.IsAny<string>()), Times.Never());
    }

    [Test]
    public async Task DisableTelemetry_CalledTwice_LogsAlreadyDisabled()
    {
        // Act
        await _telemetryManager.DisableTelemetryAsync();
        // The second call finds telemetry already off, so the debug message is expected exactly
        // once.
        await _telemetryManager.DisableTelemetryAsync();

        // Assert
        _loggerMock.Verify(l => l.Debug("Telemetry is already disabled."), Times.Once);
    }
}
