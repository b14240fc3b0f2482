using NUnit.Framework;
using Moq;
using System.Linq.Expressions;
using Raldevan.Base.Interfaces;
using Raldevan.Base.Helpers;
using Newtonsoft.Json;
using NUnit.Framework.Legacy;

namespace Raldevan.Base.Tests;

/// <summary>
/// Stateless test fixture: the only field is the logger, and SetUp replaces it before every test,
/// so no test depends on what another one did.
/// </summary>
[TestFixture]
public class UrlHelperTest
{
    /// <summary>
    /// Passed to the UrlHelper list and local-file methods; the host and domain methods take no
    /// logger.
    /// </summary>
    private ILogger _logger;

    [SetUp]
    public void SetUpForTests()
    {
        // A default Moq mock is loose, so any logging call UrlHelper makes is accepted and does
        // nothing, and no test can fail because of logging.
        _logger = new Mock<ILogger>().Object;
    }

    /// <summary>
    /// Builds one mocked entry per domain string, in input order, for the WebsiteIncludedInList
    /// tests; an empty params array yields an empty sequence.
    /// </summary>
    private static IEnumerable<IWebsiteEntry> CreateWebsiteEntries(params string[] domains)
    {
        // Select is lazy, so fresh mock objects are built each time UrlHelper enumerates the
        // sequence, and nothing is built if it never enumerates it.
        return domains.Select(domain =>
        {
            var mock = new Mock<IWebsiteEntry>();
            // ApplicationName and DisplayName both return the raw domain string, so the lookup
            // sees the same value whichever property it reads.
            mock.Setup(x => x.ApplicationName).Returns(domain);
            mock.Setup(x => x.DisplayName).Returns(domain);
            return mock.Object;
        });
    }
    
    [Test]
    [TestCase("http://www.example.com", "www.example.com")]
    [TestCase("https://www.example.com", "www.example.com")]
    [TestCase("www.example.com", "www.example.com")]
    [TestCase("http://example.com", "example.com")]
    [TestCase("https://example.com", "example.com")]
    [TestCase("example.com", "example.com")]
    [TestCase("http://stackoverflow.example.com", "stackoverflow.example.com")]
    [TestCase("http://www.example.com/page", "www.example.com")]
    [TestCase("http://www.example.com/page?id=1&product=2", "www.example.com")]
    [TestCase("http://www.example.com/page#start", "www.example.com")]
    [TestCase("http://www.example.com:8080", "www.example.com")]
    [TestCase("http://127.0.0.1", "127.0.0.1")]
    [TestCase("https://www.example.com", "www.example.com")]
    [TestCase("https://stackoverflow.example.com", "stackoverflow.example.com")]
    [TestCase("https://www.example.com/page", "www.example.com")]
    [TestCase("https://www.example.com/page?id=1&product=2", "www.example.com")]
    [TestCase("https://www.example.com/page#start", "www.example.com")]
    [TestCase("https://www.example.com:8080", "www.example.com")]
    [TestCase("https://127.0.0.1", "127.0.0.1")]
    [TestCase("https://www1.example.com/page", "www1.example.com")]
    [TestCase("https://www2.example.com/page?id=1&product=2", "www2.example.com")]
    [TestCase("www.Website.tld", "www.website.tld")]
    public void GetHostFromValidUrl(string url, string expected_result)
    {
        string result = UrlHelper.GetHostFromUrl(url);
        // The message carries both the input and the actual result, so a failing row can be found
        // without a debugger.
        ClassicAssert.AreEqual(result, expected_result, "The url should be valid: " + url + ", result: " + result);
    }    
    
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/file:///C:/test.pdf", "file:///C:/test.pdf")]
    [TestCase("file:///C:/test.pdf", "file:///C:/test.pdf")]
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/https://teas.uspto.gov/aou/xslt.service?nozip=yes&stamp=USPTO/AOU-203.0.113.10-20250407152716404471-eTEAS-900fd55f8324ca2d45128f6eb65b8197735205782b432f2e62b2bd49747cc430&obj=SPN0-7311014061-20250407152716404471_._DOC-0001_Figurative_Design__Sample_Logo__Specimen__1_.pdf", "https://teas.uspto.gov/aou/xslt.service?nozip=yes&stamp=USPTO/AOU-203.0.113.10-20250407152716404471-eTEAS-900fd55f8324ca2d45128f6eb65b8197735205782b432f2e62b2bd49747cc430&obj=SPN0-7311014061-20250407152716404471_._DOC-0001_Figurative_Design__Sample_Logo__Specimen__1_.pdf")]
    [TestCase("https://teas.uspto.gov/aou/xslt.service?nozip=yes&stamp=USPTO/AOU-203.0.113.10-20250407152716404471-eTEAS-900fd55f8324ca2d45128f6eb65b8197735205782b432f2e62b2bd49747cc430&obj=SPN0-7311014061-20250407152716404471_._DOC-0001_Figurative_Design__Sample_Logo__Specimen__1_.pdf", "https://teas.uspto.gov/aou/xslt.service?nozip=yes&stamp=USPTO/AOU-203.0.113.10-20250407152716404471-eTEAS-900fd55f8324ca2d45128f6eb65b8197735205782b432f2e62b2bd49747cc430&obj=SPN0-7311014061-20250407152716404471_._DOC-0001_Figurative_Design__Sample_Logo__Specimen__1_.pdf")]
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/https://test.com/test?chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/test", "https://test.com/test?chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/test")]
    [TestCase("https://test.com/test?chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj", "https://test.com/test?chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj")]
    public void GetChromeExtensionHostFromValidUrl(string url, string expected_result)
    {
        string result = UrlHelper.CleanUrl(url);
        ClassicAssert.AreEqual(result, expected_result, "The url should be valid: " + url + ", result: " + result);
    }    
    
    /// <summary>
    /// Every input has a misspelled or unknown scheme in place of http or https.
    /// </summary>
    [Test]
    [TestCase("htftp://www.example.com")]
    [TestCase("htt://stackoverflow.example.com")]
    [TestCase("htp://www.example.com/page?id=1&product=2")]
    [TestCase("ttp://www.example.com/page#start")]
    [TestCase("httpw://127.0.0.1")]
    [TestCase("hts://www.example.com/page#start")]
    public void GetHostFromInvalidUrl(string url)
    {
        string result = UrlHelper.GetHostFromUrl(url);
        // The check requires only that GetHostFromUrl returns some non-null string for these
        // inputs; it does not fix which host.
        ClassicAssert.AreNotEqual(result, null, "The url should be invalid: " + url + ", result: " + result);
    }
    
    /// <summary>
    /// Each row differs from its list entry in one way, so a failure points to one rule: letter
    /// case ("APP.sLack.Com"), a trailing slash, or an https scheme with a trailing slash.
    /// </summary>
    [Test]
    [TestCase("APP.sLack.Com")]
    [TestCase("teamwiki.example/")]
    [TestCase("https://trainees.easyllama.com/")]
    public void TestWebsiteIncludedInDefaultList(string url)
    {
        // Entries are bare lowercase hosts with no scheme or slash, so any cleaning needed to
        // match happens on the URL side.
        var websites = new List<string>()
        {
            "app.slack.com",
            "teamwiki.example",
            "trainees.easyllama.com",
            "app.raldevan.ai",
            "mail.google.com"
        };
        var entries = CreateWebsiteEntries(websites.ToArray());
        // The logger goes in with the entries; the result is a plain yes or no, with no
        // information on which entry matched.
        bool result = UrlHelper.WebsiteIncludedInList(entries, url, _logger);
        ClassicAssert.AreEqual(result, true, "The url: " + url + ", was not found in the list");
    }
    
    /// <summary>
    /// These rows require whole-host matching: a single label ("slack"), a fragment of a label
    /// (".app", "-vault.com") or an unrelated domain must not match, even though "slack" is a
    /// substring of a listed entry.
    /// </summary>
    [Test]
    [TestCase("slack")]
    [TestCase(".app")]
    [TestCase("competitionnetwork.org")]
    [TestCase("-vault.com")]
    public void TestWebsiteNotIncludedInDefaultList(string url)
    {
        // Same list as the positive test, so the two tests together mark the edge between a hit
        // and a miss on identical data.
        var websites = new List<string>()
        {
            "app.slack.com",
            "teamwiki.example",
            "trainees.easyllama.com",
            "app.raldevan.ai",
            "mail.google.com"
        };
        var entries = CreateWebsiteEntries(websites.ToArray());
        bool result = UrlHelper.WebsiteIncludedInList(entries, url, _logger);
        ClassicAssert.AreEqual(result, false, "The url: " + url + ", was found in the list");
    }
    
    [Test]
    [TestCase("app.raldevan.ai")]
    [TestCase("www.app.raldevan.ai")]
    [TestCase("https://www.app.raldevan.ai")]
    [TestCase("http://www.app.raldevan.ai")]
    [TestCase("https://app.raldevan.ai")]
    [TestCase("https://app.raldevan.ai")]
    [TestCase("app.raldevan.ai/")]
    [TestCase("www.app.raldevan.ai/")]
    [TestCase("https://www.app.raldevan.ai/")]
    [TestCase("http://www.app.raldevan.ai/")]
    [TestCase("https://app.raldevan.ai/")]
    [TestCase("https://app.raldevan.ai/")]
    public void TestWebsiteCleanedIncludedInList(string url)
    {
        // A single entry, so a true result can only come from this host.
        var websites = new List<string>()
        {
            "app.raldevan.ai"
        };
        var entries = CreateWebsiteEntries(websites.ToArray());
        bool result = UrlHelper.WebsiteIncludedInList(entries, url, _logger);
        ClassicAssert.AreEqual(true, result, "The url: " + url + ", was not found in the list");
    }
    
    [Test]
    [TestCase("app.raldevan.ai")]
    [TestCase("www.app.raldevan.ai")]
    [TestCase("http://www.app.raldevan.ai")]
    [TestCase("https://www.app.raldevan.ai")]
    [TestCase("https://www.app.raldevan.ai/IAmASubUrlPath")]
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/http://app.raldevan.ai")]
    public void TestMatching(string url)
    {
        var websites = new List<string>()
        {
            "http://raldevan.ai"
        };
        var entries = CreateWebsiteEntries(websites.ToArray());
        bool result = UrlHelper.WebsiteIncludedInList(entries, url, _logger);
        ClassicAssert.AreEqual(true, result, "The url: " + url + ", was not found in the list");
    }
    
    /// <summary>
    /// Cases where the domain text appears but is not the host: inside a query value, at the end of
    /// a longer label with no dot before it, and in the path of a file URL wrapped in a
    /// chrome-extension prefix.
    /// </summary>
    [Test]
    [TestCase("google.com/?param=app.raldevan.ai")]
    [TestCase("iamnotlaurel.ai")]
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/file:///C:/raldevan.ai")]
    public void TestNotMatching(string url)
    {
        // A bare parent domain, so a true result for any of these rows would mean matching on
        // plain text rather than on the host.
        var websites = new List<string>()
        {
            "raldevan.ai"
        };
        var entries = CreateWebsiteEntries(websites.ToArray());
        bool result = UrlHelper.WebsiteIncludedInList(entries, url, _logger);
        ClassicAssert.AreEqual(false, result, "The url: " + url + ", was found in the list");
    }

    /// <summary>
    /// These rows require true for file: URLs with two or three slashes (fragment allowed), for a
    /// bare drive path "C:/…" even with percent-encoding, and for a file URL wrapped in a
    /// chrome-extension prefix. They require false for file: with one slash or none, for a bare
    /// "C:", for drive paths containing ':' or '|' after the drive, for other schemes (http, https,
    /// ftp, data), for a wrapped http URL and for plain host names.
    /// </summary>
    [Test]
    [TestCase("file://C:/Users/username/Documents/file.txt", true)]
    [TestCase("file:///C:/Users/username/Documents/file.txt", true)]
    [TestCase("file:///C:/Users/username/Documents/file.txt#section", true)]
    [TestCase("app.raldevan.ai", false)]
    [TestCase("www.app.raldevan.ai", false)]
    [TestCase("C:/Users/test/Downloads/Monthly%20(13).pdf", true)]
    [TestCase("C:/Projects/Designs/Final:Version.docx", false)]
    [TestCase("C:/Users/Public/DocumentsReport|2025.pdf", false)]
    [TestCase("http://www.example.com", false)]
    [TestCase("https://www.example.com", false)]
    [TestCase("www.example.com", false)]
    [TestCase("http://example.com", false)]
    [TestCase("https://example.com", false)]
    [TestCase("example.com", false)]
    [TestCase("http://stackoverflow.example.com", false)]
    [TestCase("http://www.example.com/page", false)]
    [TestCase("http://www.example.com/page?id=1&product=2", false)]
    [TestCase("http://www.example.com/page#start", false)]
    [TestCase("http://www.example.com:8080", false)]
    [TestCase("http://127.0.0.1", false)]
    [TestCase("https://www.example.com", false)]
    [TestCase("https://stackoverflow.example.com", false)]
    [TestCase("https://www.example.com/page", false)]
    [TestCase("https://www.example.com/page?id=1&product=2", false)]
    [TestCase("https://www.example.com/page#start", false)]
    [TestCase("https://www.example.com:8080", false)]
    [TestCase("https://127.0.0.1", false)]
    [TestCase("https://www1.example.com/page", false)]
    [TestCase("https://www2.example.com/page?id=1&product=2", false)]
    [TestCase("not a url", false)]
    [TestCase("file:/missing/slashes.txt", false)]
    [TestCase("ftp://ftp.example.com/file.txt", false)]
    [TestCase("data:text/plain;base64,SGVsbG8sIFdvcmxkIQ==", false)]
    [TestCase("C:", false)]
    [TestCase("slashes.txt", false)]
    [TestCase("file:C:/just-one-slash", false)]
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/file:///C:/test.pdf", true)]       
    [TestCase("chrome-extension://efaidnbmnnnibpcajpcglclefindmkaj/http://example.com", false)]    
    public void TestWebsiteIsLocalFile(string url, bool expectedIsLocalFile)
    {
        bool result = UrlHelper.WebsiteIsLocalFile(url, _logger);
        // Expected value first, then actual, so an NUnit failure message reports them the right
        // way round.
        ClassicAssert.AreEqual(expectedIsLocalFile, result, "The url: " + url + ", was not recognized as a local file");
    }

    /// <summary>
    /// Positive IsUrlMatchingDomain rows: the domain matches its own host and any depth of
    /// subdomain, over http or https, whatever path, query, fragment or port follows.
    /// </summary>
    [Test]
    [TestCase("https://intuit.com", "intuit.com", true, "Exact domain match should work")]
    [TestCase("https://app.intuit.com", "intuit.com", true, "Single level subdomain should match")]
    [TestCase("https://qbo.app.intuit.com", "intuit.com", true, "Multi-level subdomain should match")]
    [TestCase("https://www.intuit.com", "intuit.com", true, "www subdomain should match")]
    [TestCase("http://api.intuit.com", "intuit.com", true, "HTTP protocol should work")]
    [TestCase("https://intuit.com/path/to/page", "intuit.com", true, "URL with path should match")]
    [TestCase("https://intuit.com?query=value", "intuit.com", true, "URL with query string should match")]
    [TestCase("https://intuit.com#fragment", "intuit.com", true, "URL with fragment should match")]
    [TestCase("https://intuit.com:8080", "intuit.com", true, "URL with port should match")]
    [TestCase("https://app.intuit.com/complex/path?param=value&other=123#section", "intuit.com", true, "Complex URL should match")]
    public void TestIsUrlMatchingDomain_ValidMatches(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Negative rows: the domain must match a whole label at the end of the host. "fakeintuit.com"
    /// fails because no dot comes before the domain, "intuit.com.evil.com" fails because the domain
    /// is not the suffix, and text found only in the path, query or fragment never counts.
    /// </summary>
    [Test]
    [TestCase("https://fakeintuit.com", "intuit.com", false, "Similar domain should NOT match")]
    [TestCase("https://intuit.com.evil.com", "intuit.com", false, "Domain as subdomain of malicious domain should NOT match")]
    [TestCase("https://evilintuit.com", "intuit.com", false, "Domain with prefix should NOT match")]
    [TestCase("https://intuitcom.evil.org", "intuit.com", false, "Domain without dot should NOT match")]
    [TestCase("https://example.com/intuit.com", "intuit.com", false, "Domain in path should NOT match")]
    [TestCase("https://example.com?domain=intuit.com", "intuit.com", false, "Domain in query parameter should NOT match")]
    [TestCase("https://example.com#intuit.com", "intuit.com", false, "Domain in fragment should NOT match")]
    [TestCase("https://google.com", "intuit.com", false, "Different domain should NOT match")]
    [TestCase("https://bill.com", "intuit.com", false, "Different valid domain should NOT match")]
    [TestCase("https://sub.malicious-intuit.com", "intuit.com", false, "Malicious domain with subdomain should NOT match")]
    public void TestIsUrlMatchingDomain_InvalidMatches(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Matching ignores ASCII case on both sides. A host that only looks similar because of
    /// accented letters must give false rather than throw or be folded to plain ASCII.
    /// </summary>
    [Test]
    [TestCase("https://INTUIT.COM", "intuit.com", true, "Uppercase URL should match lowercase domain")]
    [TestCase("https://intuit.com", "INTUIT.COM", true, "Lowercase URL should match uppercase domain")]
    [TestCase("https://App.INTUIT.com", "intuit.COM", true, "Mixed case should work")]
    [TestCase("https://Āpp.intūit.com", "intuit.com", false, "Unicode characters should not cause crashes")]
    public void TestIsUrlMatchingDomain_CaseSensitivity(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Any null, empty or whitespace-only url or domain, alone or together, must give false; no row
    /// here may throw.
    /// </summary>
    [Test]
    [TestCase(null, "intuit.com", false, "Null URL should return false")]
    [TestCase("", "intuit.com", false, "Empty URL should return false")]
    [TestCase("   ", "intuit.com", false, "Whitespace URL should return false")]
    [TestCase("https://intuit.com", null, false, "Null domain should return false")]
    [TestCase("https://intuit.com", "", false, "Empty domain should return false")]
    [TestCase("https://intuit.com", "   ", false, "Whitespace domain should return false")]
    [TestCase(null, null, false, "Both null should return false")]
    [TestCase("", "", false, "Both empty should return false")]
    public void TestIsUrlMatchingDomain_NullAndEmptyInputs(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Input with no usable host, a missing or malformed scheme, or a scheme other than http or
    /// https (ftp, javascript, data) must give false, even when the host text equals the domain as
    /// in the ftp row.
    /// </summary>
    [Test]
    [TestCase("not-a-url", "intuit.com", false, "Invalid URL should return false")]
    [TestCase("://missing-protocol.com", "intuit.com", false, "Malformed protocol should return false")]
    [TestCase("http://", "intuit.com", false, "URL with no host should return false")]
    [TestCase("https:///path/only", "intuit.com", false, "URL with empty host should return false")]
    [TestCase("ftp://intuit.com", "intuit.com", false, "Non-HTTP protocols should return false due to no protocol adding")]
    [TestCase("javascript:alert('test')", "intuit.com", false, "JavaScript URL should return false")]
    [TestCase("data:text/plain,hello", "intuit.com", false, "Data URL should return false")]
    public void TestIsUrlMatchingDomain_MalformedUrls(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// A leading chrome-extension wrapper is removed, and input without a scheme is still matched:
    /// both a bare domain and a bare subdomain match, with or without a wrapper.
    /// </summary>
    [Test]
    [TestCase("chrome-extension://abcd1234/https://app.intuit.com", "intuit.com", true, "Chrome extension wrapped URL should work")]
    [TestCase("chrome-extension://abcd1234/intuit.com", "intuit.com", true, "Chrome extension with domain only should work")]
    [TestCase("intuit.com", "intuit.com", true, "URL without protocol should work (gets http:// added)")]
    [TestCase("app.intuit.com", "intuit.com", true, "Subdomain without protocol should work")]
    public void TestIsUrlMatchingDomain_UrlCleaning(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Exact and one-level-subdomain matches across several second-level domains, including one
    /// under .co, so matching is not tied to a .com suffix.
    /// </summary>
    [Test]
    [TestCase("https://app.bill.com", "bill.com", true, "Bill.com subdomain should match")]
    [TestCase("https://secure.divvy.co", "divvy.co", true, "Divvy.co subdomain should match") ]
    [TestCase("https://research.westlaw.com", "westlaw.com", true, "Westlaw.com subdomain should match")]
    [TestCase("https://upload.gofileroom.com", "gofileroom.com", true, "GoFileRoom.com subdomain should match")]
    [TestCase("https://quickbooks.intuit.com", "intuit.com", true, "QuickBooks on Intuit should match")]
    [TestCase("https://bill.com", "bill.com", true, "Bill.com exact match should work")]
    [TestCase("https://divvy.co", "divvy.co", true, "Divvy.co exact match should work")]
    [TestCase("https://westlaw.com", "westlaw.com", true, "Westlaw.com exact match should work")]
    [TestCase("https://gofileroom.com", "gofileroom.com", true, "GoFileRoom.com exact match should work")]    
    public void TestIsUrlMatchingDomain_RealWorldDomains(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Covers one subdomain host in the forms it may arrive in: scheme, trailing slash, deep paths,
    /// query, fragment, default ports, mixed case, no scheme and a chrome-extension wrapper.
    /// "fake-app." still matches, because any label before a dot counts as a subdomain; the last
    /// three rows are lookalikes that must not match.
    /// </summary>
    [Test]
    [TestCase("https://app.intuit.com", "intuit.com", true, "app.intuit.com should match intuit.com")]
    [TestCase("http://app.intuit.com", "intuit.com", true, "HTTP app.intuit.com should match intuit.com")]
    [TestCase("https://app.intuit.com/", "intuit.com", true, "app.intuit.com with trailing slash should match")]
    [TestCase("https://app.intuit.com/app/homepage", "intuit.com", true, "app.intuit.com with path should match")]
    [TestCase("https://app.intuit.com/app/qbo/", "intuit.com", true, "app.intuit.com with QBO path should match")]
    [TestCase("https://app.intuit.com?param=value", "intuit.com", true, "app.intuit.com with query string should match")]
    [TestCase("https://app.intuit.com#section", "intuit.com", true, "app.intuit.com with fragment should match")]
    [TestCase("https://app.intuit.com:443", "intuit.com", true, "app.intuit.com with HTTPS port should match")]
    [TestCase("http://app.intuit.com:80", "intuit.com", true, "app.intuit.com with HTTP port should match")]
    [TestCase("https://APP.INTUIT.COM", "intuit.com", true, "Uppercase app.intuit.com should match")]
    [TestCase("https://App.Intuit.Com", "intuit.com", true, "Mixed case app.intuit.com should match")]
    [TestCase("app.intuit.com", "intuit.com", true, "app.intuit.com without protocol should match")]
    [TestCase("chrome-extension://abcd1234/https://app.intuit.com", "intuit.com", true, "Chrome extension wrapped app.intuit.com should match")]
    [TestCase("https://app.intuit.com/app/homepage?realmId=123456789&state=abc", "intuit.com", true, "Full QuickBooks URL should match")]
    [TestCase("https://fake-app.intuit.com", "intuit.com", true, "fake-app.intuit.com should match (valid subdomain)")]
    [TestCase("https://appintuit.com", "intuit.com", false, "appintuit.com (no dot) should NOT match")]
    [TestCase("https://app.intuit.com.evil.com", "intuit.com", false, "app.intuit.com.evil.com should NOT match")]
    [TestCase("https://evil.com/app.intuit.com", "intuit.com", false, "app.intuit.com in path should NOT match")]
    public void TestIsUrlMatchingDomain_AppIntuitComSpecific(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// IP literals match only exactly: "sub.127.0.0.1" must give false, while a label before
    /// "localhost" still matches it as a subdomain. A bracketed IPv6 domain "[::1]" matches the
    /// same bracketed host.
    /// </summary>
    [Test]
    [TestCase("https://127.0.0.1", "127.0.0.1", true, "IP address exact match should work")]
    [TestCase("https://localhost", "localhost", true, "Localhost should work")]
    [TestCase("https://sub.127.0.0.1", "127.0.0.1", false, "IP address subdomain should not work")]
    [TestCase("https://app.localhost", "localhost", true, "Localhost subdomain should work")]
    [TestCase("https://[::1]", "[::1]", true, "IPv6 localhost should work")]
    public void TestIsUrlMatchingDomain_SpecialHosts(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }

    /// <summary>
    /// Only the absence of an exception is checked here; the return values are ignored.
    /// </summary>
    [Test]
    public void TestIsUrlMatchingDomain_ExceptionHandling()
    {
        // These tests ensure that the method doesn't crash on unusual inputs
        Assert.DoesNotThrow(() =>
        {
            // Non-ASCII host and domain in Cyrillic script.
            UrlHelper.IsUrlMatchingDomain("https://unusual-unicode-тест.com", "тест.com");
            // A domain given in punycode form, which is not the host of the URL.
            UrlHelper.IsUrlMatchingDomain("https://example.com", "xn--test");
            // A host made of an emoji, which is not a valid letter-digit-hyphen label.
            UrlHelper.IsUrlMatchingDomain("https://💩.com", "test.com");
            // 10000 'a' characters appended to the host make one very long label.
            UrlHelper.IsUrlMatchingDomain("https://test.com" + new string('a', 10000), "test.com");
        }, "Method should handle unusual inputs gracefully without throwing exceptions");
    }

    /// <summary>
    /// When the domain is itself a subdomain, only it and hosts below it match. The parent, sibling
    /// subdomains, a lookalike label ending in "-app", a host with no dot boundary, a spoofed
    /// suffix and text in the path must all give false.
    /// </summary>
    [Test]
    [TestCase("https://app.intuit.com", "app.intuit.com", true, "Exact subdomain match should work")]
    [TestCase("https://login.app.intuit.com", "app.intuit.com", true, "Subdomain of app.intuit.com should match")]
    [TestCase("https://secure.app.intuit.com", "app.intuit.com", true, "Another subdomain of app.intuit.com should match")]
    [TestCase("https://auth.login.app.intuit.com", "app.intuit.com", true, "Multi-level subdomain of app.intuit.com should match")]
    [TestCase("https://intuit.com", "app.intuit.com", false, "Parent domain should NOT match specific subdomain")]
    [TestCase("https://quickbooks.intuit.com", "app.intuit.com", false, "Sibling subdomain should NOT match")]
    [TestCase("https://developer.intuit.com", "app.intuit.com", false, "Another sibling subdomain should NOT match") ]
    [TestCase("https://www.intuit.com", "app.intuit.com", false, "www.intuit.com should NOT match app.intuit.com")]
    [TestCase("https://fake-app.intuit.com", "app.intuit.com", false, "Similar but different subdomain should NOT match")]
    [TestCase("https://appintuit.com", "app.intuit.com", false, "Domain without subdomain structure should NOT match")]
    [TestCase("https://app.intuit.com.evil.com", "app.intuit.com", false, "Spoofed domain should NOT match")]
    [TestCase("https://evil.com/app.intuit.com", "app.intuit.com", false, "app.intuit.com in path should NOT match")]
    public void TestIsUrlMatchingDomain_SpecificSubdomainMatching(string url, string domain, bool expected, string description)
    {
        bool result = UrlHelper.IsUrlMatchingDomain(url, domain);
        // The description column opens the message, so a failure names the rule it broke before
        // the inputs.
        ClassicAssert.AreEqual(expected, result, $"{description}: URL={url}, Domain={domain}");
    }
}
