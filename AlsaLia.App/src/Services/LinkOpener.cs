/*
 * Controls every URL or folder the app passes to Windows Explorer. IsAllowed accepts a URL in one
 * of three ways: an exact listed string, a Store product link whose package family name matches
 * DebloatService's pattern, or a plain HTTPS URL on one of the allowed hosts. Open rejects
 * anything else with a log line and a warning toast. OpenDataSubfolder accepts only existing paths
 * inside the app's data folder. Both end in Launch, which starts explorer.exe with the target in
 * quotes.
 */
using System.Collections.Generic;
using AlsaLia.App.Infrastructure;
using AlsaLia.Core;
using AlsaLia.Core.Debloat;
using AlsaLia.App.Localization;

namespace AlsaLia.App.Services;

/// <summary>
/// Opens only known AlsaLia-owned links, Windows Settings pages, and this app's data folder. Blocked
/// links are logged, and so is every launch that is handed to Explorer.
/// </summary>
public sealed class LinkOpener(ToastService toasts)
{
    /// <summary>
    /// Ordinal and case-sensitive, so a URL must match character for character; a different case or
    /// an extra trailing slash falls through to the host check below.
    /// </summary>
    private static readonly HashSet<string> ExactAllowList = new(StringComparer.Ordinal)
    {
        "ms-settings:display-advanced",
        "https://www.intel.com/content/www/us/en/gaming/extreme-memory-profile-xmp.html",
        "https://www.nvidia.com/Download/index.aspx",
        "https://www.amd.com/en/support/download/drivers.html",
        "https://www.intel.com/content/www/us/en/download-center/home.html",
        "windowsdefender://coreisolation",
        "ms-settings:startupapps",
        "ms-settings:storagesense",
        "https://support.microsoft.com/windows/1fd5a332-360d-4f46-a1e7-ae6b0c90645c",
        "https://support.microsoft.com/windows/a8ff1202-c0d9-42f5-940f-843abef64fad",

        "https://www.nvidia.com/en-us/drivers/",
        "https://www.amd.com/en/support/download/drivers.html",
        "https://www.intel.com/content/www/us/en/download-center/home.html",
        "windowsdefender://coreisolation",
        "https://github.com/GameTechDev/PresentMon/releases",
        AppServices.DiscordUrl,
        "https://buy.polar.sh/polar_cl_PLACEHOLDER_MONTHLY",
        "https://buy.polar.sh/polar_cl_PLACEHOLDER_YEARLY",
        "https://buy.polar.sh/polar_cl_PLACEHOLDER_LIFETIME",
        "https://alsalia.example/#download",
        "https://boost-site.example"
    };
    private static readonly HashSet<string> AllowedHosts = new(StringComparer.OrdinalIgnoreCase)
    {
        "discord.gg", "polar.sh", "vendor-site.example"
    };

    public static bool IsAllowed(string url)
    {
        // A double quote is refused because Launch wraps the target in quotes; one inside the URL
        // would end that argument early.
        if (string.IsNullOrWhiteSpace(url) || url.Contains('"')) return false;
        if (ExactAllowList.Contains(url)) return true;
        // Only the text after the prefix is checked against FamilyRx; the rest of the URL is fixed
        // by the prefix.
        if (url.StartsWith("ms-windows-store://pdp/?PFN=", StringComparison.Ordinal))
            return DebloatService.FamilyRx().IsMatch(url["ms-windows-store://pdp/?PFN=".Length..]);
        return Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            && uri.Scheme == Uri.UriSchemeHttps
            && uri.IsDefaultPort
            && string.IsNullOrEmpty(uri.UserInfo)
            && AllowedHosts.Contains(uri.Host);
    }

    public bool Open(string url, string? displayName = null)
    {
        if (!IsAllowed(url))
        {
            Log.Warn("Blocked link: " + url);
            toasts.Warning("Link blocked", "AlsaLia only opens its own trusted guide links.");
            return false;
        }
        return Launch(url, displayName ?? "link");
    }

    public bool OpenDataSubfolder(string path, string displayName)
    {
        try
        {
            string full = Path.GetFullPath(path);
            // The root gets exactly one trailing separator and the candidate gets one appended, so
            // the data folder itself matches. With a root of C:\Data\, C:\Data passes as C:\Data\,
            // but C:\DataX does not.
            string root = Path.GetFullPath(AlsaLiaServices.DataFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!(full + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Contains('"'))
            {
                toasts.Warning("Folder blocked", "AlsaLia only opens its own data folder.");
                return false;
            }
            // A missing folder is not an error: the user gets an info toast and the method returns
            // false.
            if (!Directory.Exists(full))
            {
                // The localized name is placed into a sentence and then its first letter is
                // upper-cased.
                toasts.Show(Capitalize(Loc.F("No {0} yet", Loc.T(displayName))), "It is created once AlsaLia has something to write there.", ToastKind.Info, 4.5);
                return false;
            }
            return Launch(full, displayName);
        }
        catch (Exception ex)
        {
            Log.Error("Could not open " + displayName, ex);
            toasts.Error(Loc.F("Could not open {0}", Loc.T(displayName)), ex.Message);
            return false;
        }
    }

    /// <summary>
    /// An empty string is returned unchanged so that s[0] is never read; ToUpper uses the current
    /// culture.
    /// </summary>
    private static string Capitalize(string s) => s.Length == 0 ? s : char.ToUpper(s[0]) + s[1..];

    private bool Launch(string target, string displayName)
    {
        try
        {
            // explorer.exe is started by full path from the Windows folder. If that folder lookup
            // is empty, WINDIR is used, then a fixed default.
            string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            if (string.IsNullOrEmpty(windows))
                windows = Environment.GetEnvironmentVariable("WINDIR") ?? @"C:\Windows";
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = Path.Combine(windows, "explorer.exe"),
                Arguments = "\"" + target + "\"",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using System.Diagnostics.Process? opened = System.Diagnostics.Process.Start(psi);
            // The returned Process is disposed right away without waiting; a successful start is
            // all that is checked.
            Log.Info("Opened " + displayName + ": " + target);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error($"Could not open {displayName} ({target})", ex);
            toasts.Error(Loc.F("Could not open {0}", Loc.T(displayName)), ex.Message);
            return false;
        }
    }
}
