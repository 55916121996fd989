/*
 * Builds an AlsaLiaServices made of demo implementations and wires shared instances between them,
 * mixed with real curated game presets.
 */
using AlsaLia.Core;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Games;

namespace AlsaLia.App.Services.Demo;

/// <summary>Demo (mock) tweaks and services so the whole GUI is clickable without changing the real system.</summary>
public static class DemoServices
{
    public static AlsaLiaServices Create()
    {
        // The startup-apps service and the tweak registry share this store, which is also exposed
        // as Backups.
        var backups = new DemoBackupStore();
        var licenses = new DemoLicenseService();
        // The scanner, benchmark and health services all get this same registry instance, so they
        // see the same tweak states.
        var tweaks = new DemoTweakRegistry(backups);

        return new AlsaLiaServices
        {
            Tweaks = tweaks,
            Backups = backups,
            RestorePoints = new DemoRestorePointService(),
            Scanner = new DemoScanner(tweaks),
            Benchmark = new DemoBenchmarkService(tweaks),
            Cleanup = new DemoCleanupService(),
            License = licenses,
            StartupApps = new DemoStartupAppsService(backups),
            GameProfiles = new DemoGameProfileService(),
            GamePresets = new GamePresetCatalog(),   // real curated data
            InGameBenchmark = new DemoInGameBenchmarkService(),
            Health = new DemoHealthService(tweaks),
            Network = new DemoNetworkTester(),
            Debloat = new DemoDebloatService(),
            Bios = new DemoBiosService(),
        };
    }
}
