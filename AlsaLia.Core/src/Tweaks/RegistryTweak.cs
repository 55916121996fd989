using Microsoft.Win32;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// A tweak made of registry settings (use for both HKCU and HKLM). Backups the original values
/// on Apply and restores them on Revert. For all-or-nothing tweaks, Detect returns Applied only
/// if every setting matches its desired value. The desired value counts as applied when the
/// value carries it in either integer width — so legacy entries from stock tweak files (bare
/// DWORD writes) still detect as applied, and Revert restores their recorded kind intact.
/// </summary>
public class RegistryTweak : TweakBase
{
    public const string BackupKind = "registry";
    private readonly IReadOnlyList<RegistrySetting> _settings;

    public RegistryTweak(IBackupStore backups, TweakInfo info, params RegistrySetting[] settings) : base(backups, info)
    {
        _settings = settings;
    }

    /// <summary>
    /// Lets a tweak supply settings decided when they are asked for — e.g. a culture-specific
    /// language value, or whether another setting is there for Revert to remove.
    /// </summary>
    protected virtual IEnumerable<RegistrySetting> GetSettings() => _settings;

    /// <inheritdoc />
    protected override bool TouchesCurrentUser => GetSettings().Any(s => s.Hive == RegistryHive.CurrentUser);

    /// <summary>
    /// Whether a backed-up original value belongs to this tweak rather than to one that merely
    /// shares this tweak's id — the video wallpaper backs up straight into the wallpaper tweak's
    /// store, whose own entries (taken with that tweak's culture-dependent settings) would
    /// otherwise be undone by it.
    /// </summary>
    protected virtual bool IsOwnBackup(BackupEntry b)
    {
        // A backup with no recorded kind (the value was absent) matches on target alone.
        return GetSettings().ToList().Any(s => string.Equals(s.Target, b.Target, StringComparison.OrdinalIgnoreCase)
                                      && (b.OldValueKind == null ||
                                          string.Equals(b.OldValueKind, s.Kind.ToString(), StringComparison.Ordinal)));
    }

    /// <summary>
    /// Whether a setting currently counts as applied, by default whether the value carries the
    /// desired one in either integer width (legacy stock values are written in the cross-width).
    /// Tweaks override this for relations that aren't value equality, as the balanced mode does for
    /// its one non-canonical member.
    /// </summary>
    protected virtual bool IsSatisfied(RegistrySetting s, object? current)
    {
        // A present value is judged only by itself; AssumedIfMissing applies solely when it is
        // absent.
        if (current != null) return Reg.ValueEquals(current, s.Value);
        return s.AssumedIfMissing != null && Reg.ValueEquals(s.AssumedIfMissing, s.Value);
    }

    /// <summary>
    /// The value to write: the setting's own value unless the tweak defers to what the value
    /// already holds — ultimate mode writes 512/384 only when the manufacturer baseline is there
    /// to supersede, and the canonical 1 otherwise.
    /// </summary>
    protected virtual object ComputeDesired(RegistrySetting s, object? current) => s.Value;

    /// <summary>Runs after every apply and revert, for tweaks that recompute bookkeeping their
    /// detection rides along (the balanced mode's recorded baseline).</summary>
    protected virtual void OnChanged() { }

    protected override Task<TweakState> DetectCoreAsync(CancellationToken ct)
    {
        var settings = GetSettings().ToList();
        // No settings at all reports NotSupported rather than an always-true Applied from All over
        // an empty list.
        if (settings.Count == 0) return Task.FromResult(TweakState.NotSupported);
        var applied = settings.All(s =>
        {
            var (v, _) = Reg.Read(s.Hive, s.Path, s.ValueName);
            return IsSatisfied(s, v);
        });
        return Task.FromResult(applied ? TweakState.Applied : TweakState.NotApplied);
    }

    protected override Task ApplyCoreAsync(CancellationToken ct)
    {
        var settings = GetSettings().ToList();
        if (settings.Count == 0) throw new NotSupportedException("This tweak does not apply to this PC.");
        // Back up only never-seen targets, so re-applying — or a revert that failed partway, which
        // leaves the original in the store — never overwrites it with a value we've already changed.
        var backedUp = Backups.GetFor(Id).Select(b => b.Target).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Values are all read and backed up before any write, so ComputeDesired sees the originals
        // and a throw while reading leaves the registry untouched.
        var planned = new List<(RegistrySetting S, object Desired)>();
        foreach (var s in settings)
        {
            ct.ThrowIfCancellationRequested();
            var (v, kind) = Reg.Read(s.Hive, s.Path, s.ValueName);
            // An absent value is backed up with null value and kind, which Revert turns into a
            // delete.
            if (!backedUp.Contains(s.Target))
                Backups.Add(NewBackup(BackupKind, s.Target,
                    v == null ? null : Reg.Serialize(v, kind),
                    v == null ? null : kind.ToString()));
            planned.Add((s, ComputeDesired(s, v)));
        }
        foreach (var (s, desired) in planned) Reg.Write(s.Hive, s.Path, s.ValueName, desired, s.Kind);
        OnChanged();
        return Task.CompletedTask;
    }

    protected override Task RevertCoreAsync(CancellationToken ct)
    {
        RestoreRegistryBackups(Backups.GetFor(Id), IsOwnBackup);
        // Backups are removed even when IsOwnBackup filtered some out, so those entries are not
        // restored later.
        Backups.Remove(Id);
        OnChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Restores the registry entries among a tweak's backups — shared by registry tweaks, and by
    /// the video wallpaper, whose registry piece is undone alongside its own.
    /// </summary>
    internal static void RestoreRegistryBackups(IEnumerable<BackupEntry> entries,
        Func<BackupEntry, bool> isAllowed)
    {
        foreach (var b in entries.Where(e => e.Kind == BackupKind))
        {
            // Targets without a hive separator past the first character are not registry targets
            // and are skipped.
            if (!isAllowed(b) || b.Target.IndexOf('|') <= 0) continue;
            var (hive, path, name) = Reg.ParseTarget(b.Target);
            if (hive is not (RegistryHive.LocalMachine or RegistryHive.CurrentUser)) continue; // never touch HKCR/HKU
            // Either part missing means the value was absent before Apply, so it is deleted rather
            // than written.
            if (b.OldValue == null || b.OldValueKind == null)
                Reg.Delete(hive, path, name);                                  // the value didn't exist before
            else
            {
                // Throws on an unknown kind name, which aborts the remaining restores and leaves
                // the backups in place.
                var kind = Enum.Parse<RegistryValueKind>(b.OldValueKind);
                Reg.Write(hive, path, name, Reg.Deserialize(b.OldValue, kind), kind);
            }
        }
    }
}
