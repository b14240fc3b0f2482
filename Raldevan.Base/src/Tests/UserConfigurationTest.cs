/*
 * NUnit checks on UserConfiguration. The first test covers the empty check. The rest cover how
 * GetConsolidatedApplications and GetConsolidatedWebsites merge the Required, Suggested and
 * Ignored lists into a flat list of strings. Each test builds a configuration in memory and
 * compares the returned list against expected counts and values. Each test uses one application or
 * site that appears in two lists, to show which list wins.
 */
using Raldevan.Base.Enums;
using Raldevan.Base.Models;
using NUnit.Framework;

namespace Raldevan.Base.Tests;

[TestFixture]
public class UserConfigurationTest
{
    [Test]
    public void TestUserConfigurationIsEmpty()
    {
        var userConfiguration = new UserConfiguration();
        Assert.That(userConfiguration.IsEmpty(), "userConfiguration is not empty");
        userConfiguration.TrackedApplications = new Applications
        {
            Required = new List<TrackedApplication>
            {
                new TrackedApplication
                {
                    // Ids are random in every test, so no outcome below can rely on matching Ids.
                    Id = Guid.NewGuid().ToString(),
                    DisplayText = "displayText",
                    ProcessName = "value",
                    OperatingSystem = TrackingOperatingSystemEnum.Windows
                }
            }
        };
        Assert.That(!userConfiguration.IsEmpty(), "userConfiguration empty has an entry");
    }

    [Test]
    public void TestUserApplicationRequiredConfiguration()
    {
        var userConfiguration = new UserConfiguration
        {
            TrackedApplications = new Applications
            {
                Required = new List<TrackedApplication>
                {
                    new TrackedApplication
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        ProcessName = "TestApplication",
                        OperatingSystem = TrackingOperatingSystemEnum.Windows
                    }
                },
                Ignored = new List<TrackedApplication>
                {
                    new TrackedApplication
                    {
                        // This entry's Id differs from the required one's, so only the process
                        // name links the two.
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        ProcessName = "TestApplication",
                        OperatingSystem = TrackingOperatingSystemEnum.Windows
                    }
                }
            }
        };
        var applications = userConfiguration.GetConsolidatedApplications();
        // The result holds process names, not Ids or display text, and they come back lower-cased:
        // "TestApplication" becomes "testapplication".
        Assert.That(applications[0] == "testapplication", "Required applications should be in the list of tracked");
        // A count of 1 shows the name is neither dropped by the ignore nor listed twice.
        Assert.That(applications.Count == 1, "Required applications can't be ignored");
    }

    [Test]
    public void TestUserApplicationSuggestedConfiguration()
    {
        var userConfiguration = new UserConfiguration
        {
            TrackedApplications = new Applications
            {
                Suggested = new List<TrackedApplication>
                {
                    new TrackedApplication
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        ProcessName = "TestApplication",
                        OperatingSystem = TrackingOperatingSystemEnum.Windows
                    }
                },
                Ignored = new List<TrackedApplication>
                {
                    new TrackedApplication
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        ProcessName = "TestApplication",
                        OperatingSystem = TrackingOperatingSystemEnum.Windows
                    }
                }
            }
        };
        var applications = userConfiguration.GetConsolidatedApplications();
        // The ignored entry has a different Id yet still removes the suggestion, so the match is
        // not made by Id.
        Assert.That(applications.Count == 0, "Suggested applications can be ignored");
    }

    [Test]
    public void TestUserWebsiteRequiredConfiguration()
    {
        var userConfiguration = new UserConfiguration
        {
            TrackedWebsites = new WebSites
            {
                Required = new List<TrackedWebsite>
                {
                    new TrackedWebsite
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        Url = "url"
                    }
                },
                Ignored = new List<TrackedWebsite>
                {
                    new TrackedWebsite
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        Url = "url"
                    }
                }
            }
        };
        var websites = userConfiguration.GetConsolidatedWebsites();
        // The site comes back as its Url string; "url" is already lower-case, so this test cannot
        // show whether casing changes.
        Assert.That(websites[0] == "url", "Required website should be in the list of tracked");
        // Exactly one entry shows that the required site survives the ignore and is not listed
        // twice.
        Assert.That(websites.Count == 1, "Required website can't be ignored");
    }

    [Test]
    public void TestUserWebsiteSuggestedConfiguration()
    {
        var userConfiguration = new UserConfiguration
        {
            TrackedWebsites = new WebSites
            {
                Suggested = new List<TrackedWebsite>
                {
                    new TrackedWebsite
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        Url = "url"
                    }
                },
                Ignored = new List<TrackedWebsite>
                {
                    new TrackedWebsite
                    {
                        Id = Guid.NewGuid().ToString(),
                        DisplayText = "displayText",
                        Url = "url"
                    }
                }
            }
        };
        var websites = userConfiguration.GetConsolidatedWebsites();
        // An empty list means the ignore removed the only suggested site, again matching on
        // something other than the differing Ids.
        Assert.That(websites.Count == 0, "Suggested website can be ignored");
    }
}
