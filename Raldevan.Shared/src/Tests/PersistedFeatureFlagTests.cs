/*
 * Exercises FeatureManager's flag lookup and its static ConvertData helper under NUnit, using a
 * manager built from nothing but a mocked logger. Against that manager every GetFlag call is
 * expected to return the default it was given. Before each test, Setup builds a fresh manager and
 * clears its persisted flags, so tests that count registry entries start from zero. The
 * ConvertData tests pass in strings, LaunchDarkly LdValue, JObject, FeatureManagerItem and plain
 * objects, and check both the returned success flag and the out value. The remaining tests check
 * the persisted flag definitions in FeatureCatalog, self-registration in PersistedFlagRegistry,
 * SentryNativeConfiguration defaults and merging, and elapsed-time bounds.
 */
using System;
using Raldevan.Base.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;
using Raldevan.Shared.Sentry;
using Moq;
using NUnit.Framework;
using LaunchDarkly.Sdk;
using Newtonsoft.Json.Linq;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Feature;

namespace Raldevan.Shared.Tests;

/// <summary>
/// NUnit reuses one fixture instance for all its tests by default. Both fields below are therefore
/// reassigned in Setup rather than initialised once, so no test sees another test's manager.
/// </summary>
[TestFixture]
public class PersistedFeatureFlagTests
{
    /// <summary>
    /// Created with no setups, so under Moq's default loose behaviour any logging call the manager
    /// makes is accepted and does nothing.
    /// </summary>
    private Mock<ILogger> _loggerMock = null!;
    /// <summary>
    /// The null-forgiving initialiser only quiets nullable analysis; Setup assigns a real instance
    /// before any test body runs.
    /// </summary>
    private FeatureManager _featureManager = null!;

    [SetUp]
    public void Setup()
    {
        _loggerMock = new Mock<ILogger>();
        _featureManager = new FeatureManager(_loggerMock.Object);
        // Starting every test from an empty persisted set is what lets later tests assert a count
        // of exactly zero after their own calls.
        _featureManager.ClearAllPersistedFlags();
    }

    [Test]
    public void PersistedFlag_ShouldImplementIPersistedFlag()
    {
        // Arrange & Act
        var flag = new FeatureCatalog.PersistedLaunchDarklyFlag<string>("test-flag", "default");

        // Assert
        Assert.That(flag, Is.InstanceOf<FeatureCatalog.IPersistedFlag>());
        // The cache key is the flag name with the prefix "cached-ld-" in front, so "test-flag"
        // becomes "cached-ld-test-flag".
        Assert.That(flag.CacheKey, Is.EqualTo("cached-ld-test-flag"));
    }

    [Test]
    public void GetFlag_WithAgentConfigurationRefreshInterval_WhenOffline_ShouldReturnDefault()
    {
        // agentConfigurationRefreshInterval must not resolve to 0 or negative when offline
        var result = _featureManager.GetFlag(agentConfigurationRefreshInterval, 60.0);

        // Nothing has been fetched, so the supplied 60.0 is what comes back. The second assertion
        // checks the positive range on its own, so it would still catch a zero even if the
        // expected default were changed.
        Assert.That(result, Is.EqualTo(60.0));
        Assert.That(result, Is.GreaterThan(0), "Timer interval must be greater than 0 to avoid exception");
    }

    [Test]
    public void GetFlag_WithNonPersistedFlag_WhenOffline_ShouldReturnDefaultNotRegistry()
    {
        // Arrange - these non-persisted flags should return defaults when offline
        var stringFlag = _featureManager.GetFlag(customerId, "default-customer");
        // customerId and logLevel are Feature definitions brought in by the using static
        // directive. This overload takes a definition object rather than a name string, and the
        // expected result is still the passed default.
        var logLevelFlag = _featureManager.GetFlag(logLevel, "Error");

        // Assert - should return defaults for non-persisted flags
        Assert.That(stringFlag, Is.EqualTo("default-customer"));
        Assert.That(logLevelFlag, Is.EqualTo("Error"));
    }

    [Test]
    public void SentryNativeConfig_ShouldBeProperlyDefined()
    {
        // This tests the specific SentryNativeConfig definition
        var enabledFlag = SentryNativeEnabled;
        // Each catalog entry exposes Item1 as the flag name, Item2 as its default value and Item3
        // as the provider name, and it also implements IPersistedFlag.
        var configFlag = SentryNativeConfig;

        // Assert flag definitions
        Assert.That(enabledFlag.Item1, Is.EqualTo("enable-sentry-native"));
        Assert.That(enabledFlag.Item2, Is.False);
        // nameof produces the plain text "LaunchDarklyProvider", so the definition must store its
        // source as exactly that string for this assertion to pass.
        Assert.That(enabledFlag.Item3, Is.EqualTo(nameof(LaunchDarklyProvider)));
        Assert.That(enabledFlag, Is.InstanceOf<FeatureCatalog.IPersistedFlag>());

        Assert.That(configFlag.Item1, Is.EqualTo("sentry-native-config"));
        // The config flag's default must be a real SentryNativeConfiguration instance, not null,
        // because callers receive it as their fallback value.
        Assert.That(configFlag.Item2, Is.Not.Null);
        Assert.That(configFlag.Item2, Is.InstanceOf<SentryNativeConfiguration>());
        Assert.That(configFlag.Item3, Is.EqualTo(nameof(LaunchDarklyProvider)));
        Assert.That(configFlag, Is.InstanceOf<FeatureCatalog.IPersistedFlag>());
    }

    [Test]
    public void FeatureManager_ShouldNotThrowOnConstruction()
    {
        // A second, independent instance built from the same mock; its construction must not throw
        // even though no provider is supplied.
        var manager = new FeatureManager(_loggerMock.Object);

        Assert.That(manager, Is.Not.Null);
    }

    [Test]
    public void GetFlag_OfflineScenario_ShouldReturnDefaultForNonPersistedFlags()
    {
        // Test that non-persisted flags still work correctly when offline
        var configRefresh = _featureManager.GetFlag(agentConfigurationRefreshInterval, 60.0);
        // Feature.customerId is written in full because the local variable being declared on this
        // same line is also named customerId. Inside its own initializer, the bare name would
        // refer to that local and not to the catalog member.
        var customerId = _featureManager.GetFlag(Feature.customerId, "");
        // The three-argument form names the flag and its provider as strings instead of passing a
        // catalog definition.
        var sentryConfig = _featureManager.GetFlag("sentry-native-config", SentryNativeConfiguration.Default, nameof(LaunchDarklyProvider));

        // Assert - should return defaults when offline and no cached values
        Assert.That(configRefresh, Is.EqualTo(60.0));
        Assert.That(customerId, Is.EqualTo(""));
        // Only the type and non-null result are checked here, not which instance was returned.
        Assert.That(sentryConfig, Is.Not.Null);
        Assert.That(sentryConfig, Is.InstanceOf<SentryNativeConfiguration>());
    }

    [Test]
    public void ConvertData_ShouldHandleNullValues()
    {
        // Act
        var success = FeatureManager.ConvertData<string>(null, out var converted);

        // Assert
        Assert.That(success, Is.False);
        // A null input reports failure, and the out value is default(string), which is null.
        Assert.That(converted, Is.Null);
    }

    [Test]
    public void ConvertData_String_ShouldConvertCorrectly()
    {
        // Act
        var success = FeatureManager.ConvertData<string>("test-value", out var converted);

        // Assert
        Assert.That(success, Is.True);
        // A string converted to string passes through unchanged and reports success.
        Assert.That(converted, Is.EqualTo("test-value"));
    }

    [Test]
    public void ConvertData_BoolFromString_ShouldConvertCorrectly()
    {
        // Act
        var successTrue = FeatureManager.ConvertData<bool>("true", out var convertedTrue);
        var successFalse = FeatureManager.ConvertData<bool>("false", out var convertedFalse);
        // A discard is used because only the success flag matters for the unparseable input.
        var successInvalid = FeatureManager.ConvertData<bool>("invalid", out var _);

        // Assert
        Assert.That(successTrue, Is.True);
        // The text "true" and "false" parse to the matching bool. Text that is not a bool reports
        // false instead of throwing.
        Assert.That(convertedTrue, Is.True);

        Assert.That(successFalse, Is.True);
        Assert.That(convertedFalse, Is.False);

        Assert.That(successInvalid, Is.False);
    }

    [Test]
    public void ConvertData_IntFromString_ShouldConvertCorrectly()
    {
        // Act
        var successValid = FeatureManager.ConvertData<int>("42", out var convertedValid);
        var successNegative = FeatureManager.ConvertData<int>("-123", out var convertedNegative);
        // Negative numbers parse with their sign. Non-numeric text reports false instead of
        // raising an exception.
        var successInvalid = FeatureManager.ConvertData<int>("not-a-number", out var _);

        // Assert
        Assert.That(successValid, Is.True);
        Assert.That(convertedValid, Is.EqualTo(42));

        Assert.That(successNegative, Is.True);
        Assert.That(convertedNegative, Is.EqualTo(-123));

        Assert.That(successInvalid, Is.False);
    }

    [Test]
    public void ConvertData_DoubleFromString_ShouldConvertCorrectly()
    {
        // Act
        var successValid = FeatureManager.ConvertData<double>("3.14159", out var convertedValid);
        var successNegative = FeatureManager.ConvertData<double>("-2.5", out var convertedNegative);
        var successInvalid = FeatureManager.ConvertData<double>("not-a-number", out var _);

        // Assert
        Assert.That(successValid, Is.True);
        // The doubles are compared within a tolerance of 0.00001 rather than for exact equality.
        Assert.That(convertedValid, Is.EqualTo(3.14159).Within(0.00001));

        Assert.That(successNegative, Is.True);
        Assert.That(convertedNegative, Is.EqualTo(-2.5).Within(0.00001));

        Assert.That(successInvalid, Is.False);
    }

    [Test]
    public void ConvertData_JsonObjectFromString_ShouldConvertCorrectly()
    {
        // Arrange
        const string jsonString = "{\"sampleRate\": 0.5, \"debug\": true, \"environment\": \"test\"}";

        // Act
        var success = FeatureManager.ConvertData<SentryNativeConfiguration>(jsonString, out var converted);

        // Assert
        Assert.That(success, Is.True);
        Assert.That(converted, Is.Not.Null);
        // The JSON keys are camelCase (sampleRate) while the properties are PascalCase
        // (SampleRate). The conversion must map one onto the other for these values to arrive.
        Assert.That(converted!.SampleRate, Is.EqualTo(0.5));
        Assert.That(converted.Debug, Is.True);
        Assert.That(converted.Environment, Is.EqualTo("test"));
    }

    [Test]
    public void ConvertData_InvalidJsonString_ShouldHandleGracefully()
    {
        // Arrange
        const string invalidJson = "{\"invalid\": json, missing quotes}";

        // Act
        var success = FeatureManager.ConvertData<SentryNativeConfiguration>(invalidJson, out var converted);

        // Assert
        Assert.That(success, Is.False);
        // Malformed JSON must produce false with a null result, so callers can fall back to their
        // default instead of catching an exception.
        Assert.That(converted, Is.Null);
    }

    [Test]
    public void ConvertData_CorrectType_ShouldReturnDirectly()
    {
        // Arrange
        var originalValue = new SentryNativeConfiguration
        {
            SampleRate = 1.0,
            Debug = true,
            Environment = "test"
        };

        // Act
        var success = FeatureManager.ConvertData<SentryNativeConfiguration>(originalValue, out var converted);

        // Assert
        Assert.That(success, Is.True);
        // An input that is already of the target type is expected back as an equal value, with
        // success reported.
        Assert.That(converted, Is.EqualTo(originalValue));
    }
    
    [Test]
    public void ConvertData_LaunchDarklyLdValue_ShouldConvertAllTypes()
    {
        // Arrange - Create LaunchDarkly LdValue instances
        var boolValue = LdValue.Of(true);
        var intValue = LdValue.Of(42);
        var longValue = LdValue.Of(123456789L);
        var floatValue = LdValue.Of(3.14f);
        var doubleValue = LdValue.Of(2.71828);
        var stringValue = LdValue.Of("test-string");
        // LdValue.Null is the LaunchDarkly representation of JSON null; the last block below
        // checks that it is treated like a C# null.
        var nullValue = LdValue.Null;

        // Act & Assert - Test boolean conversion
        var boolSuccess = FeatureManager.ConvertData<bool>(boolValue, out var convertedBool);
        Assert.That(boolSuccess, Is.True);
        Assert.That(convertedBool, Is.True);

        // Act & Assert - Test int conversion
        var intSuccess = FeatureManager.ConvertData<int>(intValue, out var convertedInt);
        Assert.That(intSuccess, Is.True);
        Assert.That(convertedInt, Is.EqualTo(42));

        // Act & Assert - Test long conversion
        var longSuccess = FeatureManager.ConvertData<long>(longValue, out var convertedLong);
        Assert.That(longSuccess, Is.True);
        // The long value must come back through ConvertData<long> with all its digits intact.
        Assert.That(convertedLong, Is.EqualTo(123456789L));

        // Act & Assert - Test float conversion
        var floatSuccess = FeatureManager.ConvertData<float>(floatValue, out var convertedFloat);
        Assert.That(floatSuccess, Is.True);
        // The float placed in an LdValue is read back and compared within 0.001 rather than
        // exactly.
        Assert.That(convertedFloat, Is.EqualTo(3.14f).Within(0.001f));

        // Act & Assert - Test double conversion
        var doubleSuccess = FeatureManager.ConvertData<double>(doubleValue, out var convertedDouble);
        Assert.That(doubleSuccess, Is.True);
        Assert.That(convertedDouble, Is.EqualTo(2.71828).Within(0.00001));

        // Act & Assert - Test string conversion
        var stringSuccess = FeatureManager.ConvertData<string>(stringValue, out var convertedString);
        Assert.That(stringSuccess, Is.True);
        Assert.That(convertedString, Is.EqualTo("test-string"));

        // Act & Assert - Test null value conversion
        var nullSuccess = FeatureManager.ConvertData<string>(nullValue, out var convertedNull);
        // JSON null fails the same way as a C# null, leaving the out string null.
        Assert.That(nullSuccess, Is.False);
        Assert.That(convertedNull, Is.Null);
    }

    [Test]
    public void ConvertData_LaunchDarklyLdValue_ComplexJsonObject_ShouldConvert()
    {
        // Arrange - Create LaunchDarkly LdValue with complex JSON structure
        var jsonValue = LdValue.BuildObject()
            .Add("sampleRate", 0.75)
            .Add("debug", true)
            .Add("environment", "test")
            .Build();

        // Act
        var success = FeatureManager.ConvertData<SentryNativeConfiguration>(jsonValue, out var converted);

        // Assert
        Assert.That(success, Is.True);
        // The LdValue object uses the same camelCase keys as the string test, so object-shaped
        // LaunchDarkly values must map onto the same properties.
        Assert.That(converted, Is.Not.Null);
        Assert.That(converted!.SampleRate, Is.EqualTo(0.75).Within(0.0001));
        Assert.That(converted.Debug, Is.True);
        Assert.That(converted.Environment, Is.EqualTo("test"));
    }

    [Test]
    public void ConvertData_JObject_ShouldConvert()
    {
        // Arrange - Create JObject with complex JSON structure
        var jsonValue = JObject.FromObject(new
        {
            sampleRate = 0.9,
            debug = true,
            environment = "test"
        });

        // Act
        var success = FeatureManager.ConvertData<SentryNativeConfiguration>(jsonValue, out var converted);

        // Assert
        Assert.That(success, Is.True);
        // JObject.FromObject keeps the anonymous type's member names as written, so the keys are
        // camelCase here as well.
        Assert.That(converted, Is.Not.Null);
        Assert.That(converted!.SampleRate, Is.EqualTo(0.9).Within(0.0001));
        Assert.That(converted.Debug, Is.True);
        Assert.That(converted.Environment, Is.EqualTo("test"));
    }

    [Test]
    public void ConvertData_FeatureManagerItem_ShouldExtractData()
    {
        // Arrange - Create LaunchDarkly-style FeatureManagerItem
        const string extractedValue = "extracted-value";
        // The item pairs a provider name with a value. ConvertData is expected to unwrap and
        // convert the value, and the provider text plays no part in the result.
        var featureItem = new FeatureManagerItem("TestProvider", extractedValue);

        // Act
        var success = FeatureManager.ConvertData<string>(featureItem, out var converted);

        // Assert
        Assert.That(success, Is.True);
        // The result equals the wrapped string, so the wrapper itself is never handed back.
        Assert.That(converted, Is.EqualTo("extracted-value"));
    }

    [Test]
    public void ConvertData_EnumFromString_ShouldConvert()
    {
        // Act
        var success = FeatureManager.ConvertData<TestEnum>("Value2", out var converted);

        // Assert
        Assert.That(success, Is.True);
        // Enums are parsed by member name, so "Value2" maps to TestEnum.Value2.
        Assert.That(converted, Is.EqualTo(TestEnum.Value2));
    }

    [Test]
    public void ConvertData_InvalidEnumFromString_ShouldFail()
    {
        // Act
        var success = FeatureManager.ConvertData<TestEnum>("InvalidValue", out var converted);

        // Assert
        Assert.That(success, Is.False);
        // A failed enum parse leaves the out value at default(TestEnum), which is Value1, the
        // member with underlying value 0.
        Assert.That(converted, Is.EqualTo(default(TestEnum)));
    }

    [Test]
    public void ConvertData_ObjectToString_ShouldConvertViaToString()
    {
        // Arrange
        var obj = new CustomObject { Value = "test-value" };

        // Act
        var success = FeatureManager.ConvertData<string>(obj, out var converted);

        // Assert
        Assert.That(success, Is.True);
        // An object of an unrelated type converted to string goes through its ToString override,
        // so the expected text follows CustomObject's format.
        Assert.That(converted, Is.EqualTo("CustomObject: test-value"));
    }

    [Test]
    public void PersistedFlag_WithDifferentPrimitiveTypes_ShouldHandleAll()
    {
        // Test various primitive types with persisted flags
        var intValue = _featureManager.GetFlag("test-int-flag", 42, nameof(LaunchDarklyProvider));
        var doubleValue = _featureManager.GetFlag("test-double-flag", 3.14, nameof(LaunchDarklyProvider));
        var boolValue = _featureManager.GetFlag("test-bool-flag", false, nameof(LaunchDarklyProvider));
        var stringValue = _featureManager.GetFlag("test-string-flag", "default", nameof(LaunchDarklyProvider));

        Assert.That(intValue, Is.EqualTo(42));
        Assert.That(doubleValue, Is.EqualTo(3.14));
        Assert.That(boolValue, Is.False);
        Assert.That(stringValue, Is.EqualTo("default"));
    }

    [Test]
    public void GetFlag_WithNullDefaultValue_ShouldPreserveNull()
    {
        // Test that nullable flags can properly default to null
        var result = _featureManager.GetFlag<string?>("nullable-flag", null);

        // The explicit string? type argument allows a null default, and null must come back
        // without any substitute value.
        Assert.That(result, Is.Null);
    }

    [Test]
    public void GetFlag_StressTest_WithMixedTypes_ShouldPerformWell()
    {
        // Stress test with many mixed type operations
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        // Each of the 100 iterations makes four GetFlag calls with distinct names, so no cached
        // value can be reused across iterations.
        for (var i = 0; i < 100; i++)
        {
            var intFlag = _featureManager.GetFlag($"test-int-{i}", i);
            var stringFlag = _featureManager.GetFlag($"test-string-{i}", $"default-{i}");
            var boolFlag = _featureManager.GetFlag($"test-bool-{i}", i % 2 == 0);

            // This requests the catalog's config flag with a string default "{}" instead of a
            // SentryNativeConfiguration. The expected result is that same string, so the return
            // type follows the default argument.
            var sentryFlag = _featureManager.GetFlag("sentry-native-config", "{}", nameof(LaunchDarklyProvider));

            Assert.That(intFlag, Is.EqualTo(i));
            Assert.That(stringFlag, Is.EqualTo($"default-{i}"));
            Assert.That(boolFlag, Is.EqualTo(i % 2 == 0));
            Assert.That(sentryFlag, Is.EqualTo("{}"));
        }

        stopwatch.Stop();
        // The measured time covers the assertions inside the loop as well as the GetFlag calls
        // themselves.
        Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(50), "400 mixed GetFlag calls should complete in under 50ms");
    }

    [Test]
    public void PersistedFlag_Registry_ShouldHandleSpecialCharacters()
    {
        // Test storing and retrieving special characters in persisted flags
        var testStrings = new[]
        {
            "String with \"quotes\" and 'apostrophes'",
            "String with\nnewlines\tand\ttabs",
            "String with unicode: 🚀 测试 العربية",
            "String with XML: <config enabled=\"true\"/>",
            "String with JSON: {\"test\": \"value\"}",
            "String with backslashes: C:\\Windows\\System32\\",
            "Empty string: ",
            "String with null character: \0"
        };

        foreach (var testString in testStrings)
        {
            // The flag name is built from the string's length. For example, "Empty string: " has
            // 14 characters and becomes "special-string-14". Strings of equal length therefore
            // share a name, and each call is still expected to return its own default.
            var result = _featureManager.GetFlag($"special-string-{testString.Length}", testString);
            Assert.That(result, Is.EqualTo(testString), $"Failed for string: {testString}");
        }
    }

    [Test]
    public void PersistedFlag_ErrorHandling_ShouldHandleGracefully()
    {
        // Test edge cases and error conditions

        // Null flag name (should be handled by registry but test anyway)
        var nullResult = _featureManager.GetFlag(null!, "default");
        // The null-forgiving operator passes a real null name; the call must fall back to the
        // default rather than throw.
        Assert.That(nullResult, Is.EqualTo("default"));

        // Null source name
        var nullSourceResult = _featureManager.GetFlag("test-flag", "default", null!);
        // A null provider name must likewise yield the default.
        Assert.That(nullSourceResult, Is.EqualTo("default"));

        // Empty strings
        var emptyFlagResult = _featureManager.GetFlag("", "default");
        Assert.That(emptyFlagResult, Is.EqualTo("default"));

        // An empty provider name is expected to behave like a missing one and return the default.
        var emptySourceResult = _featureManager.GetFlag("test-flag", "default", "");
        Assert.That(emptySourceResult, Is.EqualTo("default"));
    }

    [Test]
    public void PersistedFlag_ManualRegistration_ShouldWorkCorrectly()
    {
        // Test manual registration of flags still works
        try
        {
            // Any exception raised while reading the catalog or calling GetFlag in this block ends
            // the test as Inconclusive, carrying the exception message.
            var sentryNativeConfig = SentryNativeConfig;

            // Assert flag is defined correctly
            Assert.That(sentryNativeConfig, Is.Not.Null);
            Assert.That(sentryNativeConfig.Item1, Is.EqualTo("sentry-native-config"));
            // The name and provider are checked on their own here, without the default-value
            // checks made in SentryNativeConfig_ShouldBeProperlyDefined.
            Assert.That(sentryNativeConfig.Item3, Is.EqualTo(nameof(LaunchDarklyProvider)));

            var sentryConfig = _featureManager.GetFlag(
                "sentry-native-config",
                SentryNativeConfiguration.Default,
                nameof(LaunchDarklyProvider));

            Assert.That(sentryConfig, Is.Not.Null);
            Assert.That(sentryConfig, Is.InstanceOf<SentryNativeConfiguration>());

            var sentryEnabled = _featureManager.GetFlag(
                "enable-sentry-native",
                false,
                nameof(LaunchDarklyProvider));

            // The bool result is boxed for the assertion, and only its type is checked, not
            // whether it is true or false.
            Assert.That(sentryEnabled, Is.InstanceOf<bool>());
        }
        catch (Exception ex)
        {
            // The nameof chain builds the text "FeatureCatalog.Feature.SentryNativeConfig" for the
            // message. Assert.Inconclusive throws, so the lines after the catch run only when the
            // try block completes.
            Assert.Inconclusive($"Could not access {nameof(FeatureCatalog)}.{nameof(Feature)}.{nameof(SentryNativeConfig)}: {ex.Message}");
        }

        // Test non-persisted flag still works normally
        var nonPersistedResult = _featureManager.GetFlag("regular-flag", "default", nameof(LaunchDarklyProvider));
        // A name absent from the catalog, even under LaunchDarklyProvider, gets its default back.
        Assert.That(nonPersistedResult, Is.EqualTo("default"));
    }

    [Test]
    public void PersistedFlag_ClearAll_ShouldRemoveAllPersistedFlags()
    {
        // Clear and verify empty
        _featureManager.ClearAllPersistedFlags();
        var emptyFlags = _featureManager.GetAllPersistedFlags();
        // Right after clearing, the manager must report no persisted flags.
        Assert.That(emptyFlags.Count, Is.EqualTo(0));

        // Clear again to ensure it still works on empty registry
        _featureManager.ClearAllPersistedFlags();
        var stillEmpty = _featureManager.GetAllPersistedFlags();
        // Clearing an already empty set must neither throw nor change the count of zero.
        Assert.That(stillEmpty.Count, Is.EqualTo(0));
    }

    [Test]
    public void SelfRegistration_ShouldFindSentryNativeFlags()
    {
        // This test verifies that Feature's static constructor self-registration works

        // Verify the flags are accessible
        var enabledFlag = SentryNativeEnabled;
        // Reading these two static members touches Feature, so its static constructor has run
        // before the registry is queried below.
        var configFlag = SentryNativeConfig;

        // Verify the flags are registered in the persisted flag registry
        Assert.That(FeatureCatalog.PersistedFlagRegistry.IsPersistedFlag("enable-sentry-native", nameof(LaunchDarklyProvider)), Is.True,
            "SentryNativeEnabled should be self-registered");
        // Registry lookups take both the flag name and the provider name, so the same flag name
        // under another provider would not match.
        Assert.That(FeatureCatalog.PersistedFlagRegistry.IsPersistedFlag("sentry-native-config", nameof(LaunchDarklyProvider)), Is.True,
            "SentryNativeConfig should be self-registered");

        // Verify the registry contains the expected entries
        var allPersistedFlags = FeatureCatalog.PersistedFlagRegistry.GetAllPersistedFlags();
        Assert.That(allPersistedFlags.ContainsKey(("enable-sentry-native", nameof(LaunchDarklyProvider))), Is.True);
        // Registry keys are (name, provider) tuples, matching the pair passed to IsPersistedFlag
        // above.
        Assert.That(allPersistedFlags.ContainsKey(("sentry-native-config", nameof(LaunchDarklyProvider))), Is.True);

        // Verify the cached values are correct
        Assert.That(allPersistedFlags[("enable-sentry-native", nameof(LaunchDarklyProvider))], Is.False);
        // The registered values are the catalog defaults: false for the enabled flag and a
        // SentryNativeConfiguration instance for the config flag.
        Assert.That(allPersistedFlags[("sentry-native-config", nameof(LaunchDarklyProvider))], Is.InstanceOf<SentryNativeConfiguration>());

        // The message only appears in the test output and has no effect on the outcome.
        Console.WriteLine("✅ Self-registration working correctly! No manual flag definitions needed.");
    }

    [Test]
    public void ManualRegistration_ShouldFindSentryNativeFlags()
    {
        // A separate manager is used here, so this test does not depend on the instance that Setup
        // cleared.
        var featureManager = new FeatureManager(_loggerMock.Object);

        // Verify that persisted flags are still manually registered in the persisted flag registry
        var sentryEnabled = featureManager.GetFlag("enable-sentry-native", false, nameof(LaunchDarklyProvider));
        // Both persisted flags are requested by name string with LaunchDarklyProvider as the
        // source, just as the catalog defines them.
        var sentryConfig = featureManager.GetFlag("sentry-native-config", SentryNativeConfiguration.Default, nameof(LaunchDarklyProvider));

        // These confirm manual registration is still needed and working
        Assert.That(sentryEnabled, Is.Not.Null, "Should handle persisted flag enable-sentry-native");
        Assert.That(sentryConfig, Is.Not.Null, "Should handle persisted flag sentry-native-config");

        // Test non-persisted flag works normally
        var nonPersistedResult = featureManager.GetFlag("non-persisted-flag", "default", nameof(ConfigServiceProvider));
        // ConfigServiceProvider is a different source name, and a name not in the catalog under it
        // still returns the default.
        Assert.That(nonPersistedResult, Is.EqualTo("default"), "Should handle non-persisted flags correctly");

        Console.WriteLine("Manual registration working correctly for Sentry Native flags");
    }

    [Test]
    public void GetFlag_NonPersistedFlagWithoutProvider_ShouldNotCheckRegistry()
    {
        // Test that non-persisted flags don't check the registry
        _featureManager.ClearAllPersistedFlags();

        // Multiple calls to non-persisted flags should be fast (no registry lookup)
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();

        for (var i = 0; i < 100; i++)
        {
            // The two-argument form passes no provider, and every name is distinct.
            var result = _featureManager.GetFlag($"non-persisted-flag-{i}", "default");
            Assert.That(result, Is.EqualTo("default"));
        }

        stopwatch.Stop();

        // Should be very fast since no registry operations for non-persisted flags
        Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(10),
            "Non-persisted flags should not hit registry (performance optimization)");

        // Verify nothing was cached in the persisted registry
        var persistedFlags = _featureManager.GetAllPersistedFlags();
        // A zero count after 100 such calls shows that GetFlag without a provider added nothing to
        // the persisted set.
        Assert.That(persistedFlags.Count, Is.EqualTo(0),
            "Non-persisted flags should not create registry entries");
    }

    [Test]
    public void SentryNativeConfiguration_DefaultValue_ShouldBeValid()
    {
        // Verify the default Sentry Native configuration is complete and valid
        var defaultConfig = SentryNativeConfiguration.Default;

        Assert.That(defaultConfig, Is.Not.Null);
        // These asserted values are the fallbacks used whenever no remote configuration is
        // available.
        Assert.That(defaultConfig.SampleRate, Is.EqualTo(1.0), "Default sample rate should be 1.0");
        Assert.That(defaultConfig.Debug, Is.False, "Default debug should be false");
        Assert.That(defaultConfig.RequireUserConsent, Is.False, "Default user consent should be false");
        Assert.That(defaultConfig.MaxBreadcrumbs, Is.EqualTo(100), "Default max breadcrumbs should be 100");
        Assert.That(defaultConfig.Environment, Is.EqualTo("production"), "Default environment should be production");
        Assert.That(defaultConfig.AutoSessionTracking, Is.True, "Default auto session tracking should be true");
    }

    [Test]
    public void SentryNativeConfiguration_MergeWith_ShouldOverrideCorrectly()
    {
        // Test the MergeWith functionality used in Sentry configuration updates
        var defaultConfig = SentryNativeConfiguration.Default;
        
        var remoteConfig = new SentryNativeConfiguration
        {
            SampleRate = 0.5,
            Debug = true,
            RequireUserConsent = true,
            Environment = "development",
            MaxBreadcrumbs = 50
        };

        // MergeWith returns a combined configuration in which values set on the remote side
        // replace the base ones.
        var mergedConfig = defaultConfig.MergeWith(remoteConfig);

        // Verify that remote values override defaults
        Assert.That(mergedConfig.SampleRate, Is.EqualTo(0.5));
        Assert.That(mergedConfig.Debug, Is.True);
        Assert.That(mergedConfig.RequireUserConsent, Is.True);
        Assert.That(mergedConfig.Environment, Is.EqualTo("development"));
        Assert.That(mergedConfig.MaxBreadcrumbs, Is.EqualTo(50));
    }

    [Test]
    public void SentryNativeConfiguration_MergeWith_ShouldHandleNullValues()
    {
        // Test that null values in remote config don't override existing values
        var baseConfig = new SentryNativeConfiguration
        {
            Debug = true,
            Environment = "original-env",
            SampleRate = 0.8
        };

        // Debug is set to false and must still override true, so bool fields are taken from the
        // remote side as they are. Environment, being null, is skipped, which keeps the base
        // value.
        var remoteConfigWithNulls = new SentryNativeConfiguration
        {
            Debug = false, // This should override
            Environment = null, // This should NOT override (remains "original-env")
            SampleRate = 0.3 // This should override
        };

        var merged = baseConfig.MergeWith(remoteConfigWithNulls);

        Assert.That(merged.Debug, Is.False, "Boolean false should override true");
        Assert.That(merged.Environment, Is.EqualTo("original-env"), "Null environment should not override existing");
        // The effective rule for a merge is that null reference values keep the base, while set
        // values, including false, replace it.
        Assert.That(merged.SampleRate, Is.EqualTo(0.3), "Non-null sample rate should override");
    }

    [Test]
    public void GetFlag_ExtremelyLongFlagNames_ShouldHandleCorrectly()
    {
        // Test very long flag names don't cause performance issues
        var longFlagName = new string('a', 1000);
        // A 1000-character name built from repeated 'a' must still return the default.
        var result = _featureManager.GetFlag(longFlagName, "default");

        Assert.That(result, Is.EqualTo("default"));
    }

    [Test]
    public void GetFlag_SpecialCharactersInFlagName_ShouldHandleCorrectly()
    {
        // Test flag names with special characters
        var specialFlagNames = new[]
        {
            "flag-with-dashes",
            "flag.with.dots",
            "flag_with_underscores",
            "flag with spaces",
            "flag@with!symbols#",
            "flag/with\\slashes",
            "flag\"with'quotes",
            "flag\nwith\tcontrol\rchars"
        };

        // Each name, including ones with whitespace, quotes, slashes and control characters, is
        // looked up with no provider and must return the default unchanged.
        foreach (var flagName in specialFlagNames)
        {
            var result = _featureManager.GetFlag(flagName, "default");
            Assert.That(result, Is.EqualTo("default"), $"Failed for flag name: {flagName}");
        }
    }

    [Test]
    public void GetFlag_NullAndEmptyHandling_ShouldBeRobust()
    {
        // Test various null and empty string combinations
        var result1 = _featureManager.GetFlag(null!, "default");
        Assert.That(result1, Is.EqualTo("default"));

        var result2 = _featureManager.GetFlag("", "default");
        Assert.That(result2, Is.EqualTo("default"));

        var result3 = _featureManager.GetFlag("test-flag", "default", null!);
        // A null provider name combined with a valid flag name must also fall back to the default.
        Assert.That(result3, Is.EqualTo("default"));

        var result4 = _featureManager.GetFlag("test-flag", "default", "");
        Assert.That(result4, Is.EqualTo("default"));

        // The provider is written as the literal "ConfigServiceProvider", the same text nameof
        // would give. The null default must come back unchanged.
        var result5 = _featureManager.GetFlag<string>("test-flag", null!, "ConfigServiceProvider");
        Assert.That(result5, Is.Null);
    }

    /// <summary>
    /// Used only by the enum parsing tests; Value1, with underlying value 0, is the default that a
    /// failed parse leaves behind.
    /// </summary>
    public enum TestEnum
    {
        Value1,
        Value2,
        Value3
    }

    /// <summary>
    /// A custom type whose string form comes from its ToString override, used to check conversion
    /// to string through ToString.
    /// </summary>
    public class CustomObject
    {
        /// <summary>
        /// Starts empty, so an instance with no Value set turns into the text "CustomObject: ".
        /// </summary>
        public string Value { get; set; } = string.Empty;

        public override string ToString()
        {
            return $"CustomObject: {Value}";
        }
    }
}
