using System.Globalization;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text.Json;

namespace AlsaLia.Core.Health;

/// <summary>
/// Outcome of a driver check. Checked is true only when the vendor listed a newest driver; otherwise
/// LatestVersion is empty and Note says why.
/// </summary>
internal sealed record DriverCheckResult(bool Checked, bool UpdateAvailable, string LatestVersion, DateTime? LatestReleaseDate, string? Note);

/// <summary>
/// Looks up the newest graphics driver. Only NVIDIA offers a public lookup: its driver service is asked
/// for the product the GPU name maps to in a built-in table. AMD, Intel and other vendors get a note
/// pointing to their own driver app, without any network call.
/// </summary>
internal static class DriverUpdateChecker
{
    private const string LookupUrl = "https://gfwsl.geforce.com/services_toolkit/services/com/nvidia/services/AjaxDriverService.php";
    private const string NoAnswer = "NVIDIA's driver service did not answer.";
    private const string Unexpected = "NVIDIA's driver service sent an unexpected answer.";
    private const string NoInternet = "No internet connection, so AlsaLia couldn't check for a newer driver.";

    private static readonly HttpClient Http = CreateHttp();

    /// <summary>
    /// AlsaLia's NVIDIA list: GPU names as Windows reports them, without the "NVIDIA " prefix, mapped to
    /// the product family id (pfid) of NVIDIA's driver service.
    /// </summary>
    private static readonly Dictionary<string, int> Products = new(StringComparer.OrdinalIgnoreCase)
    {
        ["GeForce GTX 950"] = 782, ["GeForce GTX 960"] = 764, ["GeForce GTX 970"] = 756, ["GeForce GTX 980"] = 755,
        ["GeForce GTX 980 Ti"] = 778, ["GeForce GT 1030"] = 852, ["GeForce GTX 1050"] = 826, ["GeForce GTX 1050 Ti"] = 825,
        ["GeForce GTX 1060"] = 817, ["GeForce GTX 1070"] = 816, ["GeForce GTX 1070 Ti"] = 859, ["GeForce GTX 1080"] = 815,
        ["GeForce GTX 1080 Ti"] = 845, ["GeForce GTX 1630"] = 993, ["GeForce GTX 1650"] = 897, ["GeForce GTX 1650 SUPER"] = 911,
        ["GeForce GTX 1660"] = 895, ["GeForce GTX 1660 SUPER"] = 910, ["GeForce GTX 1660 Ti"] = 892,
        ["GeForce RTX 2060"] = 887, ["GeForce RTX 2060 SUPER"] = 902, ["GeForce RTX 2070"] = 880, ["GeForce RTX 2070 SUPER"] = 903,
        ["GeForce RTX 2080"] = 879, ["GeForce RTX 2080 SUPER"] = 904, ["GeForce RTX 2080 Ti"] = 877,
        ["GeForce RTX 3050"] = 975, ["GeForce RTX 3060"] = 942, ["GeForce RTX 3060 Ti"] = 934, ["GeForce RTX 3070"] = 933,
        ["GeForce RTX 3070 Ti"] = 965, ["GeForce RTX 3080"] = 929, ["GeForce RTX 3080 Ti"] = 964, ["GeForce RTX 3090"] = 930,
        ["GeForce RTX 3090 Ti"] = 985, ["GeForce RTX 4070 Ti"] = 1001, ["GeForce RTX 4080"] = 999, ["GeForce RTX 4090"] = 995,
        ["GeForce RTX 3050 Laptop GPU"] = 963, ["GeForce RTX 3050 Ti Laptop GPU"] = 962, ["GeForce RTX 3060 Laptop GPU"] = 940,
        ["GeForce RTX 3070 Laptop GPU"] = 939, ["GeForce RTX 3070 Ti Laptop GPU"] = 979, ["GeForce RTX 3080 Laptop GPU"] = 938,
        ["GeForce RTX 3080 Ti Laptop GPU"] = 976, ["GeForce RTX 4050 Laptop GPU"] = 1008, ["GeForce RTX 4060 Laptop GPU"] = 1007,
        ["GeForce RTX 4070 Laptop GPU"] = 1006, ["GeForce RTX 4080 Laptop GPU"] = 1005, ["GeForce RTX 4090 Laptop GPU"] = 1004,
    };

    /// <summary>
    /// vendor is "NVIDIA", "AMD", "Intel" or another name; an NVIDIA version comes in display form
    /// ("591.79"). Cancellation through ct throws; every other failure is a note.
    /// </summary>
    public static async Task<DriverCheckResult> CheckAsync(string vendor, string gpuName, string installedVersion, CancellationToken ct)
    {
        if (vendor == "AMD")
            return NotChecked("AMD has no public update check. Use AMD Software: Adrenalin Edition → Check for updates.");
        if (vendor != "NVIDIA")
            return NotChecked("Your GPU vendor has no public update check. Use the vendor's driver app to check for updates.");
        if (!Version.TryParse(installedVersion, out var installed))
            return NotChecked("Could not read the installed driver version.");
        string name = gpuName.Trim();
        if (name.StartsWith("NVIDIA ", StringComparison.OrdinalIgnoreCase)) name = name["NVIDIA ".Length..].Trim();
        if (!Products.TryGetValue(name, out int pfid))
            return NotChecked("This GPU model isn't in AlsaLia's NVIDIA list yet.");
        if (!NetworkInterface.GetIsNetworkAvailable()) return NotChecked(NoInternet);

        // Windows 11 and Windows 10 64-bit are separate operating systems to the service; dch=1 asks
        // for the DCH drivers every current GeForce driver is.
        int osId = Environment.OSVersion.Version.Build >= 22000 ? 135 : 57;
        string url = $"{LookupUrl}?func=DriverManualLookup&pfid={pfid}&osID={osId}&languageCode=1033&beta=0&isWHQL=1&dltype=-1&dch=1&sort1=0&numberOfResults=1";
        string text;
        try
        {
            using var resp = await Http.GetAsync(url, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return NotChecked(NoAnswer);
            text = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            return NotChecked("NVIDIA's driver service timed out. Check your internet connection.");
        }
        catch (HttpRequestException ex)
        {
            return NotChecked(ex.HttpRequestError == HttpRequestError.NameResolutionError ? NoInternet : NoAnswer);
        }
        return Parse(text, installed);
    }

    /// <summary>
    /// The answer is {"Success":"1","IDS":[{"downloadInfo":{"Version":"591.86","ReleaseDateTime":"Tue Jan 27, 2026",…}}]};
    /// "Success" other than "1" or an empty IDS means no driver is listed.
    /// </summary>
    private static DriverCheckResult Parse(string json, Version installed)
    {
        try
        {
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (root.GetProperty("Success").GetString() != "1" || !root.TryGetProperty("IDS", out var ids) || ids.GetArrayLength() == 0)
                return NotChecked("NVIDIA has no driver listed for this GPU.");
            var info = ids[0].GetProperty("downloadInfo");
            string latest = info.GetProperty("Version").GetString()?.Trim() ?? "";
            if (!Version.TryParse(latest, out var latestVersion)) return NotChecked(Unexpected);
            DateTime? released = info.TryGetProperty("ReleaseDateTime", out var d)
                && DateTime.TryParseExact(d.GetString()?.Trim(), "ddd MMM d, yyyy", CultureInfo.InvariantCulture,
                    DateTimeStyles.None, out var r) ? r : null;
            return new DriverCheckResult(true, latestVersion > installed, latest, released, null);
        }
        catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return NotChecked(Unexpected);
        }
    }

    private static DriverCheckResult NotChecked(string note) => new(false, false, "", null, note);

    private static HttpClient CreateHttp()
    {
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("AlsaLia");
        return http;
    }
}
