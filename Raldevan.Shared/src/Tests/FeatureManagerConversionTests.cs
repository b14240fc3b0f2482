/*
 * Pins down, as NUnit tests, how FeatureManager.ConvertData turns LaunchDarkly LdValue payloads,
 * raw JSON text, boxed primitives and wrapper items into a requested target type. It also covers
 * how the instance GetFlag path applies that conversion to whatever a registered provider returns.
 * Each ConvertData call returns a success flag and writes its result to an out parameter, which
 * the tests expect to hold null or zero when conversion fails. The nested classes and enum give
 * JSON something to bind to without production models, while BrowserConfiguration and
 * NetworkConfiguration cover real types. GetFlag tests build a FeatureManager around a mocked
 * ILogger and register a mocked IFeatureManagerProvider whose GetFlag returns a prepared value,
 * then read the flag back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LaunchDarkly.Sdk;
using Moq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Networking;

namespace Raldevan.Shared.Tests
{
    /// <summary>
    /// The class has no fields, and every test builds its own inputs, mocks and FeatureManager, so
    /// no test reads state left behind by another test through this class.
    /// </summary>
    [TestFixture]
    public class FeatureManagerConversionTests
    {
        /// <summary>
        /// Plain binding target with one property of each common JSON kind: string, number, boolean
        /// and array. The initializers on Name and Tags give a fresh instance non-null values,
        /// which the missing-key and empty-object tests read back, while Value and IsActive fall to
        /// 0 and false.
        /// </summary>
        public class TestComplexObject
        {
            /// <summary>
            /// The empty-object test expects Name to be "" after converting {}, and that value can
            /// only come from this initializer, because the JSON supplies no Name.
            /// </summary>
            public string Name { get; set; } = "";
            public int Value { get; set; }
            public bool IsActive { get; set; }
            /// <summary>
            /// The missing-properties test asserts that Tags is empty rather than null, which holds
            /// only because this initializer runs when the JSON has no Tags key.
            /// </summary>
            public List<string> Tags { get; set; } = new List<string>();
        }

        /// <summary>
        /// Target for nested binding: a JSON object under Database binds into a DatabaseConfig, and
        /// a JSON object under Settings binds key by key into the dictionary. The integration
        /// GetFlag test also passes a new instance of this class as its default value.
        /// </summary>
        public class NestedConfigObject
        {
            public string Name { get; set; } = "";
            public DatabaseConfig Database { get; set; } = new DatabaseConfig();
            /// <summary>
            /// Values are typed as string, so the tests feed quoted values such as "300" and expect
            /// exactly that text back, not a number.
            /// </summary>
            public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// Filled from the nested Database object; the tests check one value of each kind (string,
        /// int, bool) to show that binding recurses into child objects.
        /// </summary>
        public class DatabaseConfig
        {
            public string ConnectionString { get; set; } = "";
            public int MaxConnections { get; set; }
            public bool EnableSsl { get; set; }
        }

        public class ConfigWithDateTime
        {
            public string Name { get; set; } = "";
            public DateTime LastUpdated { get; set; }
            public Priority Level { get; set; }
        }

        /// <summary>
        /// Members take implicit values Low 0, Medium 1, High 2 and Critical 3; the enum test
        /// relies on this when it expects the string "2" to become High.
        /// </summary>
        public enum Priority
        {
            Low,
            Medium,
            High,
            Critical
        }

        /// <summary>
        /// Covers input that is an LdValue holding a JSON object. Parse runs first, so ConvertData
        /// receives structured data and must map it onto TestComplexObject's properties, including
        /// the JSON array into a List&lt;string&gt;.
        /// </summary>
        [Test]
        public void ConvertData_LaunchDarklyJsonComplexObject_ShouldConvertCorrectly()
        {
            // Arrange
            var ldJson = "{\r\n    \"Name\": \"LaunchDarklyConfig\",\r\n    \"Value\": 123,\r\n    \"IsActive\": true,\r\n    \"Tags\": [\"production\", \"feature-flag\"]\r\n}";
            // The \r\n breaks and indentation inside the literal are ordinary JSON whitespace, so
            // Parse accepts them and they have no effect on the values.
            var ldValue = LdValue.Parse(ldJson);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True, "Conversion should succeed");
            Assert.That(converted, Is.Not.Null, "Converted object should not be null");
            Assert.That(converted!.Name, Is.EqualTo("LaunchDarklyConfig"));
            Assert.That(converted.Value, Is.EqualTo(123));
            Assert.That(converted.IsActive, Is.True);
            // Checking Count before the Contains checks means an extra or duplicated element also
            // fails the test, not only a missing one.
            Assert.That(converted.Tags.Count, Is.EqualTo(2));
            Assert.That(converted.Tags, Does.Contain("production"));
            Assert.That(converted.Tags, Does.Contain("feature-flag"));
        }

        /// <summary>
        /// Same shape as the previous test, but passed as a plain C# string instead of an LdValue,
        /// so ConvertData has to parse the text as JSON itself before binding it to
        /// TestComplexObject.
        /// </summary>
        [Test]
        public void ConvertData_StringifiedJsonFromLaunchDarkly_ShouldConvertCorrectly()
        {
            // Arrange — feed raw JSON string (simulating what LD Relay Proxy may return)
            var stringifiedJson = "{\"Name\":\"StringTest\",\"Value\":456,\"IsActive\":false,\"Tags\":[\"test\"]}";

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(stringifiedJson, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("StringTest"));
            Assert.That(converted.Value, Is.EqualTo(456));
            Assert.That(converted.IsActive, Is.False);
            Assert.That(converted.Tags, Does.Contain("test"));
        }

        /// <summary>
        /// The braces make the text look like an object, but the unquoted words inside are not
        /// valid JSON, so the string-to-object path must report false; for a class target the out
        /// value is then null.
        /// </summary>
        [Test]
        public void ConvertData_InvalidJsonString_ShouldReturnFalse()
        {
            // Arrange
            var invalidJson = "{ invalid json structure }";

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(invalidJson, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.Null);
        }

        /// <summary>
        /// Strict JSON spells its literals only as lowercase true and false, so the "True" and
        /// "FALSE" cases expect the string-to-bool path to ignore letter case.
        /// </summary>
        [TestCase("true", true)]
        [TestCase("false", false)]
        [TestCase("True", true)]
        [TestCase("FALSE", false)]
        public void ConvertData_StringToBool_ShouldConvertCorrectly(string input, bool expected)
        {
            // Act
            var result = FeatureManager.ConvertData<bool>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Each LdValue wraps a JSON primitive, and the expected results show ConvertData
        /// unwrapping it to the matching CLR type: a boolean to bool, a whole number to int and
        /// text to string.
        /// </summary>
        [Test]
        public void ConvertData_LdValuePrimitives_ShouldConvertCorrectly()
        {
            // Test LdValue bool
            var ldBool = LdValue.Of(true);
            Assert.That(FeatureManager.ConvertData<bool>(ldBool, out var boolResult), Is.True);
            Assert.That(boolResult, Is.True);

            // Test LdValue int
            var ldInt = LdValue.Of(789);
            Assert.That(FeatureManager.ConvertData<int>(ldInt, out var intResult), Is.True);
            Assert.That(intResult, Is.EqualTo(789));

            // Test LdValue string
            var ldString = LdValue.Of("test string");
            Assert.That(FeatureManager.ConvertData<string>(ldString, out var stringResult), Is.True);
            Assert.That(stringResult, Is.EqualTo("test string"));
        }

        /// <summary>
        /// Here the target type differs from the JSON kind, so ConvertData has to render the value
        /// as text. The expected "true" and "false" are lowercase, as JSON writes them, while
        /// .NET's bool.ToString() gives "True", so turning the unwrapped bool into text that way
        /// would fail these asserts.
        /// </summary>
        [Test]
        public void ConvertData_LdValueNonStringToString_ShouldConvertCorrectly()
        {
            // Test LdValue bool to string
            var ldBool = LdValue.Of(true);
            Assert.That(FeatureManager.ConvertData<string>(ldBool, out var boolAsString), Is.True, "Bool LdValue should convert to string");
            Assert.That(boolAsString, Is.EqualTo("true"), "Bool LdValue.AsString should return 'true'");

            // Test LdValue false bool to string
            var ldFalse = LdValue.Of(false);
            Assert.That(FeatureManager.ConvertData<string>(ldFalse, out var falseAsString), Is.True);
            Assert.That(falseAsString, Is.EqualTo("false"));

            // Test LdValue int to string
            var ldInt = LdValue.Of(789);
            Assert.That(FeatureManager.ConvertData<string>(ldInt, out var intAsString), Is.True, "Int LdValue should convert to string");
            Assert.That(intAsString, Is.EqualTo("789"), "Int LdValue.AsString should return '789'");

            // Test negative int to string
            var ldNegInt = LdValue.Of(-42);
            Assert.That(FeatureManager.ConvertData<string>(ldNegInt, out var negIntAsString), Is.True);
            Assert.That(negIntAsString, Is.EqualTo("-42"));

            // Test double to string
            var ldDouble = LdValue.Of(3.14159);
            // A double's text form can vary in length and precision, so this check only requires a
            // non-empty string containing the leading digits; for example, "3.14159" contains
            // "3.14".
            Assert.That(FeatureManager.ConvertData<string>(ldDouble, out var doubleAsString), Is.True, "Double LdValue should convert to string");
            Assert.That(doubleAsString, Is.Not.Null.And.Not.Empty);
            Assert.That(doubleAsString, Does.Contain("3.14"));

            // Test long to string  
            var ldLong = LdValue.Of(123456789L);
            // The expected "123456789" has no fractional part or exponent, so a whole number given
            // as long must be written as plain digits when turned into text.
            Assert.That(FeatureManager.ConvertData<string>(ldLong, out var longAsString), Is.True);
            Assert.That(longAsString, Is.EqualTo("123456789"));
        }

        /// <summary>
        /// A null input has no type to inspect; the test expects false and, because the target is
        /// string, a null out value rather than an empty string.
        /// </summary>
        [Test]
        public void ConvertData_NullInput_ShouldReturnFalse()
        {
            // Act
            var result = FeatureManager.ConvertData<string>(null, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.Null);
        }

        /// <summary>
        /// FeatureManagerItem wraps the string "test value"; the test expects ConvertData to look
        /// through the wrapper and return that inner value, instead of failing because the wrapper
        /// itself is not a string.
        /// </summary>
        [Test]
        public void ConvertData_FeatureManagerItem_ShouldUnwrapAndConvert()
        {
            // Arrange
            var item = new FeatureManagerItem("test-source", "test value");

            // Act
            var result = FeatureManager.ConvertData<string>(item, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo("test value"));
        }

        /// <summary>
        /// The boxed int 12345 already has the target type, and the test expects true with the
        /// value handed back unchanged.
        /// </summary>
        [Test]
        public void ConvertData_CorrectTypeAlready_ShouldReturnDirectly()
        {
            // Arrange
            var originalValue = 12345;

            // Act
            var result = FeatureManager.ConvertData<int>(originalValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(12345));
        }


        /// <summary>
        /// The cases reach both ends of int, since 2147483647 is int.MaxValue and -2147483648 is
        /// int.MinValue, so any narrower intermediate type on the string-to-int path would break
        /// them.
        /// </summary>
        [TestCase("42", 42)]
        [TestCase("0", 0)]
        [TestCase("-123", -123)]
        [TestCase("2147483647", 2147483647)]
        [TestCase("-2147483648", -2147483648)]
        public void ConvertData_StringToInt_ShouldConvertCorrectly(string input, int expected)
        {
            // Act
            var result = FeatureManager.ConvertData<int>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// These values lie far outside int range (123456789012345 against int.MaxValue
        /// 2147483647), so the test expects the long target to take them whole rather than pass
        /// them through int.
        /// </summary>
        [TestCase("123456789012345", 123456789012345L)]
        [TestCase("0", 0L)]
        [TestCase("-987654321098765", -987654321098765L)]
        public void ConvertData_NumericViaJson_Long_ShouldConvertCorrectly(string input, long expected)
        {
            // Act
            var result = FeatureManager.ConvertData<long>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Within(0.0001f) is needed because decimal fractions such as 3.14 and -123.456 have no
        /// exact float representation, so the parsed value and the literal can differ in the last
        /// bits.
        /// </summary>
        [TestCase("3.14", 3.14f)]
        [TestCase("0.0", 0.0f)]
        [TestCase("-123.456", -123.456f)]
        public void ConvertData_NumericViaJson_Float_ShouldConvertCorrectly(string input, float expected)
        {
            // Act
            var result = FeatureManager.ConvertData<float>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected).Within(0.0001f));
        }

        /// <summary>
        /// C# does not allow decimal constants in attribute arguments, so the cases are written as
        /// double literals and NUnit converts them to the decimal parameter. The assert then uses
        /// exact equality with no tolerance.
        /// </summary>
        [TestCase("123.456789", 123.456789)]
        [TestCase("0", 0)]
        [TestCase("-987.654321", -987.654321)]
        public void ConvertData_NumericViaJson_Decimal_ShouldConvertCorrectly(string input, decimal expected)
        {
            // Act
            var result = FeatureManager.ConvertData<decimal>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Covers byte's whole range, 0 to 255; 128 sits above sbyte's maximum of 127, so a signed
        /// 8-bit conversion would fail that case.
        /// </summary>
        [TestCase("255", 255)]
        [TestCase("0", 0)]
        [TestCase("128", 128)]
        public void ConvertData_NumericViaJson_Byte_ShouldConvertCorrectly(string input, byte expected)
        {
            // Act
            var result = FeatureManager.ConvertData<byte>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// 32767 and -32768 are short.MaxValue and short.MinValue, so these cases check that both
        /// bounds parse without overflow.
        /// </summary>
        [TestCase("32767", 32767)]
        [TestCase("0", 0)]
        [TestCase("-32768", -32768)]
        public void ConvertData_NumericViaJson_Short_ShouldConvertCorrectly(string input, short expected)
        {
            // Act
            var result = FeatureManager.ConvertData<short>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Every input is a well-formed date, GUID or time span written as text, yet the test
        /// expects false for all six, so ConvertData must not fall back to each type's own Parse
        /// method for plain strings.
        /// </summary>
        [Test]
        public void ConvertData_TrulyUnsupportedTypes_ShouldReturnFalse()
        {
            // DateTime - JSON parsing of DateTime usually fails
            Assert.That(FeatureManager.ConvertData<DateTime>("2023-12-25 10:30:45", out var dateTimeResult), Is.False);
            Assert.That(FeatureManager.ConvertData<DateTime>("12/25/2023", out var dateTimeResult2), Is.False);

            // Guid - Cannot be directly parsed by JSON or has JSON-specific syntax requirements
            Assert.That(FeatureManager.ConvertData<Guid>("12345678-1234-5678-9012-123456789012", out var guidResult), Is.False);
            Assert.That(FeatureManager.ConvertData<Guid>("{12345678-1234-5678-9012-123456789012}", out var guidResult2), Is.False);

            // TimeSpan - Cannot be directly parsed by JSON or has JSON-specific syntax requirements
            Assert.That(FeatureManager.ConvertData<TimeSpan>("02:03:04", out var timeSpanResult), Is.False);
            Assert.That(FeatureManager.ConvertData<TimeSpan>("1.02:03:04", out var timeSpanResult2), Is.False);
        }

        /// <summary>
        /// Each invalid input is tried against five numeric targets in turn; the empty-string case
        /// checks that having no characters at all is reported as a failure rather than read as
        /// zero.
        /// </summary>
        [TestCase("not a number")]
        [TestCase("abc123")]
        [TestCase("12.34.56")]
        [TestCase("")]
        public void ConvertData_NumericViaJson_InvalidInput_ShouldReturnFalse(string invalidInput)
        {
            // Test various numeric conversions with invalid input
            Assert.That(FeatureManager.ConvertData<long>(invalidInput, out var longResult), Is.False);
            Assert.That(FeatureManager.ConvertData<float>(invalidInput, out var floatResult), Is.False);
            Assert.That(FeatureManager.ConvertData<decimal>(invalidInput, out var decimalResult), Is.False);
            Assert.That(FeatureManager.ConvertData<byte>(invalidInput, out var byteResult), Is.False);
            Assert.That(FeatureManager.ConvertData<short>(invalidInput, out var shortResult), Is.False);
        }

        /// <summary>
        /// Each value sits one step past a bound: byte covers 0..255, so 256 and -1 fail; short
        /// covers -32768..32767, so 32768 and -32769 fail; the 30-digit value exceeds
        /// long.MaxValue, 9223372036854775807. Overflow must give false, not a wrapped or clamped
        /// number.
        /// </summary>
        [Test]
        public void ConvertData_NumericViaJson_Overflow_ShouldReturnFalse()
        {
            // Should fail due to overflow
            Assert.That(FeatureManager.ConvertData<byte>("256", out var byteResult), Is.False);
            Assert.That(FeatureManager.ConvertData<byte>("-1", out var byteResult2), Is.False);
            Assert.That(FeatureManager.ConvertData<short>("32768", out var shortResult), Is.False);
            Assert.That(FeatureManager.ConvertData<short>("-32769", out var shortResult2), Is.False);
            Assert.That(FeatureManager.ConvertData<long>("999999999999999999999999999999", out var longResult), Is.False);
        }


        /// <summary>
        /// Checks the string-to-int path at ordinary values, zero and both int bounds, expecting
        /// success and the exact number each time.
        /// </summary>
        [TestCase("42", 42)]
        [TestCase("0", 0)]
        [TestCase("-123", -123)]
        [TestCase("2147483647", 2147483647)]
        [TestCase("-2147483648", -2147483648)]
        public void ConvertData_SupportedStringToInt_ShouldConvertCorrectly(string input, int expected)
        {
            // Act
            var result = FeatureManager.ConvertData<int>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// The last case uses exponent notation: 1.23e-4 is 1.23 × 10^-4, which is 0.000123. The
        /// Within(0.000001) tolerance absorbs binary rounding of these decimal fractions.
        /// </summary>
        [TestCase("3.14", 3.14)]
        [TestCase("0.0", 0.0)]
        [TestCase("-123.456", -123.456)]
        [TestCase("1.23e-4", 0.000123)]
        public void ConvertData_SupportedStringToDouble_ShouldConvertCorrectly(string input, double expected)
        {
            // Act
            var result = FeatureManager.ConvertData<double>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected).Within(0.000001));
        }

        /// <summary>
        /// "abc123" starts with letters, "12.34.56" has two decimal points and "" has no digits, so
        /// none is a number. An int out parameter cannot be null, so a failed conversion is
        /// expected to leave it at 0.
        /// </summary>
        [TestCase("not a number")]
        [TestCase("")]
        [TestCase("abc123")]
        [TestCase("12.34.56")]
        public void ConvertData_SupportedStringToInt_InvalidInput_ShouldReturnFalse(string invalidInput)
        {
            // Act
            var result = FeatureManager.ConvertData<int>(invalidInput, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.EqualTo(0)); // Default value
        }

        /// <summary>
        /// 2147483648 is int.MaxValue + 1 and -2147483649 is int.MinValue - 1, so each lies just
        /// outside range; the test expects false with 0 in the out value, not a number wrapped
        /// round to the other end.
        /// </summary>
        [TestCase("2147483648")]     // Overflow for int
        [TestCase("-2147483649")]    // Underflow for int  
        [TestCase("999999999999999999999999999999")] // Large overflow
        public void ConvertData_SupportedStringToInt_Overflow_ShouldReturnFalse(string overflowInput)
        {
            // Act
            var result = FeatureManager.ConvertData<int>(overflowInput, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.EqualTo(0)); // Default value
        }

        [TestCase("not a number")]
        [TestCase("")]
        [TestCase("abc123")]
        [TestCase("12.34.56.78")]
        public void ConvertData_SupportedStringToDouble_InvalidInput_ShouldReturnFalse(string invalidInput)
        {
            // Act
            var result = FeatureManager.ConvertData<double>(invalidInput, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.EqualTo(0.0)); // Default value
        }

        /// <summary>
        /// The LdValue holds a JSON array of strings and the target is string[], so each element
        /// fills one slot in order; the index checks at 0 and 2 confirm that order is kept, not
        /// just membership.
        /// </summary>
        [Test]
        public void ConvertData_JsonArrayToStringArray_ShouldConvertCorrectly()
        {
            // Arrange - JSON array from TelemetrySelfHealing PII redaction flag
            var jsonArray = "[\"word1\", \"word2\", \"incognito\", \"private\", \"confidential\"]";
            var ldValue = LdValue.Parse(jsonArray);

            // Act
            var result = FeatureManager.ConvertData<string[]>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True, "String array conversion should succeed");
            Assert.That(converted, Is.Not.Null, "Converted array should not be null");
            Assert.That(converted!.Length, Is.EqualTo(5), "Array should have 5 elements");
            Assert.That(converted[0], Is.EqualTo("word1"));
            Assert.That(converted[2], Is.EqualTo("incognito"));
            Assert.That(converted, Does.Contain("private"));
            Assert.That(converted, Does.Contain("confidential"));
        }

        /// <summary>
        /// The array arrives as JSON text, not a parsed LdValue, so this covers the string input
        /// path for array targets; a length of 3 plus three Contains checks means no element is
        /// lost or added.
        /// </summary>
        [Test]
        public void ConvertData_StringifiedJsonArrayToStringArray_ShouldConvertCorrectly()
        {
            // Arrange — JSON array string (simulating what LD Relay Proxy returns)  
            var stringifiedArray = "[\"sensitive\", \"secret\", \"hidden\"]";

            // Act
            var result = FeatureManager.ConvertData<string[]>(stringifiedArray, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Length, Is.EqualTo(3));
            Assert.That(converted, Does.Contain("sensitive"));
            Assert.That(converted, Does.Contain("secret"));
            Assert.That(converted, Does.Contain("hidden"));
        }

        /// <summary>
        /// An empty JSON array must give a zero-length array, not null, so a caller can loop over
        /// the result without a null check.
        /// </summary>
        [Test]
        public void ConvertData_EmptyJsonArrayToStringArray_ShouldConvertCorrectly()
        {
            // Arrange - Empty array
            var emptyArray = "[]";
            var ldValue = LdValue.Parse(emptyArray);

            // Act
            var result = FeatureManager.ConvertData<string[]>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Length, Is.EqualTo(0));
        }

        /// <summary>
        /// The text opens an array and a string but closes neither, so parsing must fail; for the
        /// string[] target the out value is then null.
        /// </summary>
        [Test]
        public void ConvertData_InvalidJsonArrayToStringArray_ShouldReturnFalse()
        {
            // Arrange - Invalid JSON array
            var invalidArray = "[\"unclosed array";

            // Act
            var result = FeatureManager.ConvertData<string[]>(invalidArray, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.Null);
        }

        /// <summary>
        /// Settings carries "CacheTimeout": "300" as a JSON string, so the dictionary keeps it as
        /// text, while MaxConnections is a JSON number and lands in the int property of the nested
        /// DatabaseConfig.
        /// </summary>
        [Test]
        public void ConvertData_NestedJsonObject_ShouldConvertCorrectly()
        {
            // Arrange
            var nestedJson = "{\r\n    \"Name\": \"ProductionConfig\",\r\n    \"Database\": {\r\n        \"ConnectionString\": \"Server=prod;Database=app;\",\r\n        \"MaxConnections\": 100,\r\n        \"EnableSsl\": true\r\n    },\r\n    \"Settings\": {\r\n        \"LogLevel\": \"Error\",\r\n        \"CacheTimeout\": \"300\"\r\n    }\r\n}";
            var ldValue = LdValue.Parse(nestedJson);

            // Act
            var result = FeatureManager.ConvertData<NestedConfigObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("ProductionConfig"));
            Assert.That(converted.Database.ConnectionString, Is.EqualTo("Server=prod;Database=app;"));
            Assert.That(converted.Database.MaxConnections, Is.EqualTo(100));
            Assert.That(converted.Database.EnableSsl, Is.True);
            Assert.That(converted.Settings["LogLevel"], Is.EqualTo("Error"));
            Assert.That(converted.Settings["CacheTimeout"], Is.EqualTo("300"));
        }

        /// <summary>
        /// A JSON null for the int Value cannot be stored as null, so the test expects 0; Tags is
        /// also null in the JSON, and the test makes no assertion about it.
        /// </summary>
        [Test]
        public void ConvertData_JsonWithNullValues_ShouldConvertCorrectly()
        {
            // Arrange
            var jsonWithNulls = "{\r\n    \"Name\": \"TestConfig\",\r\n    \"Value\": null,\r\n    \"IsActive\": true,\r\n    \"Tags\": null\r\n}";
            var ldValue = LdValue.Parse(jsonWithNulls);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("TestConfig"));
            Assert.That(converted.Value, Is.EqualTo(0)); // null int becomes 0
            Assert.That(converted.IsActive, Is.True);
        }

        /// <summary>
        /// The bare word High is unquoted and so is not a valid JSON token, yet the first case
        /// expects it to map by enum name; the second maps "2" by underlying value, which is High
        /// because Low, Medium and High take 0, 1 and 2.
        /// </summary>
        [Test]
        public void ConvertData_JsonStringToEnum_ShouldConvertCorrectly()
        {
            // Test string enum value
            var stringEnumJson = "High";
            var stringResult = FeatureManager.ConvertData<Priority>(stringEnumJson, out var stringConverted);
            Assert.That(stringResult, Is.True);
            Assert.That(stringConverted, Is.EqualTo(Priority.High));

            // Test numeric enum value
            var numericEnumJson = "2";
            var numberResult = FeatureManager.ConvertData<Priority>(numericEnumJson, out var numberConverted);
            Assert.That(numberResult, Is.True);
            Assert.That(numberConverted, Is.EqualTo(Priority.High));
        }

        /// <summary>
        /// Every value in the JSON object is a string, matching Dictionary&lt;string, string&gt;,
        /// and the count of 4 confirms each key became exactly one entry.
        /// </summary>
        [Test]
        public void ConvertData_JsonObjectToDictionary_ShouldConvertCorrectly()
        {
            // Arrange
            var dictJson = "{\r\n    \"apiKey\": \"abc123\",\r\n    \"environment\": \"production\",\r\n    \"timeout\": \"5000\",\r\n    \"retries\": \"3\"\r\n}";
            var ldValue = LdValue.Parse(dictJson);

            // Act
            var result = FeatureManager.ConvertData<Dictionary<string, string>>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Count, Is.EqualTo(4));
            Assert.That(converted["apiKey"], Is.EqualTo("abc123"));
            Assert.That(converted["environment"], Is.EqualTo("production"));
            Assert.That(converted["timeout"], Is.EqualTo("5000"));
            Assert.That(converted["retries"], Is.EqualTo("3"));
        }

        /// <summary>
        /// Three keys have no matching property in TestComplexObject; the test expects them to be
        /// skipped while the four known properties still bind.
        /// </summary>
        [Test]
        public void ConvertData_JsonWithExtraProperties_ShouldIgnoreExtras()
        {
            // Arrange
            var jsonWithExtras = "{\r\n    \"Name\": \"ConfigWithExtras\",\r\n    \"Value\": 42,\r\n    \"IsActive\": true,\r\n    \"Tags\": [\"test\"],\r\n    \"ExtraProperty1\": \"ignored\",\r\n    \"ExtraProperty2\": 999,\r\n    \"ExtraProperty3\": true\r\n}";
            var ldValue = LdValue.Parse(jsonWithExtras);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("ConfigWithExtras"));
            Assert.That(converted.Value, Is.EqualTo(42));
            Assert.That(converted.IsActive, Is.True);
            Assert.That(converted.Tags, Does.Contain("test"));
            // Extra properties should be ignored, not cause failures
        }

        /// <summary>
        /// Only Name is present, so Value and IsActive are expected at their CLR defaults 0 and
        /// false, and Tags at the empty list from its initializer.
        /// </summary>
        [Test]
        public void ConvertData_JsonWithMissingProperties_ShouldUseDefaults()
        {
            // Arrange
            var incompleteJson = "{\r\n    \"Name\": \"IncompleteConfig\"\r\n}";
            var ldValue = LdValue.Parse(incompleteJson);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("IncompleteConfig"));
            Assert.That(converted.Value, Is.EqualTo(0)); // Default int
            Assert.That(converted.IsActive, Is.False); // Default bool
            Assert.That(converted.Tags, Is.Empty); // Default List<string>
        }

        /// <summary>
        /// Cases cover a fraction, a whole number written without a point, a negative value and
        /// exponent form (1.23e-4 = 0.000123), each compared within 0.000001.
        /// </summary>
        [TestCase("123.45", 123.45)]
        [TestCase("0", 0.0)]
        [TestCase("-456.789", -456.789)]
        [TestCase("1.23e-4", 0.000123)]
        public void ConvertData_StringToDouble_ShouldHandleVariousFormats(string input, double expected)
        {
            // Act
            var result = FeatureManager.ConvertData<double>(input, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected).Within(0.000001));
        }

        /// <summary>
        /// Every case expects false: "1" and "0" are numeric text and "yes" and "on" are words, and
        /// none of them spells true or false, the only strings the string-to-bool test accepts.
        /// </summary>
        [TestCase("1", true)]
        [TestCase("0", false)]
        [TestCase("yes", false)]
        [TestCase("on", false)]
        public void ConvertData_VariousBooleanStrings_ShouldConvertOrFail(string input, bool expectedResult)
        {
            // Act
            var result = FeatureManager.ConvertData<bool>(input, out var converted);

            // Assert
            if (input == "1" || input == "0")
            {
                // Numeric strings are not accepted as booleans
                Assert.That(result, Is.False);
            }
            else
            {
                // These would fail JSON parsing currently
                Assert.That(result, Is.False);
            }
        }

        /// <summary>
        /// Spaces and line breaks around keys, colons and values are JSON whitespace and vanish in
        /// parsing, but the spaces inside the quoted Name value belong to the string and must
        /// survive.
        /// </summary>
        [Test]
        public void ConvertData_JsonWithWhitespace_ShouldTrimAndConvert()
        {
            // Arrange
            var jsonWithWhitespace = "\r\n{\r\n    \"Name\"    :    \"  WhitespaceTest  \"  ,\r\n    \"Value\"   :    42    ,\r\n    \"IsActive\":true\r\n}\r\n";
            var ldValue = LdValue.Parse(jsonWithWhitespace);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("  WhitespaceTest  ")); // JSON string preserves internal whitespace
            Assert.That(converted.Value, Is.EqualTo(42));
            Assert.That(converted.IsActive, Is.True);
        }

        /// <summary>
        /// {} supplies no keys, so each checked property shows what a fresh TestComplexObject
        /// holds: "" from the Name initializer, and 0 and false as CLR defaults.
        /// </summary>
        [Test]
        public void ConvertData_EmptyJsonObject_ShouldCreateDefaultObject()
        {
            // Arrange
            var emptyJson = "{}";
            var ldValue = LdValue.Parse(emptyJson);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("")); // Default string
            Assert.That(converted.Value, Is.EqualTo(0)); // Default int
            Assert.That(converted.IsActive, Is.False); // Default bool
        }

        /// <summary>
        /// Uses BrowserConfiguration, a type defined outside this class, to check that its Url and
        /// Title properties bind from a JSON object held in an LdValue.
        /// </summary>
        [Test]
        public void ConvertData_BrowserConfigurationFromLaunchDarkly_ShouldConvertCorrectly()
        {
            // Test conversion of BrowserConfiguration with real-world data structure
            // This tests the specific issue we encountered: LaunchDarkly returns JSON strings
            // that need to be converted to BrowserConfiguration objects
            var browserConfigJson = "{\r\n    \"Url\": \"https://example.com/search\",\r\n    \"Title\": \"Search Results Page\"\r\n}";
            var ldValue = LdValue.Parse(browserConfigJson);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True, "BrowserConfiguration conversion should succeed");
            Assert.That(converted, Is.Not.Null, "Converted BrowserConfiguration should not be null");
            Assert.That(converted!.Url, Is.EqualTo("https://example.com/search"));
            Assert.That(converted.Title, Is.EqualTo("Search Results Page"));
        }

        /// <summary>
        /// Unlike TestComplexObject, whose initializer turns a missing Name into "",
        /// BrowserConfiguration is expected to leave Title null when its key is absent.
        /// </summary>
        [Test]
        public void ConvertData_BrowserConfigurationPartialData_ShouldUseNullDefaults()
        {
            // Test BrowserConfiguration with only Url (Title missing)
            // This tests partial data scenarios that LaunchDarkly might return
            var partialBrowserConfigJson = "{\r\n    \"Url\": \"https://partial.example.com\"\r\n}";
            var ldValue = LdValue.Parse(partialBrowserConfigJson);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Url, Is.EqualTo("https://partial.example.com"));
            Assert.That(converted.Title, Is.Null); // Missing property should be null
        }

        /// <summary>
        /// An explicit JSON null for Title is expected to give a null property, the same outcome as
        /// leaving the key out in the previous test.
        /// </summary>
        [Test]
        public void ConvertData_BrowserConfigurationWithNulls_ShouldHandleNullValues()
        {
            // Test BrowserConfiguration with explicit null values
            // This tests how null values are handled in LaunchDarkly data
            var nullBrowserConfigJson = "{\r\n    \"Url\": \"https://example.com\",\r\n    \"Title\": null\r\n}";
            var ldValue = LdValue.Parse(nullBrowserConfigJson);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Url, Is.EqualTo("https://example.com"));
            Assert.That(converted.Title, Is.Null); // Explicit null should remain null
        }

        /// <summary>
        /// Runs the instance path: GetFlag asks the registered provider for the key, receives the
        /// parsed LdValue and converts it to NestedConfigObject. The default passed in holds only
        /// empty values, so the asserted names and settings can only have come from the provider's
        /// JSON.
        /// </summary>
        [Test]
        public void GetFlag_FullIntegrationWithLaunchDarklyProvider_ShouldConvertComplexObject()
        {
            // This test simulates the full integration path that the user reported as failing
            // LaunchDarkly returns JSON → Feature Manager extracts → ConvertData handles conversion
            var mockLogger = new Mock<ILogger>();
            // The logger is a Moq mock with no setups, so any logging call made by FeatureManager
            // just returns a default value and cannot change the result.
            var featureManager = new FeatureManager(mockLogger.Object);
            
            // Create a mock that simulates the LaunchDarkly provider returning complex JSON
            var mockProvider = new Mock<IFeatureManagerProvider>();
            // The same name is passed as the last GetFlag argument below, which ties the lookup to
            // this mocked provider.
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Simulate LaunchDarkly returning complex nested JSON that was previously failing
            var complexJsonFromLD = "{\r\n    \"Name\": \"IntegrationTestConfig\",\r\n    \"Database\": {\r\n        \"ConnectionString\": \"Server=test;Database=integration;\",\r\n        \"MaxConnections\": 50,\r\n        \"EnableSsl\": true\r\n    },\r\n    \"Settings\": {\r\n        \"LogLevel\": \"Debug\",\r\n        \"FeatureTimeout\": \"10\"\r\n    }\r\n}";
            var ldParsedJson = LdValue.Parse(complexJsonFromLD);
            
            // LaunchDarkly Feature Manager returns LdValue, then extracts inner JsonValue for consumers
            mockProvider.Setup(p => p.GetFlag("integration-config", It.IsAny<object>()))
                       .Returns(ldParsedJson); // Returns parsed LdValue, like other working providers
            
            // The GetFlag setup above matches only the key "integration-config" with any second
            // argument; any other key would get Moq's default return of null.
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            // Act
            var result = featureManager.GetFlag<NestedConfigObject>("integration-config", new NestedConfigObject(), "LaunchDarklyProvider");
            
            // Assert
            Assert.That(result, Is.Not.Null, "Integration should convert LaunchDarkly complex JSON to target type");
            // Checks one value at each level: a top-level string, a string inside the nested
            // Database object and an entry in the Settings dictionary.
            Assert.That(result.Name, Is.EqualTo("IntegrationTestConfig"));
            Assert.That(result.Database.ConnectionString, Is.EqualTo("Server=test;Database=integration;"));
            Assert.That(result.Settings["LogLevel"], Is.EqualTo("Debug"));
        }

        /// <summary>
        /// Emoji, accented Latin letters and several non-Latin scripts must come back unchanged
        /// both in a scalar property and in list elements, so no step may re-encode or strip
        /// non-ASCII characters.
        /// </summary>
        [Test]
        public void ConvertData_UnicodeAndSpecialCharacters_ShouldConvertCorrectly()
        {
            // Test Unicode and special characters in JSON
            var unicodeJson = "{\r\n    \"Name\": \"🚀 Tëst Configüratiøn with 中文 and Русский\",\r\n    \"Value\": 42,\r\n    \"IsActive\": true,\r\n    \"Tags\": [\"emoji🔥\", \"åccëntš\", \"символы\", \"引用符\"]\r\n}";
            var ldValue = LdValue.Parse(unicodeJson);

            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("🚀 Tëst Configüratiøn with 中文 and Русский"));
            Assert.That(converted.Tags, Does.Contain("emoji🔥"));
            Assert.That(converted.Tags, Does.Contain("åccëntš"));
            Assert.That(converted.Tags, Does.Contain("символы"));
            Assert.That(converted.Tags, Does.Contain("引用符"));
        }

        /// <summary>
        /// JSON numbers bind to int[] element by element, and the "[]" case expects an empty array
        /// rather than null. NUnit's Is.EqualTo compares arrays element-wise, so order and length
        /// both matter.
        /// </summary>
        [TestCase("[1, 2, 3, 42, -5]", new int[] { 1, 2, 3, 42, -5 })]
        [TestCase("[0]", new int[] { 0 })]
        [TestCase("[]", new int[] { })]
        public void ConvertData_IntArrayConversion_ShouldConvertCorrectly(string jsonArray, int[] expected)
        {
            // Arrange
            var ldValue = LdValue.Parse(jsonArray);

            // Act
            var result = FeatureManager.ConvertData<int[]>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Same element-wise check for bool[]; the alternating values make a swapped or dropped
        /// element show up.
        /// </summary>
        [Test]
        public void ConvertData_BoolArrayConversion_ShouldConvertCorrectly()
        {
            // Arrange
            var jsonArray = "[true, false, true, false]";
            var ldValue = LdValue.Parse(jsonArray);

            // Act
            var result = FeatureManager.ConvertData<bool[]>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted, Is.EqualTo(new[] { true, false, true, false }));
        }

        /// <summary>
        /// Builds a JSON object with 1000 tags to check that size alone neither breaks conversion
        /// nor makes it slow.
        /// </summary>
        [Test]
        public void ConvertData_LargeJsonConfiguration_ShouldHandlePerformantly()
        {
            // Create a large JSON object to test performance
            var largeJsonBuilder = new System.Text.StringBuilder();
            largeJsonBuilder.Append("{");
            largeJsonBuilder.Append("\"Name\": \"LargeConfiguration\",");
            largeJsonBuilder.Append("\"Value\": 999,");
            largeJsonBuilder.Append("\"IsActive\": true,");
            largeJsonBuilder.Append("\"Tags\": [");
            
            // Add 1000 tags to make it large
            for (int i = 0; i < 1000; i++)
            {
                largeJsonBuilder.Append($"\"tag{i}\"");
                // The comma is skipped after the last element, where i is 999, which keeps the
                // array valid JSON: 1000 elements joined by 999 commas.
                if (i < 999) largeJsonBuilder.Append(",");
            }
            largeJsonBuilder.Append("]}");
            
            var largeJson = largeJsonBuilder.ToString();
            // Parsing happens before the stopwatch starts, so the 1000 ms bound measures only
            // ConvertData, not LdValue.Parse.
            var ldValue = LdValue.Parse(largeJson);

            // Act - Time the conversion
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);
            stopwatch.Stop();

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("LargeConfiguration"));
            // A count of 1000 shows that every element the loop generated was bound into the list.
            Assert.That(converted.Tags.Count, Is.EqualTo(1000));
            
            // Performance assertion - should complete in reasonable time (< 1 second)
            Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(1000), 
                "Large JSON conversion should complete in under 1 second");
        }

        /// <summary>
        /// Converting to JObject keeps the whole tree without needing a matching class, so a value
        /// five objects deep can be reached by key.
        /// </summary>
        [Test]
        public void ConvertData_DeeplyNestedJson_ShouldConvertCorrectly()
        {
            // Test deeply nested JSON structures
            var deepNestedJson = "{\r\n    \"Name\": \"DeepConfig\",\r\n    \"Database\": {\r\n        \"Primary\": {\r\n            \"Connection\": {\r\n                \"Settings\": {\r\n                    \"Host\": \"deep.example.com\",\r\n                    \"Port\": 5432,\r\n                    \"Options\": {\r\n                        \"Timeout\": 30,\r\n                        \"Retry\": true\r\n                    }\r\n                }\r\n            }\r\n        }\r\n    }\r\n}";
            
            var ldValue = LdValue.Parse(deepNestedJson);

            // Act
            var result = FeatureManager.ConvertData<JObject>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            
            // Navigate the deep structure
            var deepValue = converted!["Database"]?["Primary"]?["Connection"]?["Settings"]?["Host"]?.Value<string>();
            // deepValue is null if any level along the ?[] chain is missing, so a broken tree
            // makes this equality check fail instead of throwing NullReferenceException.
            Assert.That(deepValue, Is.EqualTo("deep.example.com"));
        }


        /// <summary>
        /// The first two cases are long's exact bounds; the int-range cases are written as int
        /// literals, and NUnit widens them to the long parameter.
        /// </summary>
        [TestCase("9223372036854775807", 9223372036854775807L)]  // long.MaxValue
        [TestCase("-9223372036854775808", -9223372036854775808L)] // long.MinValue
        [TestCase("2147483647", 2147483647)]                     // int.MaxValue
        [TestCase("-2147483648", -2147483648)]                   // int.MinValue
        public void ConvertData_ExtremeNumbers_ShouldConvertCorrectly(string numberString, long expected)
        {
            // Act
            var result = FeatureManager.ConvertData<long>(numberString, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.EqualTo(expected));
        }

        /// <summary>
        /// Each case breaks JSON structure in one way, as labelled; all must give false and a null
        /// out value for the class target, never a partly filled object.
        /// </summary>
        [TestCase("{\"Name\": \"Test\", \"Value\": }")] // Missing value
        [TestCase("{\"Name\" \"Test\"}")] // Missing colon
        [TestCase("{\"Name\": \"Test\"")] // Unclosed object
        [TestCase("\"Name\": \"Test\"}")] // Unopened object
        [TestCase("{\"Name\": \"Unclosed string")] // Unclosed string
        [TestCase("{\"Name\": \"Test\", \"Value\": abc}")] // Invalid unquoted value
        [TestCase("{")]  // Just opening brace
        [TestCase("}")]  // Just closing brace
        [TestCase("{\"Name\": \"Test\", \"Value\": [1, 2, 3}")] // Mismatched brackets
        [TestCase("not json at all")] // Not JSON format
        public void ConvertData_MalformedJson_ShouldReturnFalse(string malformedJson)
        {
            // Act
            var result = FeatureManager.ConvertData<TestComplexObject>(malformedJson, out var converted);

            // Assert
            Assert.That(result, Is.False);
            Assert.That(converted, Is.Null);
        }

        /// <summary>
        /// These inputs break strict JSON only in style, not in structure: single quotes around
        /// names and strings, and a comma before the closing brace. The test expects them to
        /// convert, with Name reading "Test".
        /// </summary>
        [TestCase("{'Name': 'Test'}")] // Single quotes instead of double
        [TestCase("{\"Name\": \"Test\",}")] // Trailing comma
        [TestCase("{\"Name\": \"Test\", \"Value\": 123,}")] // Trailing comma with more properties
        [TestCase("{\"Name\": \"Test\", }")] // Trailing comma with space
        public void ConvertData_LenientJson_ShouldParseSuccessfully(string lenientJson)
        {
            // Act - Newtonsoft.Json is more lenient than strict JSON spec
            var result = FeatureManager.ConvertData<TestComplexObject>(lenientJson, out var converted);

            // Assert - These should actually parse successfully with Newtonsoft.Json
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Name, Is.EqualTo("Test"));
        }

        /// <summary>
        /// The keys "url" and "TITLE" differ from Url and Title only in case, and the test expects
        /// both to bind, so property matching must ignore case.
        /// </summary>
        [Test]
        public void ConvertData_CaseInsensitiveJsonProperties_ShouldMatchCorrectly()
        {
            // Test case-insensitive property matching
            var mixedCaseJson = "{\r\n    \"url\": \"https://example.com\",\r\n    \"TITLE\": \"Mixed Case Test\"\r\n}";
            var ldValue = LdValue.Parse(mixedCaseJson);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Url, Is.EqualTo("https://example.com"));
            Assert.That(converted.Title, Is.EqualTo("Mixed Case Test"));
        }

        /// <summary>
        /// Three extra keys of different JSON kinds have no BrowserConfiguration property; the test
        /// expects them to be skipped without failing the conversion.
        /// </summary>
        [Test]
        public void ConvertData_UnknownJsonProperties_ShouldIgnoreUnknownProperties()
        {
            // Test that unknown JSON properties are ignored rather than causing failure
            var jsonWithUnknownProps = "{\r\n    \"Url\": \"https://example.com\",\r\n    \"Title\": \"Known Properties\",\r\n    \"UnknownProperty1\": \"ignored\",\r\n    \"SomeOtherField\": 12345,\r\n    \"RandomData\": true\r\n}";
            var ldValue = LdValue.Parse(jsonWithUnknownProps);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Url, Is.EqualTo("https://example.com"));
            Assert.That(converted.Title, Is.EqualTo("Known Properties"));
            // Unknown properties should not cause the conversion to fail
        }

        /// <summary>
        /// Ten tasks convert the same LdValue at once, checking that a shared input and concurrent
        /// calls neither throw nor produce a false result.
        /// </summary>
        [Test]
        public void ConvertData_ConcurrentConversions_ShouldBeThreadSafe()
        {
            // Test thread safety of ConvertData
            var json = "{\"Name\": \"ConcurrentTest\", \"Value\": 42, \"IsActive\": true, \"Tags\": [\"test\"]}";
            var ldValue = LdValue.Parse(json);
            // Both lists are shared by all tasks, and List<T> does not support concurrent writes,
            // so each Add below is taken under a lock on its own list.
            var exceptions = new List<Exception>();
            var results = new List<bool>();
            
            // Run multiple conversions concurrently
            var tasks = Enumerable.Range(0, 10).Select(i => Task.Run(() =>
            {
                // Exceptions are caught inside each task and collected, so a failure shows up in
                // the Is.Empty assert rather than as an AggregateException thrown from
                // Task.WaitAll.
                try
                {
                    var result = FeatureManager.ConvertData<TestComplexObject>(ldValue, out var converted);
                    lock (results)
                    {
                        results.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    lock (exceptions)
                    {
                        exceptions.Add(ex);
                    }
                }
            })).ToArray();

            // WaitAll blocks until all ten tasks finish, so both lists are complete before any
            // assert reads them.
            Task.WaitAll(tasks);

            // Assert all conversions succeeded without exceptions
            Assert.That(exceptions, Is.Empty, "No exceptions should occur during concurrent conversions");
            // A count of 10 confirms that every task added a result, and together with the empty
            // exceptions list it shows no task ended early.
            Assert.That(results.Count, Is.EqualTo(10));
            Assert.That(results.All(r => r), Is.True, "All conversions should succeed");
        }

        /// <summary>
        /// Same binding as the earlier BrowserConfiguration test, with longer values that contain
        /// spaces, a hyphen and a path.
        /// </summary>
        [Test]
        public void ConvertData_RealLaunchDarklyPayload_ShouldConvertCorrectly()
        {
            // Test with a realistic LaunchDarkly BrowserConfiguration payload
            var realLdPayload = "{\r\n    \"Url\": \"https://app.production.com/dashboard\",\r\n    \"Title\": \"Production Dashboard - Enhanced View\"\r\n}";
            var ldValue = LdValue.Parse(realLdPayload);

            // Act
            var result = FeatureManager.ConvertData<BrowserConfiguration>(ldValue, out var converted);

            // Assert
            Assert.That(result, Is.True);
            Assert.That(converted, Is.Not.Null);
            Assert.That(converted!.Url, Is.EqualTo("https://app.production.com/dashboard"));
            Assert.That(converted.Title, Is.EqualTo("Production Dashboard - Enhanced View"));
        }
        
        /// <summary>
        /// The third argument gives the recursion depth the call starts at; the test expects false
        /// and a null out value when this depth is passed in.
        /// </summary>
        [Test]
        public void ConvertData_RecursionGuard_ShouldReturnFalse()
        {
            // Test that recursion guard prevents infinite recursion
            var inputValue = new object();
            
            // Call with recursion depth at maximum
            var result = FeatureManager.ConvertData<string>(inputValue, out var converted, 7);
            
            // Assert recursion guard returned false
            Assert.That(result, Is.False);
            Assert.That(converted, Is.Null);
        }
        
        /// <summary>
        /// The provider returns text that is not valid JSON, so conversion to BrowserConfiguration
        /// fails inside GetFlag; the test expects the caller's default to come back, not null and
        /// not an exception.
        /// </summary>
        [Test]
        public void GetFlag_ProviderConversionFails_ShouldReturnDefault()  
        {
            // Test that conversion failure in provider path returns default value
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("TestProvider");
            
            // Setup provider to return an object that can't be converted to BrowserConfiguration
            mockProvider.Setup(p => p.GetFlag("bad-config", It.IsAny<object>()))
                       .Returns("{ invalid json structure }"); // This will fail JSON parsing
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            // Built with the three-argument constructor; the assert below compares the result with
            // this instance using BrowserConfiguration's equality.
            var defaultConfig = new BrowserConfiguration("https://default.com", "Default", null);
            
            // This should return default value when conversion fails
            var result = featureManager.GetFlag<BrowserConfiguration>("bad-config", defaultConfig, "TestProvider");
            
            Assert.That(result, Is.EqualTo(defaultConfig));
        }

        /// <summary>
        /// Checks that "" and null stay distinct through conversion: quoted empty strings must come
        /// back as "", and JSON nulls must come back as null, with neither turned into the other.
        /// </summary>
        [Test]
        public void ConvertData_EmptyStringVsNull_ShouldDistinguishCorrectly()
        {
            // Test that empty strings and null values in JSON are handled differently
            
            // Empty strings should result in empty strings (not null)
            var emptyStringsJson = "{\r\n    \"Url\": \"\",\r\n    \"Title\": \"\"\r\n}";
            var emptyResult = FeatureManager.ConvertData<BrowserConfiguration>(LdValue.Parse(emptyStringsJson), out var emptyConverted);
            
            Assert.That(emptyResult, Is.True);
            Assert.That(emptyConverted!.Url, Is.EqualTo(""));
            Assert.That(emptyConverted.Title, Is.EqualTo(""));
            
            // Missing or null JSON properties should result in null C# properties
            var nullJson = "{\r\n    \"Url\": null,\r\n    \"Title\": null\r\n}";
            var nullResult = FeatureManager.ConvertData<BrowserConfiguration>(LdValue.Parse(nullJson), out var nullConverted);
            
            Assert.That(nullResult, Is.True);
            Assert.That(nullConverted!.Url, Is.Null);
            Assert.That(nullConverted.Title, Is.Null);
        }

        // ========================================================================================
        // NETWORKCONFIGURATION PARTIAL UPDATE SUPPORT TESTS
        // ========================================================================================

        /// <summary>
        /// Test: NetworkConfiguration with empty JSON object should use all default values
        /// This demonstrates that partial updates are supported via property initializers
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_EmptyObject_ShouldUseAllDefaults()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            // Stands for a provider that sends an empty object for the network settings. GetFlag
            // is later called with only the catalog entry, no default and no provider name, so
            // every expected value must come from NetworkConfiguration's own initializers.
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns empty JSON object {}
            var emptyJson = "{}";
            var emptyLdValue = LdValue.Parse(emptyJson);
            // Moq matches the key literally, so the NetworkConfiguration tests depend on
            // FeatureCatalog.Network.Config looking up "network-config"; an unmatched key would
            // get Moq's default return of null instead of this LdValue.
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(emptyLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            // Get default configuration for comparison
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - should use property initializer defaults
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: Should use property initializer defaults, NOT CLR default(NetworkConfiguration)
            Assert.That(result, Is.Not.Null, "Result should not be null");
            
            // Verify all properties have property initializer defaults, not CLR defaults (0, false, or empty)
            Assert.That(result.RequestTimeoutMinutes, Is.EqualTo(defaultValue.RequestTimeoutMinutes), 
                "RequestTimeoutMinutes should use default (5 minutes)");
            // Expected values come from NetworkConfiguration.Default rather than literals, so
            // these asserts keep passing if a default changes; the numbers in the messages serve
            // only as labels.
            Assert.That(result.ConnectTimeoutSeconds, Is.EqualTo(defaultValue.ConnectTimeoutSeconds), 
                "ConnectTimeoutSeconds should use default (30 seconds)");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(defaultValue.MaxRetryAttempts), 
                "MaxRetryAttempts should use default (3)");
            Assert.That(result.BaseRetryDelayMs, Is.EqualTo(defaultValue.BaseRetryDelayMs), 
                "BaseRetryDelayMs should use default (1000)");
            Assert.That(result.MaxRetryJitterMs, Is.EqualTo(defaultValue.MaxRetryJitterMs), 
                "MaxRetryJitterMs should use default (500)");
            Assert.That(result.PooledConnectionLifetimeMinutes, Is.EqualTo(defaultValue.PooledConnectionLifetimeMinutes), 
                "PooledConnectionLifetimeMinutes should use default (10)");
            Assert.That(result.PooledConnectionIdleTimeoutMinutes, Is.EqualTo(defaultValue.PooledConnectionIdleTimeoutMinutes), 
                "PooledConnectionIdleTimeoutMinutes should use default (2)");
            // The array properties are compared with Is.EqualTo, which NUnit applies element by
            // element, so the default lists must match in both content and order.
            Assert.That(result.NoRetryClientErrors, Is.EqualTo(defaultValue.NoRetryClientErrors), 
                "NoRetryClientErrors should use default array");
            Assert.That(result.NoRetryServerErrors, Is.EqualTo(defaultValue.NoRetryServerErrors), 
                "NoRetryServerErrors should use default array");
        }

        /// <summary>
        /// Test: NetworkConfiguration with partial JSON object should merge with defaults
        /// This demonstrates that partial updates work correctly through the Network.Config flag path
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_PartialObject_ShouldMergeWithDefaults()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns partial JSON with only some properties
            var partialJson = "{\"maxRetryJitterMs\": 500}";
            // The JSON keys are camelCase while the C# properties are PascalCase, so this path
            // relies on the same case-insensitive matching shown by the BrowserConfiguration
            // mixed-case test.
            var partialLdValue = LdValue.Parse(partialJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(partialLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - should merge values with defaults
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: Provided property should override default
            Assert.That(result, Is.Not.Null, "Result should not be null");
            // The provided 500 must land in MaxRetryJitterMs, while every property the JSON leaves
            // out keeps its initializer value.
            Assert.That(result.MaxRetryJitterMs, Is.EqualTo(500), 
                "MaxRetryJitterMs should use the provided value (500)");
            
            // Assert: Missing properties should use property initializer defaults, NOT CLR defaults
            Assert.That(result.RequestTimeoutMinutes, Is.EqualTo(defaultValue.RequestTimeoutMinutes), 
                "RequestTimeoutMinutes should use default (5 minutes)");
            Assert.That(result.ConnectTimeoutSeconds, Is.EqualTo(defaultValue.ConnectTimeoutSeconds), 
                "ConnectTimeoutSeconds should use default (30 seconds)");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(defaultValue.MaxRetryAttempts), 
                "MaxRetryAttempts should use default (3)");
            Assert.That(result.BaseRetryDelayMs, Is.EqualTo(defaultValue.BaseRetryDelayMs), 
                "BaseRetryDelayMs should use default (1000)");
            Assert.That(result.PooledConnectionLifetimeMinutes, Is.EqualTo(defaultValue.PooledConnectionLifetimeMinutes), 
                "PooledConnectionLifetimeMinutes should use default (10)");
            Assert.That(result.PooledConnectionIdleTimeoutMinutes, Is.EqualTo(defaultValue.PooledConnectionIdleTimeoutMinutes), 
                "PooledConnectionIdleTimeoutMinutes should use default (2)");
            Assert.That(result.NoRetryClientErrors, Is.EqualTo(defaultValue.NoRetryClientErrors), 
                "NoRetryClientErrors should use default array");
            Assert.That(result.NoRetryServerErrors, Is.EqualTo(defaultValue.NoRetryServerErrors), 
                "NoRetryServerErrors should use default array");
        }

        /// <summary>
        /// Test: NetworkConfiguration with partial JSON object with multiple properties
        /// This demonstrates comprehensive partial update support
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_PartialObjectMultipleProperties_ShouldMergeCorrectly()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns partial JSON with multiple properties
            var partialJson = "{\"requestTimeoutMinutes\": 10, \"connectTimeoutSeconds\": 60, \"maxRetryAttempts\": 5}";
            // Three camelCase keys carry 10, 60 and 5, which differ from the defaults named in the
            // messages (5, 30 and 3), so each assert can tell a provided value from a default.
            var partialLdValue = LdValue.Parse(partialJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(partialLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - should merge values with defaults
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: All provided properties should override defaults
            Assert.That(result, Is.Not.Null, "Result should not be null");
            Assert.That(result.RequestTimeoutMinutes, Is.EqualTo(10), 
                "RequestTimeoutMinutes should use provided value (10)");
            Assert.That(result.ConnectTimeoutSeconds, Is.EqualTo(60), 
                "ConnectTimeoutSeconds should use provided value (60)");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(5), 
                "MaxRetryAttempts should use provided value (5)");
            
            // Assert: Missing properties should use property initializer defaults, NOT CLR defaults
            Assert.That(result.BaseRetryDelayMs, Is.EqualTo(defaultValue.BaseRetryDelayMs), 
                "BaseRetryDelayMs should use default (1000)");
            Assert.That(result.MaxRetryJitterMs, Is.EqualTo(defaultValue.MaxRetryJitterMs), 
                "MaxRetryJitterMs should use default (500)");
            Assert.That(result.PooledConnectionLifetimeMinutes, Is.EqualTo(defaultValue.PooledConnectionLifetimeMinutes), 
                "PooledConnectionLifetimeMinutes should use default (10)");
            Assert.That(result.PooledConnectionIdleTimeoutMinutes, Is.EqualTo(defaultValue.PooledConnectionIdleTimeoutMinutes), 
                "PooledConnectionIdleTimeoutMinutes should use default (2)");
        }

        /// <summary>
        /// Test: NetworkConfiguration with explicit zero values should preserve zero, not trigger defaults
        /// This demonstrates edge case handling for legitimate zero values
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_ExplicitZeroValue_ShouldBePreserved()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns JSON with explicit zero value
            var zeroJson = "{\"maxRetryAttempts\": 0}";
            // An explicit 0 is a present key, so binding writes it over the initializer; the test
            // checks that no step treats 0 as missing and puts the default back.
            var zeroLdValue = LdValue.Parse(zeroJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(zeroLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - explicit zero should be preserved
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: Explicit zero should be preserved, NOT replaced with default
            Assert.That(result, Is.Not.Null, "Result should not be null");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(0), 
                "MaxRetryAttempts should be 0 (explicitly set), NOT default (3)");
            
            // Other properties should still use defaults
            Assert.That(result.RequestTimeoutMinutes, Is.EqualTo(defaultValue.RequestTimeoutMinutes), 
                "RequestTimeoutMinutes should use default (5 minutes)");
            Assert.That(result.ConnectTimeoutSeconds, Is.EqualTo(defaultValue.ConnectTimeoutSeconds), 
                "ConnectTimeoutSeconds should use default (30 seconds)");
        }

        /// <summary>
        /// Test: NetworkConfiguration with explicit empty array should preserve empty arrays
        /// This demonstrates edge case handling for legitimate empty arrays
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_ExplicitEmptyArray_ShouldBePreserved()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns JSON with explicit empty arrays
            var emptyArrayJson = "{\"noRetryClientErrors\": []}";
            // An explicit [] must replace the default list with an empty one, while
            // noRetryServerErrors is absent and keeps its default.
            var emptyArrayLdValue = LdValue.Parse(emptyArrayJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(emptyArrayLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - explicit empty array should be preserved
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: Explicit empty array should be preserved, NOT replaced with default
            Assert.That(result, Is.Not.Null, "Result should not be null");
            Assert.That(result.NoRetryClientErrors, Is.Empty, 
                "NoRetryClientErrors should be empty (explicitly set), NOT default array");
            
            // Other properties should still use defaults
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(defaultValue.MaxRetryAttempts), 
                "MaxRetryAttempts should use default (3)");
            Assert.That(result.NoRetryServerErrors, Is.EqualTo(defaultValue.NoRetryServerErrors), 
                "NoRetryServerErrors should use default array");
        }

        /// <summary>
        /// Test: NetworkConfiguration with explicit null should trigger defaults
        /// This demonstrates that null values still trigger defaults as expected
        /// </summary>
        [Test]
        public void GetFlag_NetworkConfiguration_ExplicitNull_ShouldUseDefault()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns JSON with explicit null value
            var nullJson = "{\"maxRetryAttempts\": null, \"connectTimeoutSeconds\": 60}";
            // Unlike the BrowserConfiguration tests, where an explicit null Title stays null, here
            // a null maxRetryAttempts is expected to leave the default in place, while
            // connectTimeoutSeconds in the same object still takes 60.
            var nullLdValue = LdValue.Parse(nullJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(nullLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);
            
            var defaultValue = NetworkConfiguration.Default;

            // Act: Call the Network.Config flag path - explicit null should use default
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: Explicit null should use default, not explicit null
            Assert.That(result, Is.Not.Null, "Result should not be null");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(defaultValue.MaxRetryAttempts), 
                "MaxRetryAttempts should use default (3) because explicit null was provided");
            Assert.That(result.ConnectTimeoutSeconds, Is.EqualTo(60), 
                "ConnectTimeoutSeconds should use provided value (60)");
        }

        /// <summary>
        /// Test: NetworkConfiguration with multiple explicit zero-like values should preserve them all
        /// This comprehensively tests that JSON explicit values are never treated as CLR defaults
        /// </summary>
        [Test] 
        public void GetFlag_NetworkConfiguration_MultipleZeroLikeValues_ShouldAllBePreserved()
        {
            // Arrange: Set up feature manager with mocked LaunchDarkly provider
            var mockLogger = new Mock<ILogger>();
            var featureManager = new FeatureManager(mockLogger.Object);
            featureManager.ClearAllPersistedFlags(); // Clean state
            
            var mockProvider = new Mock<IFeatureManagerProvider>();
            mockProvider.Setup(p => p.Name).Returns("LaunchDarklyProvider");
            
            // Mock provider returns JSON with multiple zero/empty values
            var zeroJson = "{\"maxRetryAttempts\": 0, \"baseRetryDelayMs\": 0, \"maxRetryJitterMs\": 0, \"noRetryClientErrors\": [], \"noRetryServerErrors\": []}";
            // Five keys are set to 0 or [] together; each must override its initializer, so zero
            // and empty values are kept even when several appear at once.
            var zeroLdValue = LdValue.Parse(zeroJson);
            mockProvider.Setup(p => p.GetFlag("network-config", It.IsAny<object>()))
                       .Returns(zeroLdValue);
            
            featureManager.RegisterFeatureProvider(mockProvider.Object);

            // Act: Call the Network.Config flag path - all explicit zeros/empties should be preserved
            var result = featureManager.GetFlag<NetworkConfiguration>(FeatureCatalog.Network.Config);
            
            // Assert: All explicit zero-like values should be preserved, NOT replaced with defaults
            Assert.That(result, Is.Not.Null, "Result should not be null");
            Assert.That(result.MaxRetryAttempts, Is.EqualTo(0), 
                "MaxRetryAttempts should be 0 (explicitly set)");
            Assert.That(result.BaseRetryDelayMs, Is.EqualTo(0), 
                "BaseRetryDelayMs should be 0 (explicitly set)");
            Assert.That(result.MaxRetryJitterMs, Is.EqualTo(0), 
                "MaxRetryJitterMs should be 0 (explicitly set)");
            Assert.That(result.NoRetryClientErrors, Is.Empty, 
                "NoRetryClientErrors should be empty (explicitly set)");
            Assert.That(result.NoRetryServerErrors, Is.Empty, 
                "NoRetryServerErrors should be empty (explicitly set)");
        }

        /// <summary>
        /// Test: Direct ConvertData test with empty JSON to NetworkConfiguration
        /// This tests the core conversion logic without going through the full GetFlag pipeline
        /// </summary>
        [Test]
        public void ConvertData_NetworkConfiguration_EmptyObject_ShouldUsePropertyInitializers()
        {
            // Arrange: Direct conversion test for the ConvertData method
            var emptyJson = "{}";
            // Calls ConvertData directly on {} with no GetFlag, provider or catalog involved, so
            // if this test passes while the GetFlag empty-object test fails, the difference lies
            // in the GetFlag path rather than in conversion.
            var emptyLdValue = LdValue.Parse(emptyJson);
            var expectedDefaults = NetworkConfiguration.Default;

            // Act: Convert empty JSON to NetworkConfiguration
            var result = FeatureManager.ConvertData<NetworkConfiguration>(emptyLdValue, out var converted);
            
            // Assert: Conversion should succeed and use property initializers, not CLR defaults
            Assert.That(result, Is.True, "Conversion should succeed");
            Assert.That(converted, Is.Not.Null, "Converted object should not be null");
            
            // Verify all properties have property initializer defaults, not CLR defaults (0, false, or empty)
            Assert.That(converted!.MaxRetryAttempts, Is.EqualTo(expectedDefaults.MaxRetryAttempts), 
                $"MaxRetryAttempts should be {expectedDefaults.MaxRetryAttempts} (property initializer), not 0 (CLR default)");
            // The assertion messages are built from the expected values, so a failure names the
            // initializer value that was wanted.
            Assert.That(converted.RequestTimeoutMinutes, Is.EqualTo(expectedDefaults.RequestTimeoutMinutes), 
                $"RequestTimeoutMinutes should be {expectedDefaults.RequestTimeoutMinutes} (property initializer), not 0 (CLR default)");
            Assert.That(converted.ConnectTimeoutSeconds, Is.EqualTo(expectedDefaults.ConnectTimeoutSeconds), 
                $"ConnectTimeoutSeconds should be {expectedDefaults.ConnectTimeoutSeconds} (property initializer), not 0 (CLR default)");
            Assert.That(converted.BaseRetryDelayMs, Is.EqualTo(expectedDefaults.BaseRetryDelayMs), 
                $"BaseRetryDelayMs should be {expectedDefaults.BaseRetryDelayMs} (property initializer), not 0 (CLR default)");
            Assert.That(converted.MaxRetryJitterMs, Is.EqualTo(expectedDefaults.MaxRetryJitterMs), 
                $"MaxRetryJitterMs should be {expectedDefaults.MaxRetryJitterMs} (property initializer), not 0 (CLR default)");
        }
    }
}
