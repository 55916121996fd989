/*
 * Builds and holds the set of core services a UI app uses. CreateDefault prepares the shared data
 * folder, runs restore-point recovery, records whether the process runs elevated as a different
 * interactive user, and then wires the services together. One BackupStore and one TweakRegistry
 * are shared by the services that take them. Required properties must be set by any object
 * initializer, while nullable ones may be left null.
 */
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Benchmark;
using AlsaLia.Core.Bios;
using AlsaLia.Core.Cleanup;
using AlsaLia.Core.Debloat;
using AlsaLia.Core.Games;
using AlsaLia.Core.Health;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Licensing;
using AlsaLia.Core.Network;
using AlsaLia.Core.Scanning;
using AlsaLia.Core.Startup;
using AlsaLia.Core.Tweaks;

namespace AlsaLia.Core;

/// <summary>Aggregates core services for a UI app.</summary>
public sealed class AlsaLiaServices
{
    /// <summary>
    /// The compiler rejects any initializer that omits one of these required members.
    /// </summary>
    public required ITweakRegistry Tweaks { get; init; }
    public required IBackupStore Backups { get; init; }
    public required IRestorePointService RestorePoints { get; init; }
    public required ISystemScanner Scanner { get; init; }
    public required IBenchmarkService Benchmark { get; init; }
    public required ICleanupService Cleanup { get; init; }
    public required ILicenseService License { get; init; }
    /// <summary>
    /// Optional services stay null unless an initializer supplies them, so callers must check them
    /// before use.
    /// </summary>
    public IStartupAppsService? StartupApps { get; init; }
    /// <summary>Set when running elevated as a different interactive user (shell vs cleanup path).</summary>
    public string? ElevatedAsDifferentUser { get; init; }
    public IGameProfileService? GameProfiles { get; init; }
    public IGamePresetCatalog? GamePresets { get; init; }
    public IInGameBenchmarkService? InGameBenchmark { get; init; }
    public ISystemHealthService? Health { get; init; }
    public INetworkTester? Network { get; init; }
    public IDebloatService? Debloat { get; init; }
    public IBiosService? Bios { get; init; }

    /// <summary>Data folder under C:\ProgramData\AlsaLia (shared across all users).</summary>
    public static string DataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlsaLia");

    /// <summary>Creates services with default DataFolder-backed stores.</summary>
    public static AlsaLiaServices CreateDefault()
    {
        // Runs before any service that receives DataFolder, such as LicenseService and
        // DebloatService, is constructed.
        SecureDataFolder.Ensure(DataFolder);
        RestorePointService restorePoints = new();
        restorePoints.RecoverPendingThrottle();
        string? elevatedAs = UserContext.DetectDifferentInteractiveUser();
        // The value is stored in static UserContext and also on the returned instance, so code
        // without this object can still read it.
        UserContext.ElevatedAsDifferentUser = elevatedAs;
        // This single instance is passed to tweaks, startups, health and game profiles, so all of
        // them use the same backup store.
        BackupStore backups = new();
        TweakRegistry tweaks = new(backups);
        StartupAppsService startups = new(backups);
        // Created ahead of the initializer because BiosService takes this same instance, which is
        // also exposed as Health.
        SystemHealthService health = new(backups, tweaks);
        return new AlsaLiaServices
        {
            Tweaks = tweaks,
            Backups = backups,
            RestorePoints = restorePoints,
            Scanner = new SystemScanner(tweaks, startups),
            Benchmark = new BenchmarkService(),
            Cleanup = new CleanupService(),
            License = new LicenseService(DataFolder),
            StartupApps = startups,
            ElevatedAsDifferentUser = elevatedAs,
            GameProfiles = new GameProfileService(backups, tweaks),
            GamePresets = new GamePresetCatalog(),
            InGameBenchmark = new PresentMonService(),
            Health = health,
            Bios = new BiosService(health),
            Network = new NetworkTester(),
            Debloat = new DebloatService(DataFolder),
        };
    }
}
