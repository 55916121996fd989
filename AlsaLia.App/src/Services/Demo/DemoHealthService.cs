using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services.Demo;

/// <summary>Simulated System Health data so the Health Check, Dashboard stat bar and the anti-cheat note render without a real OS.</summary>
internal sealed class DemoHealthService : ISystemHealthService
{
    /// <summary>The simulated tweak drift targets one the app knows about, so "Rescan" has a real tweak to (un)apply.</summary>
    private const string DriftedTweakId = "gaming.mouse-accel";

    private readonly ITweakRegistry _tweaks;
    private readonly object _lock = new();
    /// <summary>
    /// Starting values for the simulated CPU and GPU load in percent, RAM in GB and GPU temperature
    /// in °C, before the first sample moves them.
    /// </summary>
    private double _cpu = 18;
    private double _gpu = 35;
    private double _ram = 11.2;
    private double _gpuTemp = 54;
    private double _phase;
    private bool _driftResolved;

    public DemoHealthService(ITweakRegistry tweaks) { _tweaks = tweaks; }

    public async Task<AntiCheatReadiness> CheckReadinessAsync(CancellationToken ct = default)
    {
        await Task.Delay(Random.Shared.Next(350, 700), ct);
        return new AntiCheatReadiness(ReadinessState.Yes, ReadinessState.No, ReadinessState.Yes, ReadinessState.Yes,
            false, false,
            "Secure Boot is off, so Riot Vanguard (Valorant) and FACEIT may refuse to start.");
    }

    // Gentle sine drift per metric, so the dashboard reads like a live system without looking frantic.
    public Task<LiveStats> SampleAsync(CancellationToken ct = default)
    {
        lock (_lock)
        {
            // Each sample moves the phase 0.18 radians, so one full wave takes about 35 samples.
            _phase += 0.18;
            double wave = (Math.Sin(_phase) + 1) / 2; // 0..1
            // Targets swing between a low and a high value, for example CPU between 12 and 50
            // percent.
            _cpu = Walk(_cpu, 12 + wave * 38, noise: 7, min: 2, max: 98);
            _gpu = Walk(_gpu, 20 + wave * 72, noise: 9, min: 1, max: 100);
            _ram = Walk(_ram, 10.6 + wave * 2.8, noise: 0.25, min: 8, max: 30);
            _gpuTemp = Walk(_gpuTemp, 48 + wave * 24, noise: 1.2, min: 35, max: 90);
            return Task.FromResult(new LiveStats(
                CpuLoadPercent: _cpu, RamUsedGb: _ram, RamTotalGb: 31.9,
                GpuLoadPercent: _gpu, GpuTempC: Math.Round(_gpuTemp), GpuVramUsedGb: null, CpuTempC: Math.Round(40 + _cpu * 0.4)));
        }
    }

    private static double Walk(double current, double target, double noise, double min, double max)
        => Math.Clamp(current + (target - current) * 0.35 + (Random.Shared.NextDouble() - 0.5) * noise, min, max);

    public async Task<DriverStatus?> CheckGpuDriverAsync(CancellationToken ct = default)
    {
        await Task.Delay(Random.Shared.Next(250, 500), ct);
        var released = DateTime.Today.AddDays(-120);
        return new DriverStatus(
            Vendor: "NVIDIA", GpuName: "NVIDIA GeForce RTX 4070", InstalledVersion: "566.14",
            DriverDate: released, AgeDays: 120,
            LikelyOutdated: true, LatestVersion: "572.16", DownloadUrl: "https://www.nvidia.com/en-us/drivers/",
            CheckedOnline: true, LatestReleaseDate: DateTime.Today.AddDays(-9));
    }

    public async Task<IReadOnlyList<TweakDrift>> DetectDriftAsync(CancellationToken ct = default)
    {
        await Task.Delay(Random.Shared.Next(200, 450), ct);
        // The drifted tweak stays reported until it has been applied again.
        var tweak = _tweaks.Get(DriftedTweakId);
        if (tweak is null) return Array.Empty<TweakDrift>();
        // Once the tweak is found applied, the flag stays set, so reverting the tweak later does
        // not bring the drift back.
        if (!_driftResolved && await tweak.DetectAsync(ct) == TweakState.Applied)
            _driftResolved = true;

        return _driftResolved ? Array.Empty<TweakDrift>() : new[] { new TweakDrift(tweak.Id, tweak.Name) };
    }
}
