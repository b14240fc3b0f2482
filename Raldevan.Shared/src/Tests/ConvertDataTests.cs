/*
 * Tests FeatureManager.ConvertData, a static generic method that reports success as a bool and
 * writes the converted value through an out parameter. The case-driven test reaches it by
 * reflection so that each case can pick its own target type: it closes the generic method over
 * that type and reads the out value back from the argument array. The second test calls the method
 * directly with LdValue inputs, once for a value type and once for a reference type.
 */
using System.Reflection;
using Raldevan.Shared.Configuration.FeatureManager;
using LaunchDarkly.Sdk;
using NUnit.Framework;
using NUnit.Framework.Legacy;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class ConvertDataTests
{
    // --- Generic success-path tests (type/value combinations) ---
    public static IEnumerable<TestCaseData> ConvertDataTestCases
    {
        get
        {
            // Each case is input, target type, expected success and expected output; the string
            // inputs "true" and "1" check that text is parsed into the target type, not only
            // accepted when it already has that type.
            yield return new TestCaseData(true, typeof(bool), true, true);
            yield return new TestCaseData(1, typeof(int), true, 1);
            yield return new TestCaseData("true", typeof(bool), true, true);
            yield return new TestCaseData("1", typeof(int), true, 1);
        }
    }

    [Test]
    [TestCaseSource(nameof(ConvertDataTestCases))]
    public void ConvertData_GivenVariousInputs_HandlesConversionCorrectly(
        object inputValue,
        Type targetType,
        bool expectedSuccess,
        object expectedOutput)
    {
        // Arrange
        var method = typeof(FeatureManager)
            .GetMethod("ConvertData", BindingFlags.Public | BindingFlags.Static)
            ?.MakeGenericMethod(targetType);

        if (method == null)
        {
            Assert.Fail("Method not found");
        }

        // The out slot starts as null and Invoke writes the converted value back into args[1];
        // Type.Missing makes reflection use the default of the method's third, optional parameter.
        var args = new object[] { inputValue!, null!, Type.Missing };

        // Act
        var result = method!.Invoke(null, args);

        // Assert
        Assert.That(result, Is.Not.Null, "Invoke returned null - reflection setup may be incorrect");
        Assert.That(result, Is.InstanceOf<bool>(), $"Invoke returned {result?.GetType().Name ?? "null"} instead of bool");

        bool success = (bool)result!;
        object? outputValue = args[1];

        Assert.That(success, Is.EqualTo(expectedSuccess), "success");

        if (expectedSuccess && expectedOutput != null)
        {
            Assert.That(outputValue, Is.EqualTo(expectedOutput), "output");
            // Is.EqualTo alone can treat numerically equal values of different types as equal, for
            // example a long 1 and an int 1, so the runtime type is compared separately.
            Assert.That(outputValue?.GetType(), Is.EqualTo(expectedOutput.GetType()), "output?.GetType()");
        }
    }

    // --- LdValue input tests ---
    [Test]
    public void TestWithLDValues()
    {

        //Test with LDValue that should be converted to a primitive
        LdValue testValue = LdValue.Of(true);
        bool success;
        success = FeatureManager.ConvertData<bool>(testValue, out bool output);
        ClassicAssert.IsTrue(success);
        ClassicAssert.IsTrue(output);

        //Test with LDValue that should be converted to a reference type
        testValue = LdValue.Of("Test String");
        success = FeatureManager.ConvertData<string>(testValue, out string? stringOutput);
        ClassicAssert.NotNull(stringOutput);
        ClassicAssert.AreEqual(stringOutput, "Test String");
        ClassicAssert.IsTrue(success);
    }
}
