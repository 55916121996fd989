using System.Net.Http;
using System.Text.Json;

namespace AlsaLia.App.Services;

/// <summary>
/// Quiet update check: one GET of a small version file, nothing sent. Fail-soft: any
/// error, timeout or malformed body returns null so no update badge is shown.
/// </summary>
internal static class UpdateChecker
{
    /// <summary>
    /// Returns the newer version as three parts (for example "2.1.0"), or null when the app is
    /// current or the check fails.
    /// </summary>
    public static async Task<string?> GetNewerVersionAsync(CancellationToken ct = default)
    {
        try
        {
            // A fresh client per call is used; the 6 s timeout bounds the whole request.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(6) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("TalteVex/" + AppServices.AppVersion);
            using HttpResponseMessage resp = await http.GetAsync("https://vendor-site.example/version.json", ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            string body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // The body is already read in full at this point; bodies over 4096 characters are
            // refused before they are parsed.
            if (body.Length > 4096) return null;
            using var doc = JsonDocument.Parse(body);
            if (!doc.RootElement.TryGetProperty("version", out JsonElement v)) return null;
            string? latest = v.GetString();
            if (latest is null) return null;
            if (!Version.TryParse(latest, out Version? l) || !Version.TryParse(AppServices.AppVersion, out Version? mine)) return null;
            // Comparison is by Version, so 1.10.0 is newer than 1.9.0. ToString(3) throws if the
            // remote version has only two parts, which the catch turns into null.
            return l > mine ? l.ToString(3) : null;
        }
        catch (Exception ex)
        {
            AlsaLia.App.Infrastructure.Log.Info("Update check skipped: " + ex.Message);
            return null;
        }
    }
}
