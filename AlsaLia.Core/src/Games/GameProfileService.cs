using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Native;
using AlsaLia.Core.Tweaks;

namespace AlsaLia.Core.Games;

/// <summary>
/// Watches for known games and, only while one runs: sets its process to High priority and switches
/// to the high-performance power scheme (restored the moment it stops). Optionally closes a few
/// user-chosen background apps on launch. No game files are ever touched.
/// </summary>
public sealed partial class GameProfileService : IGameProfileService, IAutoBoostPreference, IDisposable
{
    private const string PowerTweakId = "power.high-performance";
    private const int MaxAppsToClose = 30;
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(3);

    private readonly IBackupStore _backups;
    private readonly ITweakRegistry _tweaks;
    private readonly string _profilesPath;
    private readonly string _sessionPath;

    private readonly object _gate = new();                 // file-level state
    private readonly object _tickGate = new();             // serialises the watcher tick + OnProcessExit + StopWatching
    private readonly Dictionary<string, GameProfile> _profiles = new(StringComparer.OrdinalIgnoreCase);
    private bool _autoBoost;

    // Session state (watcher-thread only).
    private Timer? _timer;
    private volatile bool _watching;
    private ActiveSession? _session;
    private readonly HashSet<int> _declinedPids = new();   // user said No to THIS start of these processes
    private bool? _powerPlanSupported;                      // computed once, on first boost
    private volatile string? _activeGameId;                 // lock-free read by the UI for a snappy status line
    private string? _pendingGameId;                         // game being asked about (watcher thread only)

    /// <summary>Host wires this to the confirmation UI. Awaiting it must not block the watcher (we fire and forget).</summary>
    public Func<GameInfo, CancellationToken, Task<BoostDecision>>? ConfirmBoost { get; set; }

    public GameProfileService(IBackupStore backups, ITweakRegistry tweaks)
    {
        _backups = backups;
        _tweaks = tweaks;
        _profilesPath = Path.Combine(AlsaLiaServices.DataFolder, "game-profiles.json");
        _sessionPath = Path.Combine(AlsaLiaServices.DataFolder, "game-session.json");
        // A corrupt or missing profiles file leaves defaults: no profiles and auto-boost off.
        try { Load(); } catch { /* corrupt file -> defaults */ }
        try { RecoverInterruptedSession(); } catch { /* never block startup */ }
        AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
    }

    public IReadOnlyList<GameInfo> KnownGames => GameCatalog.Known;
    public event EventHandler<GameSessionEvent>? SessionChanged;

    public bool IsWatching => _watching;
    /// <summary>Id of the game currently being boosted, or null.</summary>
    public string? ActiveGameId => _activeGameId;

    public static GameProfile DefaultProfile(string gameId) => new(gameId, false, true, true, Array.Empty<string>(), true);

    public IReadOnlyList<GameProfile> GetProfiles()
    {
        lock (_gate)
            return KnownGames.Select(g => _profiles.TryGetValue(g.Id, out var p) ? p : DefaultProfile(g.Id)).ToList();
    }

    private GameProfile GetProfile(string gameId)
    {
        lock (_gate)
            return _profiles.TryGetValue(gameId, out var p) ? p : DefaultProfile(gameId);
    }

    public void SaveProfile(GameProfile profile)
    {
        ArgumentNullException.ThrowIfNull(profile);
        var game = KnownGames.FirstOrDefault(g => g.Id.Equals(profile.GameId, StringComparison.OrdinalIgnoreCase))
                   ?? throw new ArgumentException("Unknown game.", nameof(profile));
        // The catalog's id spelling is stored, so "MYGAME" and "MyGame" end up as one dictionary
        // entry.
        var normalized = profile with { GameId = game.Id, AppsToClose = SanitizeApps(profile.AppsToClose) };
        lock (_gate)
        {
            _profiles[game.Id] = normalized;
            Persist();
        }
    }

    public bool AutoBoostEnabled
    {
        get { lock (_gate) return _autoBoost; }
        set
        {
            lock (_gate)
            {
                if (_autoBoost == value) return;
                _autoBoost = value;
                Persist();
            }
        }
    }

    /// <summary>Pure: cleans user-supplied process names (dedup, no exe, no paths, no protected/game names, capped).</summary>
    internal static IReadOnlyList<string> SanitizeApps(IEnumerable<string>? apps)
    {
        if (apps is null) return Array.Empty<string>();
        var list = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in apps)
        {
            if (string.IsNullOrWhiteSpace(raw)) continue;
            var n = raw.Trim();
            // For example " Discord.exe " becomes "Discord"; an entry of only ".exe" becomes empty
            // and is skipped by the next check.
            if (n.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) n = n[..^4];
            if (n.Length is 0 or > 100) continue;
            // Path and wildcard characters are rejected so a name can only match a bare process
            // name.
            if (n.IndexOfAny(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }) >= 0) continue;
            // Protected system processes and any game's own process can never be listed for
            // closing.
            if (ProtectedProcesses.IsProtected(n) || GameCatalog.IsGameProcess(n)) continue;
            if (seen.Add(n)) list.Add(n);
            // At most MaxAppsToClose (30) distinct names are kept; later entries are ignored.
            if (list.Count >= MaxAppsToClose) break;
        }
        return list;
    }

    private void Load()
    {
        var file = JsonFile.Read(_profilesPath, () => new ProfilesFile());
        lock (_gate)
        {
            _autoBoost = file.AutoBoost;
            foreach (var dto in file.Profiles ?? new List<ProfileDto>())
            {
                var g = KnownGames.FirstOrDefault(k => k.Id.Equals(dto?.GameId, StringComparison.OrdinalIgnoreCase));
                if (g is null || dto is null) continue;
                // Names loaded from disk are sanitized again, so a hand-edited file follows the
                // same rules as the UI.
                _profiles[g.Id] = new GameProfile(g.Id, dto.Enabled, dto.HighPriority, dto.HighPerformancePower, SanitizeApps(dto.AppsToClose), dto.AskFirst);
            }
        }
    }

    /// <summary>
    /// Reads _autoBoost and _profiles without locking, so callers must hold _gate.
    /// </summary>
    private void Persist()
    {
        var file = new ProfilesFile
        {
            AutoBoost = _autoBoost,
            Profiles = _profiles.Values.Select(p => new ProfileDto
            {
                GameId = p.GameId, Enabled = p.Enabled, HighPriority = p.HighPriority,
                HighPerformancePower = p.HighPerformancePower, AppsToClose = p.AppsToClose.ToList(), AskFirst = p.AskFirst
            }).ToList()
        };
        JsonFile.WriteAtomic(_profilesPath, file);
    }

    public void StartWatching()
    {
        lock (_gate)
        {
            // Idempotent: a second StartWatching while running does nothing.
            if (_timer is not null) return;
            _watching = true;
            // First tick after 500 ms, then every PollInterval (3 s).
            _timer = new Timer(_ => Tick(), null, TimeSpan.FromMilliseconds(500), PollInterval);
        }
    }

    public void StopWatching()
    {
        Timer? t;
        // The timer is swapped out under _gate but disposed outside it. The session is then ended
        // under _tickGate so it cannot interleave with a running tick.
        lock (_gate) { t = _timer; _timer = null; _watching = false; }
        t?.Dispose();
        GameSessionEvent? ev = null;
        lock (_tickGate)
            if (_session is not null) ev = EndSessionCore();
        // Raised outside both locks, for the same reason as in Tick.
        if (ev is not null) Raise(ev);
    }

    public void Dispose()
    {
        AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
        StopWatching();
    }

    /// <summary>Synchronous best-effort restore on normal process exit (intentionally sync, unlike the fire-and-forget session events).</summary>
    private void OnProcessExit(object? sender, EventArgs e)
    {
        // Bounded wait: never hang process exit if a tick is stuck (e.g. powercfg).
        if (!Monitor.TryEnter(_tickGate, TimeSpan.FromSeconds(2))) return;
        try
        {
            // Cleared first so a late tick that acquires the lock afterwards does nothing.
            _watching = false;
            if (_session is not null) EndSessionCore();
        }
        catch { /* ignore */ }
        finally { Monitor.Exit(_tickGate); }
    }

    private void Tick()
    {
        // Non-blocking: overlapping timer callbacks are dropped instead of queuing behind a slow
        // tick.
        if (!Monitor.TryEnter(_tickGate)) return;          // skip if the previous tick is still going
        var events = new List<GameSessionEvent>(2);
        Process[] all = Array.Empty<Process>();
        try
        {
            // Checked under _tickGate, so once StopWatching has ended the session no late tick can
            // start a new one.
            if (!_watching) return;                         // a queued callback can land after StopWatching disposed us
            all = Process.GetProcesses();
            var byName = new Dictionary<string, List<Process>>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in all)
            {
                string name;
                try { name = p.ProcessName; } catch { continue; }
                if (!GameCatalog.IsGameProcess(name)) continue;
                if (!byName.TryGetValue(name, out var list)) byName[name] = list = new List<Process>();
                list.Add(p);
            }

            // ---- Session in progress: reap or re-apply.
            if (_session is not null)
            {
                var prof = GetProfile(_session.Game.Id);
                var mine = Mine(byName, _session.Game);
                // The session ends when none of the game's processes remain or the profile was
                // disabled mid-game.
                if (mine.Count == 0 || !prof.Enabled)
                    events.Add(EndSessionCore());
                else if (prof.HighPriority)
                    RaisePriority(mine, _session.PriorityHandled);
            }

            // Forget declines for processes that rolled over (new PID = new decision).
            if (_declinedPids.Count > 0)
            {
                // Declines are kept only while the same PIDs exist. A relaunch gets new PIDs, so
                // the user is asked again.
                var alive = new HashSet<int>(byName.Values.SelectMany(l => l).Select(p => p.Id));
                _declinedPids.RemoveWhere(pid => !alive.Contains(pid));
            }

            // ---- Nothing running: maybe start one.
            if (_session is null && _watching && _pendingGameId is null)
            {
                foreach (var game in KnownGames)
                {
                    var prof = GetProfile(game.Id);
                    if (!prof.Enabled) continue;
                    var procs = Mine(byName, game);
                    if (procs.Count == 0) continue;
                    // Any declined PID among this game's processes skips the whole game for this
                    // launch.
                    if (procs.Any(p => _declinedPids.Contains(p.Id))) continue;     // already declined THIS launch

                    var confirm = ConfirmBoost;
                    if (prof.AskFirst && confirm is not null)
                    {
                        // Hand off to the confirmation without waiting; its timeout releases the pending
                        // state so the watcher can't stay paused forever.
                        _pendingGameId = game.Id;
                        // Only PIDs are passed on, because the Process objects in `all` are
                        // disposed in the finally below before the async confirmation completes.
                        var pidsCopy = procs.Select(p => p.Id).ToList();
                        _ = AskAndMaybeStartAsync(game, pidsCopy, confirm);
                        break;
                    }
                    events.Add(StartSessionCore(game, prof, procs));
                    break;
                }
            }
        }
        catch
        {
            // Process enumeration / external changes can throw mid-tick; never kill the watcher.
        }
        finally
        {
            Monitor.Exit(_tickGate);
            // Every Process from GetProcesses is disposed here, including the ones grouped into
            // byName, so none may be used after the tick.
            foreach (var p in all) p.Dispose();
        }
        // Events are raised only after _tickGate is released, so a subscriber that calls back into
        // the service cannot deadlock with the watcher.
        foreach (var ev in events) Raise(ev);
    }

    private static List<Process> Mine(Dictionary<string, List<Process>> byName, GameInfo game)
        => game.ProcessNames.SelectMany(n => byName.TryGetValue(n, out var list) ? list : new List<Process>()).ToList();

    /// <summary>Fire-and-forget path: the watcher goes straight back to polling while the user is asked.</summary>
    private async Task AskAndMaybeStartAsync(GameInfo game, List<int> pids, Func<GameInfo, CancellationToken, Task<BoostDecision>> confirm)
    {
        BoostDecision decision;
        try
        {
            // After 30 seconds the token cancels; a cancelled or throwing confirmation counts as
            // No, so the pending state is always released.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));   // releases the watcher if the UI is gone
            decision = await confirm(game, timeout.Token).ConfigureAwait(false);
        }
        catch { decision = BoostDecision.No; }

        GameSessionEvent? ev = null;
        lock (_tickGate)
        {
            // Cleared first, before anything that can throw, so the watcher resumes prompting even
            // if the rest of this block fails.
            _pendingGameId = null;
            try
            {
                var prof = GetProfile(game.Id);
                switch (decision)
                {
                    case BoostDecision.Never:
                        // SaveProfile takes _gate while _tickGate is held. The lock order is
                        // always _tickGate then _gate, and nothing may take them the other way
                        // round.
                        SaveProfile(prof with { Enabled = false });
                        foreach (var pid in pids) _declinedPids.Add(pid);
                        break;
                    case BoostDecision.No:
                        foreach (var pid in pids) _declinedPids.Add(pid);
                        break;
                    case BoostDecision.Always:
                    case BoostDecision.Yes:
                    {
                        if (decision == BoostDecision.Always) { prof = prof with { AskFirst = false }; SaveProfile(prof); }
                        // if the watcher was stopped / a session started while we were asking, don't start over it
                        if (_watching && _session is null && prof.Enabled)
                        {
                            // Processes are fetched again because the originals were disposed with
                            // the tick that asked. If the game has exited by now, no session
                            // starts.
                            var procsNow = new List<Process>();
                            foreach (var n in game.ProcessNames)
                            {
                                try { procsNow.AddRange(Process.GetProcessesByName(n)); } catch { }
                            }
                            try { if (procsNow.Count > 0) ev = StartSessionCore(game, prof, procsNow); }
                            finally { foreach (var p in procsNow) p.Dispose(); }
                        }
                        break;
                    }
                }
            }
            catch { /* a game may have exited while we asked - fine */ }
        }
        if (ev is not null) Raise(ev);
    }

    private void Raise(GameSessionEvent e)
    {
        try { SessionChanged?.Invoke(this, e); }
        catch { /* a subscriber must never kill the watcher */ }
    }

    private GameSessionEvent StartSessionCore(GameInfo game, GameProfile profile, List<Process> procs)
    {
        var parts = new List<string>();
        SessionState? state = null;

        if (profile.HighPerformancePower)
        {
            try { parts.Add(StartPowerBoost(game, out state)); }
            catch { state = null; JsonFile.TryDelete(_sessionPath); parts.Add("power plan unchanged"); }
        }
        // A session is created even when power was not touched, so priority and reaping still work
        // and the same game is not started twice.
        _session = new ActiveSession(game, state);
        _activeGameId = game.Id;

        if (profile.HighPriority)
            parts.Add(RaisePriority(procs, _session.PriorityHandled) > 0 ? "high priority" : "priority unchanged (game protected)");

        if (profile.AppsToClose.Count > 0)
        {
            var closed = CloseApps(profile.AppsToClose);
            // Only names for which a close request was accepted are reported.
            parts.Add(closed.Count == 0 ? "no apps to close" : "closed " + string.Join(", ", closed));   // honest: missing/denied apps not claimed
        }
        var summary = parts.Count == 0 ? "Watching this game, nothing to change." : Capitalize(string.Join(" · ", parts)) + ".";
        return new GameSessionEvent(game.Id, game.Name, true, summary);
    }

    private GameSessionEvent EndSessionCore()
    {
        // The session is cleared before the restore is attempted, so a failing restore is not
        // retried on every tick.
        var s = _session!;
        _session = null;
        _activeGameId = null;
        var note = "Settings restored.";
        if (s.Power is not null)
        {
            try
            {
                note = RestorePower(s.Power) ? "Power plan restored." : "Power plan was changed while you played, so AlsaLia left it as it is.";
                JsonFile.TryDelete(_sessionPath);
            }
            catch { note = "Could not restore the power plan now; AlsaLia will retry at next start."; }
        }
        return new GameSessionEvent(s.Game.Id, s.Game.Name, false, note);
    }

    private static string Capitalize(string s) => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    // -------- Power plan ---------------------------------------------------

    /// <summary>Switches to the first available high-performance scheme, writing the session marker before the
    /// switch. Returns a short description of what was done.</summary>
    private string StartPowerBoost(GameInfo game, out SessionState state)
    {
        state = null!;
        var tweak = _tweaks.Get(PowerTweakId);
        // Host policy (cached): when the power tweak reports NotSupported, the plan stays as it is.
        if (_powerPlanSupported is null && tweak is not null)
            _powerPlanSupported = tweak.DetectAsync(CancellationToken.None).GetAwaiter().GetResult() != TweakState.NotSupported;
        if (_powerPlanSupported == false) return "power plan kept on Balanced (X3D CPU)";

        var previous = PowrProf.GetActiveScheme();
        // Classify through the registered power tweak when available, otherwise through the well-known schemes.
        var powerTweak = tweak as PowerPlanTweak;
        // If a high-performance scheme is already active, nothing is changed and no marker is
        // written, so the exit does not switch away from the user's own choice.
        if (powerTweak is not null ? powerTweak.IsHighPerformanceScheme(previous) : IsBuiltInHigh(previous))
            return "power plan already on high performance";               // never stack on an existing boost

        var existing = PowrProf.EnumerateSchemes().ToHashSet();
        Guid? target = null;
        // Candidates are taken in this order; the first one installed wins.
        foreach (var candidate in new[] { PowerPlanTweak.UltimatePerformance, PowerPlanTweak.AlsaLiaUltimate, PowerPlanTweak.HighPerformance, PowerPlanTweak.AlsaLiaHighPerformance })
            if (existing.Contains(candidate)) { target = candidate; break; }
        if (target is null) return "no high-performance power plan on this PC";

        var st = new SessionState { GameId = game.Id, PreviousScheme = previous, BoostScheme = target.Value, StartedAt = DateTimeOffset.UtcNow };
        // The marker is written before powercfg runs so that a crash during or after the switch
        // leaves enough on disk for RecoverInterruptedSession to put the previous scheme back at
        // next start.
        JsonFile.WriteAtomic(_sessionPath, st);          // marker on disk BEFORE powercfg touched
        Powercfg.SetActiveAsync(target.Value, CancellationToken.None).GetAwaiter().GetResult();
        state = st;
        return "high-performance power plan";
    }

    private static bool IsBuiltInHigh(Guid g) => g == PowerPlanTweak.UltimatePerformance
        || g == PowerPlanTweak.HighPerformance || g == PowerPlanTweak.AlsaLiaUltimate || g == PowerPlanTweak.AlsaLiaHighPerformance;

    /// <summary>Restores ONLY if the user did not explicitly take the Tweaks lock after we boosted.</summary>
    private bool RestorePower(SessionState state)
    {
        // If the active scheme is no longer the one we set, the user or another tool changed it
        // during the game, so it is left alone and false is returned.
        if (PowrProf.GetActiveScheme() != state.BoostScheme) return false;        // user changed it mid-game -> respect
        // A Tweaks backup for the power tweak means the user applied that tweak themselves, so
        // Tweaks owns the plan from then on and the session does not undo it.
        if (_backups.HasBackup(PowerTweakId)) return false;                       // explicit lock -> Tweaks owns it now
        // If the previous scheme has since been deleted, fall back to Balanced rather than setting
        // a scheme that no longer exists.
        var target = PowrProf.EnumerateSchemes().Contains(state.PreviousScheme) ? state.PreviousScheme : PowerPlanTweak.Balanced;
        Powercfg.SetActiveAsync(target, CancellationToken.None).GetAwaiter().GetResult();
        return true;
    }

    private void RecoverInterruptedSession()
    {
        if (!File.Exists(_sessionPath)) return;
        var s = JsonFile.Read<SessionState?>(_sessionPath, () => null);
        // Only restore when the marker names one of the known high-performance schemes and has a
        // real previous scheme. Anything else is just discarded, so a damaged file can never
        // switch the plan to an arbitrary GUID.
        if (s is not null && s.BoostScheme != Guid.Empty && IsBuiltInHigh(s.BoostScheme) && s.PreviousScheme != Guid.Empty)
            RestorePower(s);                                                      // recognized crash leftovers only
        // The marker is deleted whether or not a restore ran, so recovery is tried at most once
        // per leftover file.
        JsonFile.TryDelete(_sessionPath);
    }

    // -------- App closing ---------------------------------------------------

    private static List<string> CloseApps(IEnumerable<string> names)
    {
        var closed = new List<string>();
        var me = Environment.ProcessId;
        var mySession = SafeCurrentSessionId();
        foreach (var name in names)
        {
            if (ProtectedProcesses.IsProtected(name) || GameCatalog.IsGameProcess(name)) continue;
            Process[] procs;
            try { procs = Process.GetProcessesByName(name); } catch { continue; }
            var any = false;
            foreach (var p in procs)
            {
                try
                {
                    // Only processes in this user's session are touched, and never this process
                    // itself.
                    if (p.Id == me || p.SessionId != mySession) continue;          // same session only (never Session 0 services)
                    // CloseMainWindow asks the app to close like a user would. Windowless
                    // processes are skipped, and an app is reported only if at least one close
                    // request was accepted.
                    if (p.MainWindowHandle != IntPtr.Zero && p.CloseMainWindow()) any = true;
                }
                catch { /* protected / gone */ }
                finally { p.Dispose(); }
            }
            if (any) closed.Add(name);
        }
        return closed;
    }

    private static int SafeCurrentSessionId()
    {
        try { using var self = Process.GetCurrentProcess(); return self.SessionId; }
        catch { return -1; }
    }

    /// <summary>Distinct user apps with a visible window that are safe to offer for closing.</summary>
    public IReadOnlyList<string> SuggestClosableApps()
    {
        var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        var me = Environment.ProcessId;
        var mySession = SafeCurrentSessionId();
        Process[] all;
        try { all = Process.GetProcesses(); } catch { return Array.Empty<string>(); }
        foreach (var p in all)
        {
            try
            {
                if (p.Id == me || p.SessionId != mySession) continue;
                var n = p.ProcessName;
                if (ProtectedProcesses.IsProtected(n) || GameCatalog.IsGameProcess(n)) continue;
                // Windowless processes are not offered, matching CloseApps, which cannot close
                // them.
                if (p.MainWindowHandle == IntPtr.Zero) continue;
                names.Add(n);
            }
            catch { /* protected/exited */ }
            finally { p.Dispose(); }
        }
        return names.ToList();
    }

    // -------- DTOs + session state -----------------------------------------

    internal sealed class ProfilesFile
    {
        public int Version { get; set; } = 1;
        public bool AutoBoost { get; set; }
        public List<ProfileDto> Profiles { get; set; } = new();
    }

    internal sealed class ProfileDto
    {
        public string GameId { get; set; } = "";
        public bool Enabled { get; set; }
        public bool HighPriority { get; set; } = true;     // an enabled boost's core includes priority
        public bool HighPerformancePower { get; set; } = true;
        public List<string> AppsToClose { get; set; } = new();
        public bool AskFirst { get; set; } = true;         // safe default: ask once per game
    }

    internal sealed class SessionState
    {
        public string GameId { get; set; } = "";
        public Guid PreviousScheme { get; set; }
        public Guid BoostScheme { get; set; }
        public DateTimeOffset StartedAt { get; set; }
    }

    private sealed class ActiveSession
    {
        public ActiveSession(GameInfo game, SessionState? power) { Game = game; Power = power; }
        public GameInfo Game { get; }
        public SessionState? Power { get; }
        public HashSet<int> PriorityHandled { get; } = new();
    }
}
