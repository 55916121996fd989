/*
 * Stores per-game profiles in a case-insensitive dictionary seeded with three entries, and
 * simulates one game session on a background task. StartWatching creates a CancellationTokenSource
 * under _gate and starts SimulateAsync. After six seconds that task reads the cs2 profile and may
 * ask ConfirmBoost. It then raises SessionChanged with a summary, and twenty seconds later ends
 * the session. StopWatching cancels the task and calls EndSession; the Interlocked swap of
 * _activeGameId makes the end event fire at most once, whichever path gets there first.
 */
using System.Collections.Generic;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Games;

namespace AlsaLia.App.Services.Demo;

/// <summary>
/// Stand-in for the Game Boost session so the Game Boost page is populated and lets you tweak toggles in the GUI preview.
/// </summary>
internal sealed class DemoGameProfileService : IGameProfileService, IAutoBoostPreference
{
    public IReadOnlyList<GameInfo> KnownGames => GameCatalog.Known;

    private readonly object _gate = new();
    /// <summary>
    /// OrdinalIgnoreCase lets "CS2" find the "cs2" entry.
    /// </summary>
    private readonly Dictionary<string, GameProfile> _profiles = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = new GameProfile("cs2", Enabled: true, AskFirst: true, HighPriority: true, HighPerformancePower: true,
            AppsToClose: new[] { "chrome", "Spotify" }),
        ["valorant"] = new GameProfile("valorant", Enabled: true, AskFirst: true, HighPriority: true, HighPerformancePower: true,
            AppsToClose: System.Array.Empty<string>()),
        ["fortnite"] = new GameProfile("fortnite", Enabled: false, AskFirst: true, HighPriority: true, HighPerformancePower: false,
            AppsToClose: new[] { "OneDrive" }),
    };

    public IReadOnlyList<GameProfile> GetProfiles()
    {
        // Returns one profile per catalog game, in catalog order. A game without a stored profile
        // gets a default that is not saved, and stored ids missing from the catalog are left out.
        lock (_gate)
            return KnownGames.Select(g => _profiles.TryGetValue(g.Id, out var p) ? p : GameProfileService.DefaultProfile(g.Id)).ToList();
    }

    /// <summary>
    /// Overwrites any stored profile whose GameId matches, ignoring case.
    /// </summary>
    public void SaveProfile(GameProfile profile) { lock (_gate) _profiles[profile.GameId] = profile; }

    /// <summary>
    /// A plain property; the simulation never reads it.
    /// </summary>
    public bool AutoBoostEnabled { get; set; }

    /// <summary>
    /// Stays true after a session ends on its own, until StopWatching clears _cts.
    /// </summary>
    public bool IsWatching { get { lock (_gate) return _cts != null; } }

    public string? ActiveGameId => _activeGameId;

    public event EventHandler<GameSessionEvent>? SessionChanged;

    public Func<GameInfo, CancellationToken, Task<BoostDecision>>? ConfirmBoost { get; set; }

    private CancellationTokenSource? _cts;
    private volatile string? _activeGameId;

    public void StartWatching()
    {
        CancellationTokenSource cts;
        lock (_gate)
        {
            // A second call while watching does nothing, so only one simulation runs.
            if (_cts != null) return;
            _cts = cts = new CancellationTokenSource();
        }
        // The task is discarded; SimulateAsync catches its own cancellation.
        _ = SimulateAsync(cts.Token);
    }

    public void StopWatching()
    {
        CancellationTokenSource? cts;
        // Swapping under the lock means concurrent StopWatching calls cancel and dispose only
        // once; the later call sees null.
        lock (_gate) { cts = _cts; _cts = null; }
        if (cts == null) return;
        cts.Cancel();
        cts.Dispose();
        // Raises the end event even when stopping in the middle of a session.
        EndSession();
    }

    private async Task SimulateAsync(CancellationToken ct)
    {
        try
        {
            await Task.Delay(TimeSpan.FromSeconds(6), ct).ConfigureAwait(false);
            var game = KnownGames.First(g => g.Id == "cs2");

            GameProfile profile;
            lock (_gate) profile = _profiles.TryGetValue(game.Id, out var p) ? p : GameProfileService.DefaultProfile(game.Id);

            // A disabled profile ends the simulation with no event, while IsWatching stays true.
            if (!profile.Enabled) return;
            if (profile.AskFirst && ConfirmBoost != null)
            {
                // The token passed to ConfirmBoost cancels after 30 seconds or when watching
                // stops.
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeout.CancelAfter(TimeSpan.FromSeconds(30));
                var decision = await ConfirmBoost(game, timeout.Token).ConfigureAwait(false);
                if (decision == BoostDecision.Never)
                {
                    // Never switches the profile off, so GetProfiles then shows it disabled and no
                    // session starts.
                    lock (_gate) _profiles[game.Id] = profile with { Enabled = false };
                    return;
                }
                if (decision == BoostDecision.No) return;
                // Always stores AskFirst off and keeps the updated profile for the rest of
                // this session.
                if (decision == BoostDecision.Always) lock (_gate) _profiles[game.Id] = profile = profile with { AskFirst = false };
            }

            var parts = new List<string>();
            if (profile.HighPerformancePower) parts.Add("high-performance power plan");
            if (profile.HighPriority) parts.Add("high priority");
            if (profile.AppsToClose.Count > 0) parts.Add("closed " + string.Join(", ", profile.AppsToClose));
            // Example: power plan and priority on, with apps chrome and Spotify, gives
            // "High-performance power plan · high priority · closed chrome, Spotify." The first
            // letter is uppercased and the rest of the joined text is appended from index 1.
            var what = parts.Count == 0 ? "Watching this game, nothing to change." : char.ToUpperInvariant(parts[0][0]) + string.Join(" · ", parts)[1..] + ".";

            // Set before the event, so handlers already see cs2 as ActiveGameId.
            _activeGameId = game.Id;
            SessionChanged?.Invoke(this, new GameSessionEvent(game.Id, game.Name, true, what + " (demo)"));

            await Task.Delay(TimeSpan.FromSeconds(20), ct).ConfigureAwait(false);
            EndSession();
        }
        catch (OperationCanceledException) { /* stopped */ }
    }

    private void EndSession()
    {
        // The atomic clear returns early when no session is active, so a repeated end does not
        // raise a second event.
        var active = Interlocked.Exchange(ref _activeGameId, null);
        if (active == null) return;
        var game = KnownGames.First(g => g.Id == active);
        SessionChanged?.Invoke(this, new GameSessionEvent(game.Id, game.Name, false, "Power plan restored. (demo)"));
    }

    /// <summary>
    /// A fixed list, independent of the stored profiles.
    /// </summary>
    public IReadOnlyList<string> SuggestClosableApps() => new[] { "chrome", "Discord", "msedge", "OneDrive", "Spotify", "Teams", "WhatsApp" };
}
