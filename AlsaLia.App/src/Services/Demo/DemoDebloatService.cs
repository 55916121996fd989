/*
 * Simulates the debloat backend with an in-memory list of seven package entries. A scan waits
 * briefly and returns a copy of whatever is still listed. A removal reports each name, drops
 * matching entries by package family name and appends a history record for each one. These two
 * lists are the only state and live as long as the instance, so a later scan no longer shows
 * entries removed earlier and History keeps growing. No system package is touched.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services.Demo;

/// <summary>
/// Public-demo debloat backend: returns a fixed, realistic set of "installed" bloat candidates and
/// pretends to uninstall them. Nothing is removed, no PowerShell runs.
/// </summary>
internal sealed class DemoDebloatService : IDebloatService
{
    /// <summary>
    /// Entries still counted as installed. RemoveAsync shrinks this list and nothing refills it for
    /// the life of the instance.
    /// </summary>
    private readonly List<BloatApp> _apps;
    /// <summary>
    /// Append-only record of removals, newest last.
    /// </summary>
    private readonly List<RemovedApp> _history = [];

    public DemoDebloatService()
    {
        // The last argument is true for the first five entries and false for the last two;
        // BloatApp defines what it means.
        _apps =
        [
            new("king.com.CandyCrushSaga", "CandyCrushSaga (King games (Candy Crush))", "Preinstalled mobile-style games with ads.", "king.com.CandyCrushSaga_1.2.3.0_x86__kgqvnymyfvs32", "king.com.CandyCrushSaga_kgqvnymyfvs32", true),
            new("Microsoft.BingNews", "Microsoft News", "News feed app. The news in the taskbar widgets is separate.", "Microsoft.BingNews_4.55.62231.0_x64__8wekyb3d8bbwe", "Microsoft.BingNews_8wekyb3d8bbwe", true),
            new("Microsoft.GetHelp", "Get Help", "Microsoft's support chat app.", "Microsoft.GetHelp_10.2409.22951.0_x64__8wekyb3d8bbwe", "Microsoft.GetHelp_8wekyb3d8bbwe", true),
            new("Microsoft.MicrosoftSolitaireCollection", "Solitaire Collection", "Card games with ads.", "Microsoft.MicrosoftSolitaireCollection_4.21.1.0_x64__8wekyb3d8bbwe", "Microsoft.MicrosoftSolitaireCollection_8wekyb3d8bbwe", true),
            new("Microsoft.WindowsFeedbackHub", "Feedback Hub", "Sends feedback to Microsoft.", "Microsoft.WindowsFeedbackHub_1.2411.0.0_x64__8wekyb3d8bbwe", "Microsoft.WindowsFeedbackHub_8wekyb3d8bbwe", true),
            new("Clipchamp.Clipchamp", "Clipchamp", "Video editor.", "Clipchamp.Clipchamp_3.1.0.0_neutral__yxz26nhyzhsrt", "Clipchamp.Clipchamp_yxz26nhyzhsrt", false),
            new("Microsoft.YourPhone", "Phone Link", "Connects an Android phone or iPhone.", "Microsoft.YourPhone_1.24.0.0_x64__8wekyb3d8bbwe", "Microsoft.YourPhone_8wekyb3d8bbwe", false),
        ];
    }

    /// <summary>
    /// Returns a copy, so callers cannot change the history, and a list already handed out does not
    /// change after later removals.
    /// </summary>
    public IReadOnlyList<RemovedApp> History => _history.ToList();

    public async Task<IReadOnlyList<BloatApp>> ScanAsync(CancellationToken ct = default)
    {
        await Task.Delay(900, ct);
        // Copied for the same reason: a later RemoveAsync cannot alter a scan result the caller
        // already holds.
        return _apps.ToList();
    }

    /// <summary>
    /// Removed is always apps.Count and Failed is always empty, even when an entry was no longer
    /// listed. If cancellation fires during a delay, the OperationCanceledException escapes and
    /// items handled before it stay removed.
    /// </summary>
    public async Task<(int Removed, IReadOnlyList<string> Failed)> RemoveAsync(IReadOnlyList<BloatApp> apps, IProgress<string>? progress = null, CancellationToken ct = default)
    {
        foreach (BloatApp a in apps)
        {
            // Reported before the delay, so the name is already shown while that item is being
            // "removed".
            progress?.Report(a.DisplayName);
            await Task.Delay(500, ct);
            // Matches by family name, so an entry not in the list removes nothing, and a duplicate
            // in apps still adds a second history row.
            _apps.RemoveAll(x => x.PackageFamilyName == a.PackageFamilyName);
            _history.Add(new RemovedApp(a.DisplayName, a.PackageFamilyName, DateTimeOffset.Now));
        }
        return (apps.Count, []);
    }
}
