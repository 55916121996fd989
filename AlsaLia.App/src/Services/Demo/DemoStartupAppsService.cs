/*
 * Keeps a fixed, name-sorted list of startup entries in memory and serves it with short random
 * delays. Enable and disable replace an entry's record under a lock. The first change to an entry
 * also records its earlier state in `_original` and adds a matching registry backup to the shared
 * `DemoBackupStore`. `RestoreOriginalAsync` puts back that recorded state and drops both the
 * record and the backup, so an undo only works after at least one enable or disable, and only once
 * per change cycle.
 */
using AlsaLia.Core.Abstractions;
using static AlsaLia.Core.Abstractions.StartupProtection;
using static AlsaLia.Core.Abstractions.StartupSource;

namespace AlsaLia.App.Services.Demo;

internal sealed class DemoStartupAppsService : IStartupAppsService
{
    /// <summary>
    /// Written as the backup's prior value when the entry was off before its first change; entries
    /// that were on get null instead.
    /// </summary>
    private const string Disabled = "03-00-00-00-6B-2A-1F-8C-4E-21-DB-01";

    private readonly DemoBackupStore _backups;
    /// <summary>
    /// The async methods resume after their delays on arbitrary threads, so every read and write of
    /// `_entries` and `_original` happens under this one lock.
    /// </summary>
    private readonly object _lock = new();
    private readonly List<StartupEntry> _entries;
    /// <summary>
    /// Maps an entry id to its `IsEnabled` value before the first change; an id being present means
    /// an undo is pending.
    /// </summary>
    private readonly Dictionary<string, bool> _original = new();

    public DemoStartupAppsService(DemoBackupStore backups)
    {
        _backups = backups;
        _entries = new List<StartupEntry>
        {
            Mk(HklmRunWow6432,  "Adobe Creative Cloud",  @"""C:\Program Files (x86)\Adobe\Adobe Creative Cloud\ACC\Creative Cloud.exe"" --showwindow=false --onOSstartup=true",                false),
            Mk(HkcuRun,         "Discord",               @"C:\Users\DemoUser\AppData\Local\Discord\Update.exe --processStart Discord.exe",                                                          true),
            Mk(HkcuRun,         "EADM",                  @"""C:\Program Files\Electronic Arts\EA Desktop\EA Desktop\EADesktop.exe"" -silent",                                                       false),
            Mk(HkcuRun,         "EpicGamesLauncher",     @"""C:\Program Files (x86)\Epic Games\Launcher\Portal\Binaries\Win64\EpicGamesLauncher.exe"" -silent",                                    true),
            Mk(UserStartupFolder, "Logitech G HUB",        @"C:\Users\DemoUser\AppData\Roaming\Microsoft\Windows\Start Menu\Programs\Startup\Logitech G HUB.lnk",                                     true),
            Mk(HkcuRun,         "OneDrive",              @"""C:\Program Files\Microsoft OneDrive\OneDrive.exe"" /background",                                                                      true),
            Mk(HklmRun,         "RtkAudUService",        @"""C:\Windows\System32\DriverStore\FileRepository\realtekservice.inf_amd64_5d6f0a2b\RtkAudUService64.exe"" -background",                  true),
            Mk(HklmRun,         "Riot Vanguard",         @"""C:\Program Files\Riot Vanguard\vgtray.exe""",                                                                                          true,
                protection: Warn, why: "Riot Vanguard's tray app (VALORANT / League anti-cheat). " +
                    "Turning it off doesn't remove Vanguard, but you may miss its restart prompts and see VAN errors until you reboot."),
            Mk(HkcuRun,         "Spotify",               @"""C:\Users\DemoUser\AppData\Roaming\Spotify\Spotify.exe"" --autostart --minimized",                                                      false),
            Mk(HkcuRun,         "Steam",                 @"""C:\Program Files (x86)\Steam\steam.exe"" -silent",                                                                                    true),
            Mk(HkcuRun,         "Microsoft Teams",       @"""C:\Users\DemoUser\AppData\Local\Microsoft\Teams\Update.exe"" --processStart ""Teams.exe"" --process-start-args ""--system-initiated""", false),
            Mk(HklmRun,         "Windows Security notification icon", @"%windir%\system32\SecurityHealthSystray.exe",                                                                       true,
                protection: Blocked, why: "Part of Windows Security. It shows virus and firewall alerts, so AlsaLia never turns it off."),
        };

        // Sorted case-insensitively by display name under the current culture, so the listed order
        // does not follow the order written above.
        _entries.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
    }

    public async Task<IReadOnlyList<StartupEntry>> GetEntriesAsync(CancellationToken ct = default)
    {
        // A cancelled token throws here, before anything is read.
        await Task.Delay(700, ct);
        // Returns a new list copied under the lock, so callers can't change the stored list or see
        // it mid-update.
        lock (_lock) return _entries.ToList();
    }

    public Task<TweakResult> EnableAsync(StartupEntry entry, CancellationToken ct = default) => SetAsync(entry.Id, true, ct);

    public Task<TweakResult> DisableAsync(StartupEntry entry, CancellationToken ct = default) => SetAsync(entry.Id, false, ct);

    public Task<TweakResult> RestoreOriginalAsync(StartupEntry entry, CancellationToken ct = default) => RestoreOriginalAsync(entry.Id, ct);

    public async Task<TweakResult> RestoreOriginalAsync(string entryId, CancellationToken ct = default)
    {
        // Cancellation during this delay throws before the lock is taken, so nothing is changed.
        await Task.Delay(Random.Shared.Next(350, 700), ct);
        lock (_lock)
        {
            // Restoring the same entry twice fails the second time, because the first restore
            // removed the id.
            if (!_original.TryGetValue(entryId, out var original))
                return TweakResult.Fail("Nothing to undo");

            // If the entry has vanished, the record and the backup are still cleared below.
            var i = _entries.FindIndex(e => e.Id == entryId);
            if (i >= 0)
                _entries[i] = _entries[i] with { IsEnabled = original };

            _original.Remove(entryId);
            // Removes the backup under the same id that `SetAsync` added, keeping the store in
            // step with `_original`.
            _backups.Remove(entryId);

            return TweakResult.Ok("Restored");
        }
    }

    private async Task<TweakResult> SetAsync(string id, bool enabled, CancellationToken ct)
    {
        await Task.Delay(Random.Shared.Next(400, 800), ct);
        lock (_lock)
        {
            // Ids come from `Mk` as `startup.<source>.<name>`, so an entry keeps its id across
            // toggles.
            var i = _entries.FindIndex(e => e.Id == id);
            if (i < 0) return TweakResult.Fail("This startup entry no longer exists.");

            var e = _entries[i];
            // Blocked only stops turning an entry off; enabling it, or any change to a Warn
            // entry, still goes through.
            if (!enabled && e.Protection == Blocked)
                return TweakResult.Fail(e.ProtectionReason ?? "This entry is protected.");

            // Only record the original state the first time.
            if (!_original.ContainsKey(id))
            {
                // Example: an entry that is on gets disabled, so true is stored here. A later
                // enable skips this block. A restore then brings back true, whatever toggles came
                // in between.
                _original[id] = e.IsEnabled;

                // Follows RequiresAdmin from Mk, so HkcuRun and UserStartupFolder map to HKCU and every
                // other source to HKLM.
                var hive = e.RequiresAdmin ? "HKLM" : "HKCU";
                // Both startup-folder sources share one bucket, and only the 32-bit HKLM source
                // gets `Run32`.
                var bucket = e.Source switch
                {
                    UserStartupFolder or CommonStartupFolder => "StartupFolder",
                    HklmRunWow6432 => "Run32",
                    _ => "Run",
                };
                // Example: HklmRunWow6432 "Adobe Creative Cloud" gives
                // HKLM\Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run32\Adobe
                // Creative Cloud.
                var key = $@"{hive}\Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\{bucket}\{e.Name}";

                // The backup's id is the entry id, which `RestoreOriginalAsync` relies on when it
                // removes the backup.
                _backups.Add(new BackupEntry(id, "registry", key,
                    e.IsEnabled ? null : Disabled, // StartupApproved flips the first byte: 02 = on, 03 = off
                    "Binary", DateTimeOffset.Now));
            }

            // Setting an entry to the state it already has still succeeds, and on a first change
            // it still records the original and a backup.
            _entries[i] = e with { IsEnabled = enabled };
            return TweakResult.Ok(enabled ? "Enabled" : "Disabled");
        }
    }

    // Helper, so each entry spends as little vertical space here as possible.
    internal static StartupEntry Mk(StartupSource src, string name, string cmd, bool on,
                                    StartupProtection protection = StartupProtection.None, string? why = null) =>
        new($"startup.{src}.{name}", name, cmd, src, on,
            RequiresAdmin: src is not (HkcuRun or UserStartupFolder), protection, why);
}
