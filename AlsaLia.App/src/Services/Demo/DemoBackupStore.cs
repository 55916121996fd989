/*
 * Keeps backup entries in a lock-guarded list and models tweaks whose apply and revert only write
 * to that list and flip an in-memory state after a random delay. DemoTweak.ApplyAsync adds one
 * BackupEntry per change tuple, keyed by the tweak's Id, and RevertAsync removes every entry with
 * that Id. So for a tweak with at least one change, HasBackup shows whether it was applied after
 * its last revert. Tweaks that start applied begin with no entries. Several tweaks can share one
 * store: every member takes the same lock, and reads return copies.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services.Demo;

/// <summary>In-memory backup store for demo mode.</summary>
internal sealed class DemoBackupStore : IBackupStore
{
    /// <summary>
    /// Add does not check for duplicates, so entries for one tweak id can repeat; order is
    /// insertion order.
    /// </summary>
    private readonly List<BackupEntry> _entries = new();
    private readonly object _lock = new();

    /// <summary>
    /// ToList makes a snapshot, so callers can enumerate it while other threads add or remove.
    /// </summary>
    public IReadOnlyList<BackupEntry> GetAll() { lock (_lock) return _entries.ToList(); }
    public IReadOnlyList<BackupEntry> GetFor(string tweakId) { lock (_lock) return _entries.Where(e => e.TweakId == tweakId).ToList(); }
    public void Add(BackupEntry entry) { lock (_lock) _entries.Add(entry); }
    /// <summary>
    /// Deletes every entry with that id, not just one; an unknown id changes nothing.
    /// </summary>
    public void Remove(string tweakId) { lock (_lock) _entries.RemoveAll(e => e.TweakId == tweakId); }
    public bool HasBackup(string tweakId) { lock (_lock) return _entries.Any(e => e.TweakId == tweakId); }
}

/// <summary>An in-memory tweak with fake timing and backups. Demo mode only.</summary>
internal sealed class DemoTweak : ITweak
{
    private readonly DemoBackupStore _backups;
    private readonly (string kind, string key, string original)[] _changes;
    private TweakState _state;

    public DemoTweak(DemoBackupStore backups, string id, string name, string description, string impact,
        TweakCategory category, RiskLevel risk, bool isPro, bool reboot, bool initiallyApplied,
        params (string kind, string key, string original)[] changes)
    {
        _backups = backups;
        Id = id;
        Name = name;
        Description = description;
        Impact = impact;
        Category = category;
        Risk = risk;
        IsPro = isPro;
        RequiresReboot = reboot;
        // A tweak that starts applied has no backup entries, so its first revert removes nothing
        // but still reports success.
        _state = initiallyApplied ? TweakState.Applied : TweakState.NotApplied;
        _changes = changes;
    }

    public string Id { get; }
    public string Name { get; }
    public string Description { get; }
    public string Impact { get; }
    public TweakCategory Category { get; }
    public RiskLevel Risk { get; }
    public bool IsPro { get; }
    public bool RequiresReboot { get; }
    public bool IsApplied => _state == TweakState.Applied;

    public async Task<TweakState> DetectAsync(CancellationToken ct = default)
    {
        // The upper bound of Next is exclusive, so the wait is 60 to 219 ms; cancellation throws
        // before the state is read.
        await Task.Delay(Random.Shared.Next(60, 220), ct);
        return _state;
    }

    public async Task<TweakResult> ApplyAsync(CancellationToken ct = default)
    {
        await Task.Delay(Random.Shared.Next(650, 1200), ct);
        // Checked after the delay, so a second apply adds no second set of backups.
        if (_state == TweakState.Applied) return TweakResult.Ok("Already applied");
        foreach (var (kind, key, original) in _changes)
            _backups.Add(new BackupEntry(Id, kind, key, original, kind == "registry" ? "DWord" : null, DateTimeOffset.Now));
        _state = TweakState.Applied;
        return TweakResult.Ok("Applied");
    }

    public async Task<TweakResult> RevertAsync(CancellationToken ct = default)
    {
        await Task.Delay(Random.Shared.Next(450, 900), ct);
        // The state is not checked, so reverting a tweak that is not applied still succeeds.
        _backups.Remove(Id);
        _state = TweakState.NotApplied;
        return TweakResult.Ok("Restored original settings");
    }
}
