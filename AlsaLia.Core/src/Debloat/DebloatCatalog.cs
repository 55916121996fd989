namespace AlsaLia.Core.Debloat;

/// <summary>
/// The built-in rules that say which preinstalled Windows apps are safe to remove,
/// expressed as names rather than full package IDs, so they keep working when
/// Windows updates the apps.
/// </summary>
public static class DebloatCatalog
{
    /// <param name="Name">
    /// The app's name as Windows reports it (Microsoft.ZuneVideo), or the start
    /// of a company's name (Facebook. covers every Facebook app).
    /// </param>
    /// <param name="IsPrefix">True when Name should match any package name that starts with it.</param>
    /// <param name="DisplayName">The name shown to the user.</param>
    /// <param name="Description">What the app does.</param>
    /// <param name="Recommended">Pre-ticked when the rule first kicks in.</param>
    public sealed record Entry(
        string Name,
        bool IsPrefix,
        string DisplayName,
        string Description,
        bool Recommended);

    /// <summary>
    /// Every app AlsaLia may remove. To add an app, add an entry here and fill in its
    /// fields; ScanAsync picks it up on the next scan.
    /// </summary>
    public static readonly IReadOnlyList<Entry> Entries =
    [
        // Microsoft apps
        new Entry("Microsoft.BingNews", false, "Microsoft News", "News feed app. The news in the taskbar widgets is separate.", true),
        new Entry("Microsoft.BingWeather", false, "Weather", "Weather app.", false),
        new Entry("Microsoft.BingSearch", false, "Bing Search", "Bing search app.", true),
        new Entry("Microsoft.GetHelp", false, "Get Help", "Microsoft's support chat app.", true),
        new Entry("Microsoft.Getstarted", false, "Tips", "Windows tips and tutorials.", true),
        new Entry("Microsoft.MicrosoftSolitaireCollection", false, "Solitaire Collection", "Card games with ads.", true),
        new Entry("Microsoft.People", false, "People", "Old contacts app.", true),
        new Entry("Microsoft.PowerAutomateDesktop", false, "Power Automate", "Office automation tool.", true),
        new Entry("Microsoft.Todos", false, "Microsoft To Do", "To-do list app.", false),
        new Entry("Microsoft.WindowsFeedbackHub", false, "Feedback Hub", "Sends feedback to Microsoft.", true),
        new Entry("Microsoft.WindowsMaps", false, "Maps", "Offline maps app.", true),
        new Entry("Microsoft.ZuneVideo", false, "Movies & TV", "Old video player and store.", true),
        new Entry("Microsoft.MicrosoftOfficeHub", false, "Microsoft 365 (Office) hub", "Launcher that advertises Microsoft 365. Doesn't remove Word or Excel.", true),
        new Entry("Clipchamp.Clipchamp", false, "Clipchamp", "Video editor.", false),
        new Entry("Microsoft.549981C3F5F10", false, "Cortana", "Retired voice assistant.", true),
        new Entry("MicrosoftTeams", false, "Microsoft Teams (personal)", "Teams chat for home use.", false),
        new Entry("MSTeams", false, "Microsoft Teams", "Teams app.", false),
        new Entry("Microsoft.SkypeApp", false, "Skype", "Skype has been shut down.", true),
        new Entry("Microsoft.Microsoft3DViewer", false, "3D Viewer", "Views 3D models.", true),
        new Entry("Microsoft.MixedReality.Portal", false, "Mixed Reality Portal", "For Windows Mixed Reality headsets only.", true),
        new Entry("Microsoft.YourPhone", false, "Phone Link", "Connects an Android phone or iPhone.", false),
        new Entry("Microsoft.OutlookForWindows", false, "Outlook (new)", "New Outlook mail app.", false),
        new Entry("Microsoft.WindowsSoundRecorder", false, "Sound Recorder", "Simple audio recorder.", false),

        // Third-party apps people find preinstalled on new laptops.
        new Entry("SpotifyAB.SpotifyMusic", false, "Spotify", "Preinstalled Spotify (you can reinstall it any time).", false),
        new Entry("Disney.37853FC22B2CE", false, "Disney+", "Preinstalled Disney+ app.", true),
        new Entry("AmazonVideo.PrimeVideo", false, "Prime Video", "Preinstalled Prime Video app.", true),
        new Entry("BytedancePte.Ltd.TikTok", false, "TikTok", "Preinstalled TikTok app.", true),
        new Entry("Facebook.", true, "Facebook / Instagram", "Preinstalled Meta app.", true),
        new Entry("king.com.", true, "King games (Candy Crush)", "Preinstalled mobile-style games with ads.", true),
        // The Store version only.
        new Entry("5A894077.McAfeeSecurity", false, "McAfee (Store app)", "Preinstalled antivirus trial. Windows Security already protects you.", false),
    ];

    // Packages AlsaLia will never show, even if a future rule is too broad.
    private static readonly string[] DenyPrefixes =
    {
        "Microsoft.WindowsStore", "Microsoft.StorePurchaseApp", "Microsoft.DesktopAppInstaller",
        "Microsoft.Xbox", "Microsoft.GamingApp", "Microsoft.GamingServices",
        "Microsoft.SecHealthUI", "Microsoft.Windows.SecHealth",
        "Microsoft.MicrosoftEdge", "Microsoft.Edge",
        "Microsoft.Windows.Photos", "Microsoft.WindowsCalculator", "Microsoft.WindowsNotepad",
        "Microsoft.WindowsTerminal", "Microsoft.Paint", "Microsoft.ScreenSketch",
        "Microsoft.ZuneMusic", "Microsoft.WindowsCamera",
        "Microsoft.VCLibs", "Microsoft.NET", "Microsoft.UI.Xaml", "Microsoft.WindowsAppRuntime",
        "Microsoft.Services.Store",
        "Microsoft.HEIFImageExtension", "Microsoft.HEVCVideoExtension",
        "Microsoft.VP9VideoExtensions", "Microsoft.WebMediaExtensions",
        "Microsoft.WebpImageExtension", "Microsoft.RawImageExtension",
        "Microsoft.AV1VideoExtension",
        "NVIDIACorp.", "AdvancedMicroDevicesInc", "AppUp.Intel", "RealtekSemiconductorCorp.",
        // Anything shipped by Windows itself
        "Microsoft.Windows.",
    };

    /// <summary>The catalog entry for a package name, or null if AlsaLia shouldn't touch it.</summary>
    public static Entry? Match(string packageName)
    {
        // A null or blank name never matches, even a prefix rule.
        if (string.IsNullOrWhiteSpace(packageName)) return null;
        // The deny list is checked before any rule, so a broad prefix rule such as "Facebook." can
        // never reach a package listed here. Matching ignores case and compares only the start of
        // the name.
        if (DenyPrefixes.Any(d => packageName.StartsWith(d, System.StringComparison.OrdinalIgnoreCase))) return null;

        // Entries are searched in order and the first match wins. An exact rule needs the whole
        // name, ignoring case. A prefix rule keeps its trailing dot, so "Facebook." does not match
        // a name that merely begins with "Facebookish".
        return Entries.FirstOrDefault(e =>
            e.IsPrefix
                ? packageName.StartsWith(e.Name, System.StringComparison.OrdinalIgnoreCase)
                : string.Equals(packageName, e.Name, System.StringComparison.OrdinalIgnoreCase));
    }
}
