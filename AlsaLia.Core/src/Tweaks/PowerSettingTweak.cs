using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Native;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// A tweak on one AC power setting of the active power plan, read via PowrProf and written via
/// powercfg. The plan and the setting are identified by their GUIDs, not by their localized names.
/// </summary>
public sealed class PowerSettingTweak : TweakBase
{
    private readonly Guid _subgroup;
    private readonly Guid _setting;
    private readonly uint _value;

    public PowerSettingTweak(IBackupStore backups, TweakInfo info, Guid subgroup, Guid setting, uint value)
        : base(backups, info)
    {
        _subgroup = subgroup;
        _setting = setting;
        _value = value;
    }

    protected override Task<TweakState> DetectCoreAsync(CancellationToken ct)
    {
        var current = PowrProf.ReadAcValue(PowrProf.GetActiveScheme(), _subgroup, _setting);
        if (current == null) return Task.FromResult(TweakState.NotSupported);
        return Task.FromResult(current.Value == _value ? TweakState.Applied : TweakState.NotApplied);
    }

    protected override async Task ApplyCoreAsync(CancellationToken ct)
    {
        var scheme = PowrProf.GetActiveScheme();
        var current = PowrProf.ReadAcValue(scheme, _subgroup, _setting)
                      ?? throw new NotSupportedException("This power setting is not available on this PC.");
        // Already at the desired value means nothing to change and no backup; Revert then has
        // nothing to restore for this plan.
        if (current == _value) return;

        // Back up the original per scheme — a separate entry for each power plan, so the plan the
        // user had active (their Balanced, say) is preserved and not just the one we switched to.
        var target = $"{scheme:D}/{_subgroup:D}/{_setting:D}";
        // Only the first backup per plan is kept, so re-applying never records our own value as
        // the original.
        if (!Backups.GetFor(Id).Any(b => b.Target == target))
            Backups.Add(NewBackup("powersetting", target, current.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        await Powercfg.SetAcValueAsync(scheme, _subgroup, _setting, _value, ct).ConfigureAwait(false);
        // Re-activating the scheme makes powercfg's written value take effect on the plan already
        // in use.
        await Powercfg.SetActiveAsync(scheme, ct).ConfigureAwait(false);
    }

    protected override async Task RevertCoreAsync(CancellationToken ct)
    {
        var active = PowrProf.GetActiveScheme();
        var schemes = PowrProf.EnumerateSchemes();
        // Entries whose kind, target shape, GUIDs or value don't parse are skipped rather than
        // failing the whole revert.
        foreach (var b in Backups.GetFor(Id))
        {
            var parts = b.Target.Split('/');
            if (b.Kind != "powersetting" || parts.Length != 3 || b.OldValue == null) continue;
            if (!Guid.TryParse(parts[0], out var scheme) || !Guid.TryParse(parts[1], out var sub) || !Guid.TryParse(parts[2], out var set)) continue;
            if (sub != _subgroup || set != _setting) continue;                     // a different tweak's backup
            // A plan deleted since the backup is skipped; writing to a missing scheme would fail.
            if (!uint.TryParse(b.OldValue, System.Globalization.NumberStyles.None,
                    System.Globalization.CultureInfo.InvariantCulture, out var old) || !schemes.Contains(scheme)) continue;

            await Powercfg.SetAcValueAsync(scheme, _subgroup, _setting, old, ct).ConfigureAwait(false);
            // Only the currently active plan needs re-activating; other plans pick the value up
            // when chosen.
            if (scheme == active) await Powercfg.SetActiveAsync(scheme, ct).ConfigureAwait(false);
        }
        // All of this tweak's backups are dropped, including skipped ones, once the loop finishes.
        Backups.Remove(Id);
    }
}
