using System.Globalization;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Nvidia;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// Sets one NVIDIA driver setting on the global profile. Revert writes the user's previous value
/// back, or returns the setting to the driver default when there was none.
/// </summary>
public sealed class NvidiaSettingTweak(IBackupStore backups, TweakInfo info, uint settingId, uint value)
    : TweakBase(backups, info)
{
    public const string BackupKind = "nvidia";

    protected override Task<TweakState> DetectCoreAsync(CancellationToken ct) =>
        Task.FromResult(!NvDrs.IsAvailable ? TweakState.NotSupported
            : NvDrs.Read(settingId) == value ? TweakState.Applied : TweakState.NotApplied);

    protected override Task ApplyCoreAsync(CancellationToken ct)
    {
        if (!NvDrs.IsAvailable) throw new NotSupportedException("This setting needs an NVIDIA graphics card with its driver installed.");
        var current = NvDrs.Read(settingId);
        // Already at the desired value means nothing to change and no backup.
        if (current == value) return Task.CompletedTask;
        // Only the first backup is kept; a null value stands for the driver default.
        if (!Backups.HasBackup(Id))
            Backups.Add(NewBackup(BackupKind, $"nvidia|{settingId:X8}", current?.ToString(CultureInfo.InvariantCulture)));
        NvDrs.Write(settingId, value);
        return Task.CompletedTask;
    }

    protected override Task RevertCoreAsync(CancellationToken ct)
    {
        var b = Backups.GetFor(Id).FirstOrDefault(e => e.Kind == BackupKind);
        if (b?.OldValue is { } old) NvDrs.Write(settingId, uint.Parse(old, CultureInfo.InvariantCulture));
        else if (b != null) NvDrs.Delete(settingId);
        Backups.Remove(Id);
        return Task.CompletedTask;
    }
}
