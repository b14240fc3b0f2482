/*
 * Unit tests that pin down two behaviours of SessionItem: IsSameProcess, which compares the
 * process of two sessions, and SetL2WebsiteConfiguration, which picks a website entry for a URL
 * and stores it in L2WebsiteConfig. A fresh Moq mock of IActiveWindowInformation is wrapped in a
 * new SessionItem before every test. Each test then configures the mock's ProcessName, ProcessId
 * or WindowClass, so the expected results hold only if SessionItem reads those properties when its
 * methods run. Private helpers make the window a browser or a non-browser and build lists of
 * mocked IWebsiteEntry objects with different optional fields filled in. A rejected call is
 * expected to return false and leave L2WebsiteConfig unchanged; an accepted one returns true with
 * fields copied from the first matching entry.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Models;
using Moq;
using NUnit.Framework;

namespace Raldevan.Base.Tests;

[TestFixture]
public class SessionItemProcessTests
{
    /// <summary>
    /// Replaced before every test by SetUp; the null-forgiving initialiser only silences the
    /// nullable warning until then, so these fields must not be read outside a test or the helpers
    /// it calls.
    /// </summary>
    private SessionItem _sessionItem = null!;
    /// <summary>
    /// The browser and non-browser helpers add their setups to this same mock, and a later Moq
    /// setup for a property replaces an earlier one, so a test that adds its own setup after
    /// calling a helper gets its own value.
    /// </summary>
    private Mock<IActiveWindowInformation> _mockActiveWindowInfo = null!;

    [SetUp]
    public void SetUp()
    {
        // A loose Moq mock returns defaults for anything not set up, so ProcessId of type uint?
        // comes back null and ProcessName and WindowClass come back null unless a test sets them.
        _mockActiveWindowInfo = new Mock<IActiveWindowInformation>();
        // The time and the trailing null are the same for every SessionItem built in this fixture,
        // so no test depends on them; only the window information varies between cases.
        _sessionItem = new SessionItem(_mockActiveWindowInfo.Object, DateTime.UtcNow, null);
    }

    [Test]
    public void IsSameProcess_WhenOtherSessionIsNull_ReturnsFalse()
    {
        // The current process data is valid here, so the expected false can come only from the
        // null argument.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);

        bool result = _sessionItem.IsSameProcess(null);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenCurrentProcessNameIsNull_ReturnsFalse()
    {
        // A null name on the current side must give false even though the other side is "chrome"
        // with the same id 1234, so a matching id does not make up for a missing name.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns((string?)null);
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenCurrentProcessNameIsEmpty_ReturnsFalse()
    {
        // Same as the null-name case but with an empty name; both ids are 1234, so the expected
        // false rests on the names alone.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenOtherProcessNameIsNull_ReturnsFalse()
    {
        // Mirror of the two cases above, with the missing name on the other session, so the name
        // check is expected to hold in both directions.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns((string?)null);
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenOtherProcessNameIsEmpty_ReturnsFalse()
    {
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesDifferent_ReturnsFalse()
    {
        // The ids match at 1234 but "chrome" differs from "firefox", so agreeing ids alone are
        // expected to give false.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("firefox");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameButCaseDifferent_ReturnsTrue()
    {
        // "Chrome" and "CHROME" are expected to count as the same process, so names are compared
        // without regard to case.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("Chrome");
        // Both ids are null, which the null-id cases below show does not affect the result, so the
        // outcome rests on the names alone.
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("CHROME");
        otherMockInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.True);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameAndProcessIdsSame_ReturnsTrue()
    {
        // The full match: name "chrome" and id 1234 on both sides give true.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.True);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameButProcessIdsDifferent_ReturnsFalse()
    {
        // Same name but ids 1234 and 5678 give false, so when both ids are present they must also
        // agree.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns(5678u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.False);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameAndCurrentProcessIdIsNull_ReturnsTrue()
    {
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        // A null id on either side is expected to skip the id comparison: here null against 1234
        // still gives true because the names match.
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns(1234u);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.True);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameAndOtherProcessIdIsNull_ReturnsTrue()
    {
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns(1234u);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        // The same rule with the null on the other session: 1234 against null gives true.
        otherMockInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.True);
    }

    [Test]
    public void IsSameProcess_WhenProcessNamesSameAndBothProcessIdsAreNull_ReturnsTrue()
    {
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        // With no id on either side, matching names alone are expected to give true.
        _mockActiveWindowInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        
        var otherMockInfo = new Mock<IActiveWindowInformation>();
        otherMockInfo.Setup(x => x.ProcessName).Returns("chrome");
        otherMockInfo.Setup(x => x.ProcessId).Returns((uint?)null);
        var otherSession = new SessionItem(otherMockInfo.Object, DateTime.UtcNow, null);

        bool result = _sessionItem.IsSameProcess(otherSession);

        Assert.That(result, Is.True);
    }

    // Tests for SetL2WebsiteConfiguration method

    [Test]
    public void SetL2WebsiteConfiguration_WhenWebsiteEntriesIsNull_ReturnsFalse()
    {
        // Arrange
        // Setup browser session
        SetupBrowserSession();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(null, "https://example.com");
        
        // Assert
        Assert.That(result, Is.False);
        // A rejected call is expected to leave the property untouched, which here means still
        // null.
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenWebsiteEntriesIsEmpty_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        // An empty list is expected to give the same result as null, since there is no entry to
        // match against.
        var websiteEntries = new List<IWebsiteEntry>();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenNotBrowserSession_ReturnsFalse()
    {
        // Arrange
        SetupNonBrowserSession();
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenL2WebsiteConfigAlreadySet_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateValidWebsiteEntries();

        // First call sets the configuration
        _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");

        // Second call
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://different.com");

        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig!.WebsiteUrl, Is.EqualTo("example.com"));
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenUrlIsNull_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        // The entries are valid, so the expected false comes from the null URL alone.
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, null);
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenUrlIsEmpty_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenUrlIsWhitespace_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        // Three spaces are expected to be rejected with the same outcome as null and empty.
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "   ");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenNoMatchingEntry_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://nomatch.com");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenMatchingEntryHasNoL2Parameters_ReturnsFalse()
    {
        // Arrange
        SetupBrowserSession();
        // The entry matches by name but has neither MetadataSignatures nor IgnoreTitles; that is
        // expected to give false, while the next tests show either one alone is enough for true.
        var websiteEntries = CreateWebsiteEntriesWithoutL2Parameters();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.False);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Null);
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenMatchingEntryWithMetadataSignatures_ReturnsTrue()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateValidWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.True);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig!.WebsiteUrl, Is.EqualTo("example.com"));
        // Description is expected to come from the entry's DisplayName, "Example Site".
        Assert.That(_sessionItem.L2WebsiteConfig.Description, Is.EqualTo("Example Site"));
        Assert.That(_sessionItem.L2WebsiteConfig.AccessibilitySignatureMetadataEntries, Is.Not.Null);
        // CreateValidWebsiteEntries supplied exactly one signature, so the copied array is
        // expected to hold one entry.
        Assert.That(_sessionItem.L2WebsiteConfig.AccessibilitySignatureMetadataEntries?.Length, Is.EqualTo(1));
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenMatchingEntryWithIgnoreTitles_ReturnsTrue()
    {
        // Arrange
        SetupBrowserSession();
        // These entries have null MetadataSignatures, so ignore titles alone must be enough for
        // the entry to qualify.
        var websiteEntries = CreateWebsiteEntriesWithIgnoreTitles();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.True);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig!.WebsiteUrl, Is.EqualTo("example.com"));
        Assert.That(_sessionItem.L2WebsiteConfig.IgnoreTitles, Is.Not.Null);
        // Both titles from the entry are expected, so the list is carried over in full.
        Assert.That(_sessionItem.L2WebsiteConfig.IgnoreTitles?.Length, Is.EqualTo(2));
        Assert.That(_sessionItem.L2WebsiteConfig.IgnoreTitles, Contains.Item("Loading..."));
        Assert.That(_sessionItem.L2WebsiteConfig.IgnoreTitles, Contains.Item("Please wait"));
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenMatchingEntryWithAllProperties_ReturnsTrue()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateFullWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.True);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig!.WebsiteUrl, Is.EqualTo("example.com"));
        Assert.That(_sessionItem.L2WebsiteConfig.Description, Is.EqualTo("Example Site"));
        Assert.That(_sessionItem.L2WebsiteConfig.IgnoreTitles, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig.AccessibilitySignatureMetadataEntries, Is.Not.Null);
        Assert.That(_sessionItem.L2WebsiteConfig.SuggestedTaxonomy, Is.Not.Null);
        // The taxonomy, both templates and the group are expected to pass through unchanged from
        // the entry built in CreateFullWebsiteEntries.
        Assert.That(_sessionItem.L2WebsiteConfig.TitleBarTemplate, Is.EqualTo("Title: {title}"));
        Assert.That(_sessionItem.L2WebsiteConfig.DescriptionTemplate, Is.EqualTo("Description: {description}"));
        Assert.That(_sessionItem.L2WebsiteConfig.Group, Is.EqualTo("TestGroup"));
    }

    [Test]
    public void SetL2WebsiteConfiguration_WhenMultipleMatchingEntries_UsesFirstMatch()
    {
        // Arrange
        SetupBrowserSession();
        var websiteEntries = CreateMultipleMatchingWebsiteEntries();
        
        // Act
        var result = _sessionItem.SetL2WebsiteConfiguration(websiteEntries, "https://example.com");
        
        // Assert
        Assert.That(result, Is.True);
        Assert.That(_sessionItem.L2WebsiteConfig, Is.Not.Null);
        // Both entries name "example.com" and both qualify, so the expected "Example Site 1" shows
        // the first match in list order wins.
        Assert.That(_sessionItem.L2WebsiteConfig!.Description, Is.EqualTo("Example Site 1"));
    }

    // Helper methods for tests
    private void SetupBrowserSession()
    {
        // This process name and window class together make the browser case; the tests do not show
        // which of the two SessionItem checks.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("chrome");
        _mockActiveWindowInfo.Setup(x => x.WindowClass).Returns("Chrome_WidgetWin_1");
    }

    private void SetupNonBrowserSession()
    {
        // A plain editor window, expected to be treated as not a browser even with matching
        // website entries.
        _mockActiveWindowInfo.Setup(x => x.ProcessName).Returns("notepad");
        _mockActiveWindowInfo.Setup(x => x.WindowClass).Returns("Notepad");
    }

    /// <summary>
    /// One entry for "example.com" that qualifies only through a single metadata signature, since
    /// IgnoreTitles is explicitly null.
    /// </summary>
    private List<IWebsiteEntry> CreateValidWebsiteEntries()
    {
        var mockEntry = new Mock<IWebsiteEntry>();
        mockEntry.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry.Setup(x => x.DisplayName).Returns("Example Site");
        mockEntry.Setup(x => x.MetadataSignatures).Returns(new[] { CreateAccessibilitySignatureEntry("test-signature") });
        mockEntry.Setup(x => x.IgnoreTitles).Returns((string[]?)null);
        return new List<IWebsiteEntry> { mockEntry.Object };
    }

    /// <summary>
    /// Matches by name but has both qualifying fields null, for the case where a name match alone
    /// is expected to be rejected.
    /// </summary>
    private List<IWebsiteEntry> CreateWebsiteEntriesWithoutL2Parameters()
    {
        var mockEntry = new Mock<IWebsiteEntry>();
        mockEntry.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry.Setup(x => x.DisplayName).Returns("Example Site");
        mockEntry.Setup(x => x.MetadataSignatures).Returns((AccessibilitySignatureMetadataEntry[]?)null);
        mockEntry.Setup(x => x.IgnoreTitles).Returns((string[]?)null);
        return new List<IWebsiteEntry> { mockEntry.Object };
    }

    /// <summary>
    /// Qualifies only through its two ignore titles, with MetadataSignatures null.
    /// </summary>
    private List<IWebsiteEntry> CreateWebsiteEntriesWithIgnoreTitles()
    {
        var mockEntry = new Mock<IWebsiteEntry>();
        mockEntry.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry.Setup(x => x.DisplayName).Returns("Example Site");
        mockEntry.Setup(x => x.MetadataSignatures).Returns((AccessibilitySignatureMetadataEntry[]?)null);
        mockEntry.Setup(x => x.IgnoreTitles).Returns(new[] { "Loading...", "Please wait" });
        return new List<IWebsiteEntry> { mockEntry.Object };
    }

    /// <summary>
    /// Sets every optional field, so the full-properties test can check each one is copied across.
    /// </summary>
    private List<IWebsiteEntry> CreateFullWebsiteEntries()
    {
        // Only the category is set; the test checks just that SuggestedTaxonomy is not null.
        var taxonomy = new Taxonomy { Category = TaxonomyCategory.Document };
        var mockEntry = new Mock<IWebsiteEntry>();
        mockEntry.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry.Setup(x => x.DisplayName).Returns("Example Site");
        mockEntry.Setup(x => x.MetadataSignatures).Returns(new[] { CreateAccessibilitySignatureEntry("test-signature") });
        mockEntry.Setup(x => x.IgnoreTitles).Returns(new[] { "Loading..." });
        mockEntry.Setup(x => x.SuggestedTaxonomy).Returns(taxonomy);
        mockEntry.Setup(x => x.TitleBarTemplate).Returns("Title: {title}");
        mockEntry.Setup(x => x.DescriptionTemplate).Returns("Description: {description}");
        mockEntry.Setup(x => x.Group).Returns("TestGroup");
        return new List<IWebsiteEntry> { mockEntry.Object };
    }

    /// <summary>
    /// Two entries with the same name that both qualify through a signature; only their display
    /// names and signature texts differ, so the result shows which one was taken.
    /// </summary>
    private List<IWebsiteEntry> CreateMultipleMatchingWebsiteEntries()
    {
        var mockEntry1 = new Mock<IWebsiteEntry>();
        mockEntry1.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry1.Setup(x => x.DisplayName).Returns("Example Site 1");
        mockEntry1.Setup(x => x.MetadataSignatures).Returns(new[] { CreateAccessibilitySignatureEntry("test-signature-1") });
        
        var mockEntry2 = new Mock<IWebsiteEntry>();
        mockEntry2.Setup(x => x.ApplicationName).Returns("example.com");
        mockEntry2.Setup(x => x.DisplayName).Returns("Example Site 2");
        mockEntry2.Setup(x => x.MetadataSignatures).Returns(new[] { CreateAccessibilitySignatureEntry("test-signature-2") });
        
        return new List<IWebsiteEntry> { mockEntry1.Object, mockEntry2.Object };
    }

    /// <summary>
    /// Only the signature text differs between callers.
    /// </summary>
    private AccessibilitySignatureMetadataEntry CreateAccessibilitySignatureEntry(string signature)
    {
        // The tests only count the returned entries and never read these fields back.
        return new AccessibilitySignatureMetadataEntry
        {
            MetadataField = "TestField",
            AccessibilitySignature = signature,
            NewActivity = false
        };
    }
}
