/*
 * Checks the text helpers of SessionItem: case-insensitive string comparison, adding a protocol to
 * bare URLs, trimming a browser suffix from window titles, and removing a trailing new-item count.
 * Private helpers are looked up by name through reflection. Renaming one, or switching it between
 * static and instance, makes its test fail with "Method not found" rather than break the build.
 */
using System;
using System.Reflection;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Moq;
using NUnit.Framework;

namespace Raldevan.Base.Tests
{
    [TestFixture]
    public class SessionItemTest
    {
        private SessionItem _sessionItem;

        /// <summary>
        /// A new SessionItem is built before each test from a mocked window-information object and
        /// the current UTC time, so no test sees state left by another.
        /// </summary>
        [SetUp]
        public void SetUpForTests()
        {
            var mockActiveWindowInformation = new Mock<IActiveWindowInformation>();
            _sessionItem = new SessionItem(mockActiveWindowInformation.Object, DateTime.UtcNow);
        }

        [Test]
        [TestCase("test", "test", true)]
        [TestCase("Test", "test", true)]
        [TestCase("TEST", "test", true)]
        [TestCase("test1", "test2", false)]
        [TestCase("test", "TEST1", false)]
        [TestCase("", "", false)]
        [TestCase(null, null, false)]
        [TestCase(null, "test", false)]
        [TestCase("test", null, false)]
        public void AreStringsEqual_ShouldReturnExpectedResult(string? str1, string? str2, bool expectedResult)
        {
            // The lookup asks only for non-public instance methods, so GetMethod returns null if
            // the helper becomes public or static.
            var methodInfo = typeof(SessionItem).GetMethod("AreStringsEqual", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo is not null)
            {
                // The cast with "as bool?" turns a non-bool return into null, which then fails the
                // equality check instead of throwing. The cases require that two empty strings, or
                // any pair containing null, count as not equal.
                var result = methodInfo.Invoke(_sessionItem, [str1, str2]) as bool?;
                Assert.That(result, Is.EqualTo(expectedResult));
            }
            else
            {
                Assert.Fail("Method not found");
            }
        }

        [Test]
        [TestCase("example.com", "http://example.com")]
        [TestCase("http://example.com", "http://example.com")]
        [TestCase("https://example.com", "https://example.com")]
        [TestCase("ftp://example.com", "ftp://example.com")]
        public void FormatUrlWithProtocolIfNeeded_ShouldReturnExpectedResult(string input, string expected)
        {
            var methodInfo = typeof(SessionItem).GetMethod("FormatUrlWithProtocolIfNeeded", BindingFlags.NonPublic | BindingFlags.Instance);
            if (methodInfo is not null)
            {
                var result = methodInfo.Invoke(_sessionItem, [input]);
                Assert.That(result, Is.EqualTo(expected));
            }
            else
            {
                Assert.Fail("Method not found");
            }
        }

        [Test]
        [TestCase("Example - Google Chrome", "Example")]
        [TestCase("Example - Microsoft Edge", "Example")]
        [TestCase("Example - Internet Explorer", "Example")]
        [TestCase("Example — Mozilla Firefox", "Example")]
        [TestCase("Example", "Example")]
        public void CleanWindowTitle_ShouldReturnExpectedResult(string input, string expected)
        {
            // CleanWindowTitle is public and static, so it is called directly. The cases strip the
            // suffix after either a hyphen or an em dash, and return a title with no suffix
            // unchanged.
            var result = SessionItem.CleanWindowTitle(input);
            Assert.That(result, Is.EqualTo(expected));
        }

        [Test]
        [TestCase("Channel - 5 new items", "Channel")]
        [TestCase("Channel - 1 new item", "Channel")]
        [TestCase("Channel - 10 new items", "Channel")]
        [TestCase("Channel", "Channel")]
        public void StripTextSlackNextText_ShouldReturnExpectedResult(string input, string expected)
        {
            // The helper is static, so the lookup uses BindingFlags.Static and Invoke gets null as
            // its target. The cases cover singular, plural and two-digit counts.
            var methodInfo = typeof(SessionItem).GetMethod("StripTextSlackNextText", BindingFlags.NonPublic | BindingFlags.Static);
            if (methodInfo is not null)
            {
                var result = methodInfo.Invoke(null, [input]);
                Assert.That(result, Is.EqualTo(expected));
            }
            else
            {
                Assert.Fail("Method not found");
            }
        }
    }
}
