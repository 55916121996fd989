using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Debloat;

/// <summary>
/// Removes the bundled apps that come preinstalled on a Windows 11 PC through the
/// same API the Settings app uses, and keeps a record of what was removed.
/// </summary>
public sealed partial class DebloatService : IDebloatService
{
    private readonly string _historyFile;
    private List<RemovedApp> _history;
    private readonly object _gate = new();

    public DebloatService(string dataFolder)
    {
        _historyFile = Path.Combine(dataFolder, "debloat-history.json");
        _history = LoadHistory();
    }

    /// <summary>What this app has removed before, newest last.</summary>
    public IReadOnlyList<RemovedApp> History
    {
        get { lock (_gate) return _history.ToList(); }
    }

    /// <summary>
    /// Lists the bundled apps AlsaLia knows how to remove. Windows services and
    /// frameworks are never on this list.
    /// </summary>
    public async Task<IReadOnlyList<BloatApp>> ScanAsync(CancellationToken ct = default)
    {
        // Ask for every installed app that is neither a framework nor part of Windows,
        // and narrow it down against the catalog afterwards.
        var script =
            "$ErrorActionPreference='Stop'; [Console]::OutputEncoding=[Text.Encoding]::UTF8; " +
            "@(Get-AppxPackage | Where-Object { -not $_.IsFramework -and $_.SignatureKind -ne 'System' } | " +
            "Select-Object Name,PackageFullName,PackageFamilyName) | ConvertTo-Json -Compress";

        var result = await RunPowerShellAsync(script, ct).ConfigureAwait(false);
        if (!result.Success)
            throw new InvalidOperationException("Windows couldn't list the installed apps.");

        var found = new List<BloatApp>();
        var text = result.StdOut.Trim();
        // Empty output means no packages passed the filter, so the result is an empty list rather
        // than a parse error.
        if (text.Length == 0) return found;

        using var doc = JsonDocument.Parse(text);
        // ConvertTo-Json can emit a single object instead of an array, so both shapes are handled.
        var items = doc.RootElement.ValueKind == JsonValueKind.Array
            ? doc.RootElement.EnumerateArray().ToList()
            : new List<JsonElement> { doc.RootElement };

        foreach (var item in items)
        {
            var name = item.TryGetProperty("Name", out var n) ? n.GetString() ?? "" : "";
            var fullName = item.TryGetProperty("PackageFullName", out var f) ? f.GetString() ?? "" : "";
            var family = item.TryGetProperty("PackageFamilyName", out var p) ? p.GetString() ?? "" : "";

            var entry = DebloatCatalog.Match(name);
            // A package is kept only if it matches the catalog and both its full name and family
            // name have the Windows package shape. These names are later pasted into a PowerShell
            // command, and the patterns allow no quotes or spaces.
            if (entry is null || !FullNameRx().IsMatch(fullName) || !FamilyRx().IsMatch(family)) continue;
            // One family can show up more than once, for example with several architectures
            // installed. Only the first is kept, so each app appears once.
            if (found.Any(a => a.PackageFamilyName == family)) continue;

            var display = entry.IsPrefix ? Prettify(name, entry.DisplayName) : entry.DisplayName;
            found.Add(new BloatApp(name, display, entry.Description, fullName, family, entry.Recommended));
        }

        // Recommended apps come first, then alphabetical by the name shown.
        return found
            .OrderByDescending(a => a.Recommended)
            .ThenBy(a => a.DisplayName)
            .ToList();
    }

    /// <summary>
    /// Removes the given apps and reports which ones could not be removed.
    /// </summary>
    public async Task<(int Removed, IReadOnlyList<string> Failed)> RemoveAsync(
        IReadOnlyList<BloatApp> apps,
        IProgress<string>? progress = null,
        CancellationToken ct = default)
    {
        // Removal applies to the current user's packages. Under another account's elevation it
        // would hit that account, so it is refused outright.
        if (UserContext.ElevatedAsDifferentUser is not null)
            throw new InvalidOperationException(
                "AlsaLia was started with another account's admin password, so this setting would change that account instead of yours.");

        int removed = 0;
        var failed = new List<string>();

        foreach (var app in apps)
        {
            // Cancellation is checked between apps, so apps already removed stay removed and in
            // the history.
            ct.ThrowIfCancellationRequested();

            // Re-check here too, so this method can never be pointed at a package AlsaLia didn't list.
            if (DebloatCatalog.Match(app.Name) is null ||
                !FullNameRx().IsMatch(app.PackageFullName) ||
                !FamilyRx().IsMatch(app.PackageFamilyName))
            {
                failed.Add(app.DisplayName);
                continue;
            }

            progress?.Report(app.DisplayName);

            // The full name is wrapped in single quotes. FullNameRx above allows no quote
            // characters, so the name can never end the quoted string.
            var script = "$ErrorActionPreference='Stop'; Remove-AppxPackage -Package '" + app.PackageFullName + "'";
            var result = await RunPowerShellAsync(script, ct).ConfigureAwait(false);

            if (result.Success)
            {
                removed++;
                lock (_gate)
                {
                    // Any earlier record for the same family is replaced, so the history holds one
                    // entry per family with the latest time.
                    _history.RemoveAll(h => h.PackageFamilyName == app.PackageFamilyName);
                    _history.Add(new RemovedApp(app.DisplayName, app.PackageFamilyName, DateTimeOffset.Now));
                    // The history is saved after each success, so a failure or cancellation later
                    // in the loop keeps what was already removed.
                    SaveHistory();
                }
            }
            else
            {
                // Failures are reported by display name, not package name.
                failed.Add(app.DisplayName);
            }
        }

        return (removed, failed);
    }

    // ---- helpers ----

    [GeneratedRegex(@"^[A-Za-z0-9.\-]+_[0-9.]+_[A-Za-z0-9]*_[A-Za-z0-9.~\-]*_[a-z0-9]{13}$")]
    private static partial Regex FullNameRx();

    /// <summary>
    /// A family name is the package name, an underscore, then 13 lowercase letters or digits. This
    /// is also used to drop malformed entries when loading the history.
    /// </summary>
    [GeneratedRegex(@"^[A-Za-z0-9.\-]+_[a-z0-9]{13}$")]
    public static partial Regex FamilyRx();

    /// <summary>
    /// For a rule that covers a whole publisher, the last part of the package name
    /// usually names the app - worth adding in front of the rule's name so the user
    /// can recognise what they're removing.
    /// </summary>
    private static string Prettify(string packageName, string fallback)
    {
        // This takes the part after the last dot. For example "king.com.CandyCrushSaga" gives
        // "CandyCrushSaga (King games (Candy Crush))".
        var id = packageName.Split('.').Last();
        // A piece of 2 characters or fewer, or 40 or more, isn't treated as a readable name, so
        // the rule's own name is shown instead.
        if (id.Length is <= 2 or >= 40) return fallback;
        return $"{id} ({fallback})";
    }

    private static Task<ProcessResult> RunPowerShellAsync(string script, CancellationToken ct)
    {
        // Encoded so quotes and spaces inside the script can never be mangled on the way through.
        var exe = ProcessRunner.System32(@"WindowsPowerShell\v1.0\powershell.exe");
        // -EncodedCommand expects Base64 of UTF-16LE text, which is what Encoding.Unicode
        // produces.
        var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));
        return ProcessRunner.RunAsync(exe, "-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand " + encoded, ct);
    }

    private List<RemovedApp> LoadHistory()
    {
        try
        {
            if (!File.Exists(_historyFile)) return new List<RemovedApp>();
            var json = File.ReadAllText(_historyFile);
            // Records with a malformed family name are dropped. An unreadable or missing file
            // starts an empty history.
            return (JsonSerializer.Deserialize<List<RemovedApp>>(json) ?? new List<RemovedApp>())
                .Where(h => FamilyRx().IsMatch(h.PackageFamilyName))
                .ToList();
        }
        catch
        {
            return new List<RemovedApp>();
        }
    }

    private void SaveHistory()
    {
        try
        {
            var tmp = _historyFile + ".tmp";
            // The data is written to a temporary file and then moved over the real one, so a crash
            // mid-write leaves the old history intact.
            File.WriteAllText(tmp, JsonSerializer.Serialize(_history, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, _historyFile, overwrite: true);
        }
        catch
        {
            // A failed save of the history is never surfaced as a failed removal.
        }
    }
}
