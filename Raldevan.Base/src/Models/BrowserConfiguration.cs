/*
 * Holds the XPath expressions used to find a browser's address bar, title and optional incognito
 * marker in its UI Automation tree. It comes with built-in defaults for three browsers. It
 * serialises with Newtonsoft.Json under the fixed names Url, Title and Incognito, and exposes
 * those same strings again under XPath-named aliases.
 */
using Newtonsoft.Json;

namespace Raldevan.Base.Models;

/// <summary>
/// The JsonProperty names pin the JSON keys to match the record parameters, so renaming a parameter
/// does not change the stored format; Incognito may be absent and then stays null.
/// </summary>
public record BrowserConfiguration(
    [property: JsonProperty("Url")] string Url,
    [property: JsonProperty("Title")] string Title,
    [property: JsonProperty("Incognito")] string? Incognito = null)
{
    /// <summary>
    /// The Chrome and Edge defaults use the same address-bar path, walking from the non-client view
    /// down to the Edit inside LocationBarView.
    /// </summary>
    public static BrowserConfiguration ChromeDefault { get; } = new(
        Url: "//Pane[@ClassName='NonClientView']/Pane[@ClassName='BrowserFrameViewWin']/Pane[@ClassName='BrowserView']/Pane[@ClassName='TopContainerView']/ToolBar[@AutomationId='view_1000']/Pane[@ClassName='ToolbarView::ContainerView']/Group[@ClassName='LocationBarView']/Edit",
        Title: ".");

    public static BrowserConfiguration EdgeDefault { get; } = new(
        Url: "//Pane[@ClassName='NonClientView']/Pane[@ClassName='BrowserFrameViewWin']/Pane[@ClassName='BrowserView']/Pane[@ClassName='TopContainerView']/ToolBar[@AutomationId='view_1000']/Pane[@ClassName='ToolbarView::ContainerView']/Group[@ClassName='LocationBarView']/Edit",
        Title: ".");

    /// <summary>
    /// The Firefox address bar is found by its automation id anywhere in the tree rather than by a
    /// fixed path.
    /// </summary>
    public static BrowserConfiguration FirefoxDefault { get; } = new(
        Url: "//Edit[@AutomationId='urlbar-input']",
        Title: ".");

    public string UrlXPath => Url;
    public string TitleBarXPath => Title;
    /// <summary>
    /// None of the defaults set Incognito, so this is null for all three.
    /// </summary>
    public string IncognitoXPath => Incognito;
}
