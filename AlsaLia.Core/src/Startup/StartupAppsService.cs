using System.Buffers.Binary;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Tweaks;
using static AlsaLia.Core.Abstractions.StartupSource;

namespace AlsaLia.Core.Startup;

/// <summary>
/// Lists the apps that start with Windows and turns them on or off through Explorer's
/// StartupApproved values, the same switch Task Manager uses. Nothing is deleted, and the value
/// before the first change is kept in the backup store for the Undo Center.
/// </summary>
public sealed partial class StartupAppsService(IBackupStore backups) : IStartupAppsService
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Run32Key = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";
    private const string ApprovedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

    /// <summary>Makes "back up on the first change" and the write one step per entry.</summary>
    private readonly object _gate = new();

    public Task<IReadOnlyList<StartupEntry>> GetEntriesAsync(CancellationToken ct = default) =>
        Task.Run<IReadOnlyList<StartupEntry>>(() =>
        {
            var found = new List<StartupEntry>();
            AddRunKey(found, HkcuRun, RegistryHive.CurrentUser, RunKey);
            AddRunKey(found, HklmRun, RegistryHive.LocalMachine, RunKey);
            AddRunKey(found, HklmRunWow6432, RegistryHive.LocalMachine, Run32Key);
            ct.ThrowIfCancellationRequested();
            AddFolder(found, UserStartupFolder, Environment.GetFolderPath(Environment.SpecialFolder.Startup));
            AddFolder(found, CommonStartupFolder, Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));
            found.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            return found;
        }, ct);

    public Task<TweakResult> EnableAsync(StartupEntry entry, CancellationToken ct = default) => SetAsync(entry, true);

    public Task<TweakResult> DisableAsync(StartupEntry entry, CancellationToken ct = default) => SetAsync(entry, false);

    public Task<TweakResult> RestoreOriginalAsync(StartupEntry entry, CancellationToken ct = default) =>
        RestoreOriginalAsync(entry.Id, ct);

    public Task<TweakResult> RestoreOriginalAsync(string entryId, CancellationToken ct = default) =>
        Task.Run(() =>
        {
            if (!entryId.StartsWith("startup.", StringComparison.OrdinalIgnoreCase))
                return TweakResult.Fail("Not a startup entry");
            // The source is the id's middle part; the name (everything after it) is not needed,
            // since the backup's target names the value.
            var parts = entryId.Split('.', 3);
            if (parts.Length < 3 || parts[2].Length == 0 ||
                !Enum.TryParse<StartupSource>(parts[1], out var source) || !Enum.IsDefined(source))
                return TweakResult.Fail("Unknown startup entry");
            try
            {
                lock (_gate)
                {
                    var saved = backups.GetFor(entryId);
                    if (saved.Count == 0) return TweakResult.Fail("Nothing to undo");
                    if (Refusal(source) is { } refused) return refused;
                    // A null old value means the entry had no StartupApproved value, so it is deleted.
                    RegistryTweak.RestoreRegistryBackups(saved, _ => true);
                    backups.Remove(entryId);
                }
                return TweakResult.Ok("Restored");
            }
            catch (Exception ex) { return Errors.ToResult(ex); }
        }, CancellationToken.None); // keep the backup and the registry consistent once started

    /// <summary>
    /// How carefully an entry must be handled, judged by its name and command; the first matching
    /// rule wins, so Windows' own security tray is Blocked before any Warn rule is tried.
    /// </summary>
    internal static (StartupProtection Level, string? Reason) Protection(string name, string command)
    {
        var text = name + " " + command;
        foreach (var (rule, level, reason) in Rules)
            if (rule.IsMatch(text)) return (level, reason);
        return (StartupProtection.None, null);
    }

    private static readonly (Regex Rule, StartupProtection Level, string Reason)[] Rules =
    [
        (WindowsSecurityRx(), StartupProtection.Blocked, "This entry belongs to security software and can't be disabled by AlsaLia."),
        (VanguardRx(), StartupProtection.Warn, "Riot Vanguard: VALORANT and League may refuse to start without it."),
        (FaceitRx(), StartupProtection.Warn, "FACEIT anti-cheat: FACEIT matches need it running."),
        (RealtekRx(), StartupProtection.Warn, "Realtek audio: sound controls or jack detection may stop working."),
        (AudioEnhancementRx(), StartupProtection.Warn, "Audio enhancement: your sound may change without it."),
        (TouchpadRx(), StartupProtection.Warn, "Touchpad driver: gestures and touchpad settings may stop working."),
        (OneDriveRx(), StartupProtection.Warn, "OneDrive: your files stop syncing until you open it manually."),
        (IntelStorageRx(), StartupProtection.Warn, "Intel storage driver tray: you may miss RAID/drive health warnings."),
        (BluetoothRx(), StartupProtection.Warn, "Bluetooth: some Bluetooth devices may not reconnect automatically."),
        (SecuritySoftwareRx(), StartupProtection.Warn, "Security software: disabling it at startup can leave your PC unprotected."),
    ];

    [GeneratedRegex(@"SecurityHealth|MSASCui|Windows Defender", RegexOptions.IgnoreCase)]
    private static partial Regex WindowsSecurityRx();

    [GeneratedRegex(@"vgtray|Riot Vanguard", RegexOptions.IgnoreCase)]
    private static partial Regex VanguardRx();

    [GeneratedRegex(@"FACEIT", RegexOptions.IgnoreCase)]
    private static partial Regex FaceitRx();

    [GeneratedRegex(@"RtkAud|RtkNGUI|RAVCpl|RAVBg|RtHDV|Realtek.*Audio", RegexOptions.IgnoreCase)]
    private static partial Regex RealtekRx();

    [GeneratedRegex(@"Nahimic|Dolby|\bDTS\b|MaxxAudio|WavesSys|WavesSvc|Sonic ?Studio|SmartAudio", RegexOptions.IgnoreCase)]
    private static partial Regex AudioEnhancementRx();

    [GeneratedRegex(@"Touchpad|SynTP|Synaptics|ETDCtrl|\bELAN\b|Apoint|ApMsgFwd", RegexOptions.IgnoreCase)]
    private static partial Regex TouchpadRx();

    [GeneratedRegex(@"OneDrive", RegexOptions.IgnoreCase)]
    private static partial Regex OneDriveRx();

    [GeneratedRegex(@"IAStorIcon|Rapid Storage", RegexOptions.IgnoreCase)]
    private static partial Regex IntelStorageRx();

    [GeneratedRegex(@"Bluetooth|BTTray", RegexOptions.IgnoreCase)]
    private static partial Regex BluetoothRx();

    [GeneratedRegex(@"\b(Avast|avgui|Avira|Bitdefender|ESET|egui|Kaspersky|avpui|McAfee|Norton|Malwarebytes|mbamtray|Sophos|Trend ?Micro|Webroot|WRSA|F-Secure|Comodo|Emsisoft|ZoneAlarm)\b", RegexOptions.IgnoreCase)]
    private static partial Regex SecuritySoftwareRx();

    private Task<TweakResult> SetAsync(StartupEntry entry, bool enable) =>
        Task.Run(() =>
        {
            try
            {
                if (Refusal(entry.Source) is { } refused) return refused;
                // Blocked only stops turning an entry off; turning it back on always goes through.
                if (!enable && entry.Protection == StartupProtection.Blocked) return TweakResult.Fail(entry.ProtectionReason!);
                if (Approved(entry.Source, ValueName(entry)) is not (var hive, var path, var name))
                    return TweakResult.Fail("Unknown startup entry");
                lock (_gate)
                {
                    // Only the first change is backed up, so undo after several toggles returns to
                    // the state before the first one.
                    if (!backups.HasBackup(entry.Id))
                    {
                        var (old, _) = Reg.Read(hive, path, name);
                        backups.Add(new BackupEntry(entry.Id, RegistryTweak.BackupKind, Reg.Target(hive, path, name),
                            old is byte[] bytes ? Reg.Serialize(bytes, RegistryValueKind.Binary) : null,
                            "Binary", DateTimeOffset.Now));
                    }
                    Reg.Write(hive, path, name, ApprovedValue(enable), RegistryValueKind.Binary);
                }
                return TweakResult.Ok(enable ? "Enabled" : "Disabled");
            }
            catch (Exception ex) { return Errors.ToResult(ex); }
        }, CancellationToken.None); // run to completion once started - never leave a backup without its change

    /// <summary>
    /// Per-user entries live in the signed-in account's profile; elevated as another account they
    /// would be read and written in the wrong one.
    /// </summary>
    private static TweakResult? Refusal(StartupSource source) =>
        UserContext.ElevatedAsDifferentUser != null && IsPerUser(source)
            ? TweakResult.Fail("AlsaLia is running with another account's admin rights, so your per-user startup apps can't be changed.")
            : null;

    private static bool IsPerUser(StartupSource source) => source is HkcuRun or UserStartupFolder;

    /// <summary>The StartupApproved value Explorer reads for an entry; null for a source not listed here.</summary>
    private static (RegistryHive Hive, string Path, string Name)? Approved(StartupSource source, string valueName) => source switch
    {
        HkcuRun => (RegistryHive.CurrentUser, ApprovedKey + "Run", valueName),
        HklmRun => (RegistryHive.LocalMachine, ApprovedKey + "Run", valueName),
        HklmRunWow6432 => (RegistryHive.LocalMachine, ApprovedKey + "Run32", valueName),
        UserStartupFolder => (RegistryHive.CurrentUser, ApprovedKey + "StartupFolder", valueName),
        CommonStartupFolder => (RegistryHive.LocalMachine, ApprovedKey + "StartupFolder", valueName),
        _ => null,
    };

    /// <summary>A Run entry's value is named as the entry; a Startup folder's by the file name, extension included.</summary>
    private static string ValueName(StartupEntry entry) =>
        entry.Source is UserStartupFolder or CommonStartupFolder ? Path.GetFileName(entry.Command) : entry.Name;

    /// <summary>
    /// Task Manager's format: 02 for on; 03 for off, followed by the FILETIME it was turned off.
    /// </summary>
    private static byte[] ApprovedValue(bool enable)
    {
        var value = new byte[12];
        value[0] = enable ? (byte)2 : (byte)3;
        if (!enable) BinaryPrimitives.WriteInt64LittleEndian(value.AsSpan(4), DateTime.UtcNow.ToFileTimeUtc());
        return value;
    }

    /// <summary>No StartupApproved value means on; Explorer treats an odd first byte as off.</summary>
    private static bool IsEnabled((RegistryHive Hive, string Path, string Name) approved)
    {
        var (value, _) = Reg.Read(approved.Hive, approved.Path, approved.Name);
        return value is not byte[] { Length: > 0 } bytes || (bytes[0] & 1) == 0;
    }

    private static void AddRunKey(List<StartupEntry> found, StartupSource source, RegistryHive hive, string path)
    {
        using var root = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
        using var key = root.OpenSubKey(path);
        if (key is null) return;
        foreach (var name in key.GetValueNames())
            // The key's unnamed default value is no startup entry.
            if (name.Length > 0 && key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames) is string command)
                found.Add(NewEntry(source, name, command, name));
    }

    private static void AddFolder(List<StartupEntry> found, StartupSource source, string folder)
    {
        if (folder.Length == 0 || !Directory.Exists(folder)) return;
        foreach (var file in Directory.EnumerateFiles(folder))
        {
            // desktop.ini holds the folder's own look, not an app.
            if (string.Equals(Path.GetFileName(file), "desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
            found.Add(NewEntry(source, Path.GetFileNameWithoutExtension(file), file, Path.GetFileName(file)));
        }
    }

    private static StartupEntry NewEntry(StartupSource source, string name, string command, string valueName)
    {
        var (level, reason) = Protection(name, command);
        return new($"startup.{source}.{name}", name, command, source, IsEnabled(Approved(source, valueName)!.Value),
            RequiresAdmin: !IsPerUser(source), level, reason);
    }
}
