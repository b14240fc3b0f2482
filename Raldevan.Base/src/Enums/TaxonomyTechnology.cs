/*
 * Named applications and services, each read and written by Newtonsoft.Json as its EnumMember
 * string rather than as its number. The numbers are implicit, so inserting a member shifts every
 * member after it; JSON holding the strings is unaffected, but any stored numeric value would
 * change meaning. Some strings do not follow the member name mechanically.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Raldevan.Base.Enums;
[JsonConverter(typeof(StringEnumConverter))]
public enum TaxonomyTechnology
{
    [EnumMember(Value = "adobe-acrobat")]
    AdobeAcrobat,
    [EnumMember(Value = "apple-safari")]
    AppleSafari,
    [EnumMember(Value = "cisco-phone-call")]
    CiscoPhoneCall,
    [EnumMember(Value = "cursor")]
    Cursor,
    [EnumMember(Value = "firefox")]
    Firefox,
    [EnumMember(Value = "google-chrome")]
    GoogleChrome,
    [EnumMember(Value = "internet-explorer")]
    InternetExplorer,
    /// <summary>
    /// The name splits as "pdf-xchange-edit", not as a word-by-word kebab form of PdfXChangeEdit.
    /// </summary>
    [EnumMember(Value = "pdf-xchange-edit")]
    PdfXChangeEdit,
    [EnumMember(Value = "kofax-power-pdf")]
    KofaxPowerPdf,
    [EnumMember(Value = "microsoft-edge")]
    MicrosoftEdge,
    [EnumMember(Value = "microsoft-excel")]
    MicrosoftExcel,
    [EnumMember(Value = "microsoft-onenote")]
    MicrosoftOneNote,
    [EnumMember(Value = "microsoft-outlook")]
    MicrosoftOutlook,
    [EnumMember(Value = "microsoft-powerpoint")]
    MicrosoftPowerPoint,
    [EnumMember(Value = "microsoft-teams")]
    MicrosoftTeams,
    [EnumMember(Value = "microsoft-visual-studio")]
    MicrosoftVisualStudio,
    [EnumMember(Value = "microsoft-visual-studio-code")]
    MicrosoftVisualStudioCode,
    [EnumMember(Value = "microsoft-word")]
    MicrosoftWord,
    /// <summary>
    /// The string keeps the plus signs, "notepad++", instead of spelling them out as the member
    /// name does.
    /// </summary>
    [EnumMember(Value = "notepad++")]
    NotepadPlusPlus,
    [EnumMember(Value = "webex")]
    Webex,
    [EnumMember(Value = "xcode")]
    Xcode,
    [EnumMember(Value = "zoom")]
    Zoom,
    /// <summary>
    /// A second alphabetical run starts here after Zoom; appending members keeps the numbers of all
    /// earlier ones unchanged.
    /// </summary>
    [EnumMember(Value = "agillink")]
    Agillink,
    [EnumMember(Value = "cch-axcess")]
    CchAxcess,
    [EnumMember(Value = "cch-engagement")]
    CchEngagement,
    [EnumMember(Value = "chat-gpt")]
    ChatGpt,
    [EnumMember(Value = "claude")]
    Claude,
    [EnumMember(Value = "gemini")]
    Gemini,
    [EnumMember(Value = "github")]
    GitHub,
    [EnumMember(Value = "google-docs")]
    GoogleDocs,
    [EnumMember(Value = "google-mail")]
    GoogleMail,
    [EnumMember(Value = "google-sheets")]
    GoogleSheets,
    [EnumMember(Value = "go-file-room")]
    GoFileRoom,
    [EnumMember(Value = "grok")]
    Grok,
    /// <summary>
    /// Written as one word, "imanage", with no hyphen.
    /// </summary>
    [EnumMember(Value = "imanage")]
    IManage,
    [EnumMember(Value = "incident-io")]
    IncidentIo,
    [EnumMember(Value = "karbon")]
    Karbon,
    [EnumMember(Value = "linear")]
    Linear,
    [EnumMember(Value = "microsoft-sharepoint")]
    MicrosoftSharePoint,
    [EnumMember(Value = "net-documents")]
    NetDocuments,
    [EnumMember(Value = "notion")]
    Notion,
    [EnumMember(Value = "observe")]
    Observe,
    [EnumMember(Value = "quickbooks")]
    QuickBooks
}
