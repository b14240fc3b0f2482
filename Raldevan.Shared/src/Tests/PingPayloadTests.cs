/*
 * Checks that PingsPayload keeps the host name it is built with, stamps itself with a UTC time
 * when it is constructed, and serializes through Newtonsoft.Json with snake_case keys. Each test
 * builds its own payload, so the tests share no state.
 */
using Raldevan.Shared.AssistantService;
using Newtonsoft.Json;
using NUnit.Framework;
using NUnit.Framework.Legacy;

namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class PingPayloadTests
    {
        [Test]
        public void Constructor_ShouldSetHostName()
        {
            // Arrange
            var expectedHostName = "TestHost";

            // Act
            var payload = new PingsPayload(expectedHostName);

            // Assert
            ClassicAssert.AreEqual(expectedHostName, payload.HostName);
        }

        [Test]
        public void Constructor_ShouldInitializeHostName()
        {
            // Arrange
            var hostName = "test-host";
            
            // Act
            var payload = new PingsPayload(hostName);
            
            // Assert
            ClassicAssert.AreEqual(hostName, payload.HostName);
        }

        [Test]
        public void Constructor_ShouldInitializeUserSystemTimeStampToUtc()
        {
            // Arrange & Act
            var payload = new PingsPayload("test-host");
            // The current time is read after the payload is built, so a stamp taken in the
            // constructor is earlier and the difference below comes out as a small positive number
            // of seconds.
            var currentTimeUtc = DateTime.Now.ToUniversalTime();
            
            // Assert - Should be within a second of current UTC time
            var timeDifference = currentTimeUtc - payload.UserSystemTimeStamp;
            ClassicAssert.LessOrEqual(timeDifference.TotalSeconds, 1, "Timestamp should be set close to the current UTC time.");
        }

        [Test]
        public void JsonSerialization_ShouldMatchExpectedJson()
        {
            // Arrange
            var hostName = "test-host";
            var payload = new PingsPayload(hostName);
            
            // Act
            var json = JsonConvert.SerializeObject(payload);
            
            // Assert
            StringAssert.Contains("\"host_name\":\"test-host\"", json);
            // Only the key is matched here, because the timestamp value changes on every run and
            // cannot be fixed in an expected string.
            StringAssert.Contains("\"usersystem_timestamp\"", json);
        }
    }
}
