using System.Management;
using Microsoft.Win32;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Infrastructure;

/// <summary>
/// Creates Windows System Restore points. Windows makes at most one a day unless its creation
/// frequency is lifted, so the frequency is set to 0 for the call and put back afterwards.
/// </summary>
public sealed class RestorePointService : IRestorePointService
{
    private const string SystemRestoreKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore";
    private const string FrequencyValue = "SystemRestorePointCreationFrequency";

    private const string RestoreDisabled = "System Restore is turned off on this PC. Turn on protection for drive C: in \"Create a restore point\" to let AlsaLia make a safety snapshot. Your tweaks can still be undone from AlsaLia.";

    /// <summary>The frequency value as it was before a lift; null when it was absent.</summary>
    private sealed record PendingThrottle(int? Previous);

    /// <summary>Written before the frequency is lifted, deleted once it is put back.</summary>
    private readonly string _markerPath = Path.Combine(AlsaLiaServices.DataFolder, "restore-throttle.json");

    public Task<TweakResult> CreateAsync(string description, CancellationToken ct = default) => Task.Run(() =>
    {
        try
        {
            var (old, _) = Reg.Read(RegistryHive.LocalMachine, SystemRestoreKey, FrequencyValue);
            var pending = new PendingThrottle(old as int?);
            JsonFile.WriteAtomic(_markerPath, pending);
            Reg.Write(RegistryHive.LocalMachine, SystemRestoreKey, FrequencyValue, 0, RegistryValueKind.DWord);
            try { return Create(description); }
            finally { PutBack(pending); }
        }
        catch (Exception ex) { return Errors.ToResult(ex); }
    }, ct);

    /// <summary>Puts the creation frequency back if an earlier run lifted it and died before restoring it.</summary>
    public void RecoverPendingThrottle()
    {
        var pending = JsonFile.Read<PendingThrottle?>(_markerPath, () => null);
        if (pending is null) return;
        // A failure keeps the marker, so the next start tries again.
        try { PutBack(pending); } catch { }
    }

    private void PutBack(PendingThrottle pending)
    {
        if (pending.Previous is int previous)
            Reg.Write(RegistryHive.LocalMachine, SystemRestoreKey, FrequencyValue, previous, RegistryValueKind.DWord);
        else
            Reg.Delete(RegistryHive.LocalMachine, SystemRestoreKey, FrequencyValue);
        JsonFile.TryDelete(_markerPath);
    }

    /// <summary>SystemRestore.CreateRestorePoint in root\default; a non-zero code means System Restore refused.</summary>
    private static TweakResult Create(string description)
    {
        using var systemRestore = new ManagementClass(@"\\.\root\default", "SystemRestore", null);
        using var args = systemRestore.GetMethodParameters("CreateRestorePoint");
        args["Description"] = description;
        args["RestorePointType"] = 12u;  // MODIFY_SETTINGS
        args["EventType"] = 100u;        // BEGIN_SYSTEM_CHANGE
        using var result = systemRestore.InvokeMethod("CreateRestorePoint", args, null);
        uint code = Convert.ToUInt32(result["ReturnValue"]);
        return code == 0 ? TweakResult.Ok("Restore point created") : TweakResult.Fail($"{RestoreDisabled} (code 0x{code:X})");
    }
}
