/*
 * Simulated versions of the app's tweak registry, restore-point, scanner, benchmark, cleanup and
 * license services, built around one DemoTweakRegistry whose applied state feeds the others.
 * DemoScanner and DemoBenchmarkService both read that registry. Applying tweaks therefore removes
 * scan findings, raises the health score and shifts the synthetic frame times toward faster,
 * steadier values. Most async operations wait on Task.Delay with the caller's token, so cancelling
 * mid-wait throws instead of returning. The cleanup and license services keep in-memory state
 * between calls, so later reads reflect earlier actions.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.Services.Demo;

// ---------------------------------------------------------------------------
// These demo services let the whole UI be reviewed on any dev machine.
// Everything here is simulated; nothing on the system is changed.
// ---------------------------------------------------------------------------

internal sealed class DemoTweakRegistry : ITweakRegistry
{
    /// <summary>
    /// Builds the fixed catalogue once, and every DemoTweak receives the same DemoBackupStore
    /// instance. The order of entries here is the order All exposes.
    /// </summary>
    public DemoTweakRegistry(DemoBackupStore b)
    {
        All = new ITweak[]
        {
            new DemoTweak(b, "power.high-performance", "Ultimate Performance power plan",
                "Switches to a power plan that keeps CPU cores out of deep sleep so frames are delivered more consistently.",
                "Small–medium, mostly 1% lows", TweakCategory.Power, RiskLevel.Safe, false, false, false,
                ("powerplan", "Active scheme", "381b4222-f694-41f0-9685-ff5bb260df2e")),
            new DemoTweak(b, "power.usb-suspend", "Disable USB selective suspend",
                "Stops Windows from powering down USB ports, avoiding mouse/headset micro-stutters.",
                "Small, input consistency", TweakCategory.Power, RiskLevel.Safe, false, false, false,
                ("powerplan", "USB selective suspend (AC)", "1")),
            new DemoTweak(b, "power.core-parking", "Disable CPU core parking",
                "Keeps all CPU cores available instead of parking idle ones, reducing wake-up latency spikes.",
                "Small, 1% lows on some CPUs", TweakCategory.Power, RiskLevel.Advanced, true, false, false,
                ("powerplan", "Processor performance core parking min cores", "10")),
            new DemoTweak(b, "gaming.game-mode", "Enable Windows Game Mode",
                "Lets Windows prioritize the game and pause background updates while you play.",
                "Small, fewer background spikes", TweakCategory.Gaming, RiskLevel.Safe, false, false, true,
                ("registry", @"HKCU\Software\Microsoft\GameBar\AutoGameModeEnabled", "1")),
            new DemoTweak(b, "gaming.gamedvr", "Turn off background game recording",
                "Disables Xbox Game Bar background capture, which constantly encodes video in the background.",
                "Small–medium on older GPUs", TweakCategory.Gaming, RiskLevel.Safe, false, false, false,
                ("registry", @"HKCU\System\GameConfigStore\GameDVR_Enabled", "1"),
                ("registry", @"HKCU\Software\Microsoft\Windows\CurrentVersion\GameDVR\AppCaptureEnabled", "1")),
            new DemoTweak(b, "gaming.mouse-accel", "Disable mouse acceleration",
                "Turns off 'Enhance pointer precision' so aim is 1:1 with your hand movement.",
                "Aim consistency", TweakCategory.Gaming, RiskLevel.Safe, false, false, false,
                ("registry", @"HKCU\Control Panel\Mouse\MouseSpeed", "1")),
            new DemoTweak(b, "graphics.hags", "Hardware-accelerated GPU scheduling",
                "Lets the GPU manage its own memory scheduling, which can lower latency on modern GPUs.",
                "Small, latency", TweakCategory.Graphics, RiskLevel.Advanced, false, reboot: true, false,
                ("registry", @"HKLM\SYSTEM\CurrentControlSet\Control\GraphicsDrivers\HwSchMode", "1")),
            new DemoTweak(b, "graphics.mpo", "Fullscreen optimizations off (per game)",
                "Disables fullscreen optimizations for detected games, which helps some titles with stutter.",
                "Varies by game", TweakCategory.Graphics, RiskLevel.Advanced, true, false, false,
                ("registry", @"HKCU\System\GameConfigStore\GameDVR_FSEBehaviorMode", null)),
            new DemoTweak(b, "graphics.refresh", "Use max refresh rate",
                "Sets your monitor to its highest supported refresh rate (Windows often defaults to 60 Hz).",
                "Large, smoothness", TweakCategory.Graphics, RiskLevel.Safe, false, false, false,
                ("display", "Primary display refresh rate", "60")),
            new DemoTweak(b, "boot.launchers", "Delay game launchers at startup",
                "Stops Steam, Epic and similar launchers from auto-starting with Windows.",
                "Faster boot, more free RAM", TweakCategory.Startup, RiskLevel.Safe, false, false, false,
                ("startup", @"Run\EpicGamesLauncher", @"""C:\Program Files (x86)\Epic Games\Launcher\Portal\Binaries\Win64\EpicGamesLauncher.exe"" -silent")),
            new DemoTweak(b, "network.nagle", "Disable Nagle's algorithm",
                "Sends small network packets immediately instead of batching them, lowering latency in some online games.",
                "Small, online games only", TweakCategory.Network, RiskLevel.Advanced, true, true, false,
                ("registry", @"HKLM\SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\{…}\TcpAckFrequency", null)),
            new DemoTweak(b, "network.throttling", "Disable network throttling",
                "Removes the multimedia network throttling index so game traffic isn't rate-limited.",
                "Small", TweakCategory.Network, RiskLevel.Advanced, false, false, false,
                ("registry", @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile\NetworkThrottlingIndex", "10")),
            new DemoTweak(b, "privacy.telemetry", "Reduce background telemetry",
                "Lowers diagnostic data to the minimum, which trims a little background CPU and disk activity.",
                "Tiny, background noise", TweakCategory.Privacy, RiskLevel.Safe, false, false, false,
                ("registry", @"HKLM\SOFTWARE\Policies\Microsoft\Windows\DataCollection\AllowTelemetry", null)),
            new DemoTweak(b, "privacy.bg-apps", "Disable background apps",
                "Prevents Store apps from running in the background when you are not using them.",
                "Small, more free RAM", TweakCategory.Privacy, RiskLevel.Advanced, true, false, false,
                ("registry", @"HKCU\Software\Microsoft\Windows\CurrentVersion\BackgroundAccessApplications\GlobalUserDisabled", "0")),
        };
    }

    public IReadOnlyList<ITweak> All { get; }
    /// <summary>
    /// Linear search that returns the first tweak whose Id matches exactly (ordinal,
    /// case-sensitive), or null for an unknown id.
    /// </summary>
    public ITweak? Get(string id) => All.FirstOrDefault(t => t.Id == id);
    /// <summary>
    /// Unknown ids, and any tweak that is not a DemoTweak, count as not applied rather than
    /// throwing; the scanner's four checks depend on this.
    /// </summary>
    public bool IsApplied(string id) => Get(id) is DemoTweak d && d.IsApplied;
    /// <summary>
    /// Recomputed on every read; the benchmark caps this count at 8 when scaling its frame-time
    /// model.
    /// </summary>
    public int AppliedCount => All.OfType<DemoTweak>().Count(t => t.IsApplied);
}

internal sealed class DemoRestorePointService : IRestorePointService
{
    /// <summary>
    /// Waits to imitate the time a real restore point takes; a cancelled token ends the wait with
    /// an exception, so no result is returned.
    /// </summary>
    public async Task<TweakResult> CreateAsync(string description, CancellationToken ct = default)
    {
        await Task.Delay(1400, ct);
        return TweakResult.Ok("\"" + description + "\" (demo – no real restore point was created)");
    }
}

internal sealed class DemoScanner : ISystemScanner
{
    private readonly DemoTweakRegistry _tweaks;
    public DemoScanner(DemoTweakRegistry tweaks) => _tweaks = tweaks;

    /// <summary>
    /// Plays through seven fake stages, then builds a report whose hardware values and findings
    /// depend on which of four tweaks are applied in the shared registry.
    /// </summary>
    public async Task<ScanReport> ScanAsync(IProgress<ScanProgress>? progress = null, CancellationToken ct = default)
    {
        string[] steps = { "Reading CPU and memory…", "Querying GPU and driver…", "Checking display modes…",
                           "Inspecting power plan…", "Checking game settings…", "Looking at startup apps…", "Calculating health score…" };
        for (int i = 0; i < steps.Length; i++)
        {
            // Progress is reported at the start of each step, so values run 0, 14.3, 28.6 … 85.7
            // across the seven steps, and the explicit 100 below completes the bar.
            progress?.Report(new ScanProgress(i * 100.0 / steps.Length, steps[i]));
            // Random.Next excludes its upper bound, so each step waits 380–649 ms and the whole
            // scan takes roughly 2.7 to 4.5 seconds.
            await Task.Delay(Random.Shared.Next(380, 650), ct);
        }
        progress?.Report(new ScanProgress(100, "Done"));

        // Each flag both changes the reported hardware values and decides whether its matching
        // finding is added, keeping the report consistent with the tweak state.
        bool refreshApplied = _tweaks.IsApplied("graphics.refresh");
        bool powerApplied = _tweaks.IsApplied("power.high-performance");
        bool dvrApplied = _tweaks.IsApplied("gaming.gamedvr");
        bool launchersApplied = _tweaks.IsApplied("boot.launchers");

        var hw = new HardwareInfo(
            CpuName: "AMD Ryzen 7 7800X3D 8-Core Processor", CpuCores: 8, CpuThreads: 16,
            GpuName: "NVIDIA GeForce RTX 4070 SUPER", GpuDriverVersion: "560.94",
            GpuDriverDate: DateTime.Today.AddDays(-212),
            RamGb: 32, RamSpeedMhz: 4800, RamRatedSpeedMhz: 6000,
            OsName: "Windows 11 Pro", OsBuild: "26100.2605",
            CurrentRefreshHz: refreshApplied ? 165 : 60, MaxRefreshHz: 165,
            Resolution: "2560 × 1440", PowerPlanName: powerApplied ? "Ultimate Performance" : "Balanced");

        var findings = new List<ScanFinding>();
        if (!refreshApplied)
        {
            findings.Add(new ScanFinding("display.refresh", "Monitor runs at 60 Hz but supports 165 Hz",
                "You are seeing less than half of the frames your monitor can show. This is the single biggest smoothness win.",
                FindingSeverity.Critical, 18, "graphics.refresh"));
        }
        // The RAM and driver findings are added on every scan because no tweak here clears them,
        // so their penalties of 10 and 6 always apply.
        findings.Add(new ScanFinding("ram.xmp", $"RAM runs at {hw.RamSpeedMhz} MHz, rated for {hw.RamRatedSpeedMhz} MHz",
            "XMP/EXPO is disabled in your BIOS. Enabling it can raise 1% lows noticeably in CPU-bound games.",
            FindingSeverity.Warning, 10, GuideUrl: "https://www.intel.com/content/www/us/en/gaming/extreme-memory-profile-xmp.html"));
        findings.Add(new ScanFinding("gpu.driver", "GPU driver is 7 months old",
            "Newer drivers often include game-specific fixes and performance improvements.",
            FindingSeverity.Warning, 6, GuideUrl: "https://www.nvidia.com/Download/index.aspx"));
        if (!powerApplied)
        {
            findings.Add(new ScanFinding("power.plan", "Balanced power plan is active",
                "The CPU spends time in deep idle states, which can cause frame-time spikes.",
                FindingSeverity.Warning, 7, "power.high-performance"));
        }
        if (!dvrApplied)
        {
            findings.Add(new ScanFinding("gaming.dvr", "Background game recording is on",
                "Xbox Game Bar is recording in the background and using GPU encoder time.",
                FindingSeverity.Info, 4, "gaming.gamedvr"));
        }
        if (!launchersApplied)
        {
            findings.Add(new ScanFinding("startup.count", "11 apps start with Windows",
                "Several game launchers and updaters start automatically and stay resident.",
                FindingSeverity.Info, 3, "boot.launchers"));
        }
        // A Good finding carries a zero penalty, so it is listed without lowering the score.
        findings.Add(new ScanFinding("security.vbs", "Memory Integrity is on – that's fine",
            "AlsaLia never disables Memory Integrity/VBS. It is required by several anti-cheat systems.",
            FindingSeverity.Good, 0));

        // Score is 100 minus the summed penalties, clamped to 0–100. With no tweaks applied the
        // penalties are 18+10+6+7+4+3+0 = 48, giving 52; with all four applied only 10+6 remain,
        // giving 84.
        int score = Math.Clamp(100 - findings.Sum(f => f.ScorePenalty), 0, 100);
        return new ScanReport(hw, findings, score, DateTimeOffset.Now);
    }
}

internal sealed class DemoBenchmarkService : IBenchmarkService
{
    private readonly DemoTweakRegistry _tweaks;
    /// <summary>
    /// Results are kept in memory only, in the order Save was called. RunAsync never adds to this
    /// list itself, so a caller must Save a run for it to appear.
    /// </summary>
    private readonly List<BenchmarkResult> _history = new();

    public DemoBenchmarkService(DemoTweakRegistry tweaks) => _tweaks = tweaks;

    /// <summary>
    /// Returns a fresh copy on each read, so callers cannot change the stored history, and a later
    /// Save does not alter a list already handed out.
    /// </summary>
    public IReadOnlyList<BenchmarkResult> History => _history.ToList();

    public void Save(BenchmarkResult result) => _history.Add(result);

    public async Task<BenchmarkResult> RunAsync(string label, TimeSpan duration,
        IProgress<BenchmarkSample>? live = null, CancellationToken ct = default)
    {
        // The demo synthesizes a realistic frame-time stream.  Applying tweaks
        // shifts it, so the before/after comparison reflects what was applied.
        int applied = _tweaks.AppliedCount;
        // Model parameters improve linearly with applied tweaks up to 8. With none applied: 6.4 ms
        // base (about 156 FPS), ±0.9 ms jitter and a 3% spike chance. With 8 or more: 5.84 ms
        // (about 171 FPS), ±0.42 ms and 1%.
        double baseFt = 6.4 - Math.Min(applied, 8) * 0.07;
        double jitter = 0.9 - Math.Min(applied, 8) * 0.06;
        double spikeChance = 0.030 - Math.Min(applied, 8) * 0.0025;

        var rng = new Random();
        var frames = new List<double>(4096);
        var start = DateTime.UtcNow;
        var sampled = new List<double>();
        TimeSpan elapsed = TimeSpan.Zero;

        // Elapsed is measured after each delay, so the final tick can run slightly past duration.
        // The number of ticks depends on real timer timing rather than on duration divided by 33
        // ms.
        while (elapsed < duration)
        {
            ct.ThrowIfCancellationRequested();
            await Task.Delay(33, ct);               // ~30 Hz sample cadence
            elapsed = DateTime.UtcNow - start;

            // One UI tick = ~33 ms worth of frames.
            double accMs = 0, last = baseFt;
            // Frames are generated until their times add up to at least 33 ms; the 2.5 ms floor
            // below guarantees that this loop ends.
            while (accMs < 33)
            {
                // Uniform noise within ±jitter, plus a slow sine drift of ±0.25 ms with a period
                // of about 7.9 s (2π / 0.8).
                double ft = baseFt + (rng.NextDouble() - 0.5) * jitter * 2
                          + Math.Sin(elapsed.TotalSeconds * 0.8) * 0.25;
                // A spike adds 4 to 15 ms, because Random.Next excludes its upper bound.
                if (rng.NextDouble() < spikeChance) ft += rng.Next(4, 16);   // stutter event
                ft = Math.Max(2.5, ft);
                frames.Add(ft);
                accMs += ft;
                last = ft;
            }

            // Live FPS averages the most recent 60 frames, or all frames if fewer exist; for
            // example, a 6.25 ms average gives 160 FPS.
            double fpsNow = 1000.0 / frames.Skip(Math.Max(0, frames.Count - 60)).Average();
            // Only the last frame of each tick goes into the plotted series, while the summary
            // statistics below use every generated frame.
            sampled.Add(last);
            live?.Report(new BenchmarkSample(elapsed.TotalSeconds, last, fpsNow));
        }

        // Sorted slowest first, so the low-percentile helper averages the longest frame times.
        var sorted = frames.OrderByDescending(f => f).ToList();
        double avg = frames.Average();
        double P(double fraction)
        {
            // Always takes at least one frame. With 500 frames, 1% averages the 5 slowest, while
            // 0.1% (0.5, truncated to 0) is raised to the single slowest.
            int take = Math.Max(1, (int)(sorted.Count * fraction));
            return 1000.0 / sorted.Take(take).Average();
        }
        // Population standard deviation: the sum is divided by the frame count, not by count minus
        // one.
        double stddev = Math.Sqrt(frames.Sum(f => (f - avg) * (f - avg)) / frames.Count);
        // Thins the plotted series toward about 2000 points. With 1800 samples the step is 1 and
        // every sample is kept; with 4500 the step is 2 and every second one is kept, giving 2250.
        int step = Math.Max(1, sampled.Count / 2000);
        return new BenchmarkResult(
            Label: label, RunAt: DateTimeOffset.Now, Duration: duration,
            AvgFps: 1000.0 / avg, OnePercentLowFps: P(0.01), PointOnePercentLowFps: P(0.001),
            FrametimeAvgMs: avg, FrametimeStdDevMs: stddev,
            FrametimesMs: sampled.Where((_, i) => i % step == 0).ToList());
    }
}

internal sealed class DemoCleanupService : ICleanupService
{
    /// <summary>
    /// Fixed starting sizes and file counts. CleanAsync replaces entries in place, so later
    /// AnalyzeAsync calls see the reduced values for the rest of this instance's life.
    /// </summary>
    private readonly List<CleanTarget> _targets = new()
    {
        new("temp.user", "Temporary files", "Your user temp folder (%TEMP%).", 1_284_000_000, 8213),
        new("temp.windows", "Windows temp", @"C:\Windows\Temp – leftovers from installers and updates.", 412_000_000, 1290),
        new("directx-shader-cache", "DirectX shader cache", "Windows' own DirectX shader cache; it is rebuilt automatically when needed.", 2_150_000_000, 3402),
        new("nvidia-shader-cache", "NVIDIA shader cache", "Compiled shaders from NVIDIA drivers; games rebuild them, which fixes corrupted-cache stutter.", 1_020_000_000, 911),
        new("wu.cache", "Windows Update cache", "Downloaded update packages that are already installed.", 3_650_000_000, 412),
        new("logs.crash", "Crash dumps & error reports", "Windows Error Reporting files and minidumps.", 286_000_000, 74),
        new("recycle", "Recycle Bin", "Files you already deleted.", 734_000_000, 156),
    };

    public async Task<IReadOnlyList<CleanTarget>> AnalyzeAsync(CancellationToken ct = default)
    {
        await Task.Delay(1500, ct);
        // Returns a copy, so the caller's list does not change when a later clean rewrites the
        // entries.
        return _targets.ToList();
    }

    /// <summary>
    /// Always reports the same single process name, regardless of what is actually running.
    /// </summary>
    public IReadOnlyList<string> GetBlockingProcesses() => new[] { "Steam" };

    /// <summary>
    /// Each requested id gets ten 70 ms progress steps, about 0.7 s, whether or not it matches a
    /// target; unmatched ids free nothing. An empty id list skips straight to reporting 1 and
    /// returns 0.
    /// </summary>
    public async Task<long> CleanAsync(IEnumerable<string> targetIds, IProgress<double>? progress = null, CancellationToken ct = default)
    {
        var ids = targetIds.ToList();
        long freed = 0;
        for (int i = 0; i < ids.Count; i++)
        {
            // Looked up in the current list, so a repeated id cleans the already reduced entry
            // again, freeing 93% of what remained.
            var target = _targets.FirstOrDefault(t => t.Id == ids[i]);
            // Animate per-item progress in small steps so the bar feels alive.
            for (int s = 0; s < 10; s++)
            {
                await Task.Delay(70, ct);
                // Progress is the overall fraction across all items. With 2 ids, the last step of
                // the first item reports (0 + 1.0) / 2 = 0.5.
                progress?.Report((i + (s + 1) / 10.0) / ids.Count);
            }
            // Example: a 1,284,000,000-byte target frees 1,194,120,000 bytes and keeps 89,880,000,
            // and its 8213 files drop to 586 through integer division by 14. IndexOf locates the
            // entry by record equality.
            if (target is not null)
            {
                long gone = (long)(target.SizeBytes * 0.93);   // a little stays (in-use files)
                freed += gone;
                // Reflect the cleanup so a rescan looks believable.
                _targets[_targets.IndexOf(target)] = target with
                {
                    SizeBytes = target.SizeBytes - gone,
                    FileCount = Math.Max(0, target.FileCount / 14),
                };
            }
        }
        // The final report of 1 completes the bar, including when no ids were given.
        progress?.Report(1);
        return freed;
    }
}

internal sealed class DemoLicenseService : ILicenseService
{
    /// <summary>
    /// State lives only in this instance. It starts as not Pro, with no key and no validation time.
    /// </summary>
    public bool IsPro { get; private set; }
    public string? MaskedKey { get; private set; }
    public DateTime? LastValidatedUtc { get; private set; }
    public event EventHandler? LicenseChanged;

    /// <summary>
    /// Does nothing, so the current state is never re-validated.
    /// </summary>
    public Task RefreshAsync(CancellationToken ct = default) => Task.CompletedTask;

    /// <summary>
    /// After the delay, clears all three license values together and raises LicenseChanged, even if
    /// no license was active.
    /// </summary>
    public async Task<TweakResult> DeactivateAsync(CancellationToken ct = default)
    {
        await Task.Delay(700, ct);
        IsPro = false;
        MaskedKey = null;
        LastValidatedUtc = null;
        LicenseChanged?.Invoke(this, EventArgs.Empty);
        return TweakResult.Ok("Pro removed from this PC. You can now use the key on another PC.");
    }

    public async Task<TweakResult> ActivateAsync(string licenseKey, CancellationToken ct = default)
    {
        await Task.Delay(1100, ct);
        // Trimming first means surrounding whitespace neither counts toward the length check nor
        // appears in the masked key.
        var key = licenseKey.Trim();
        // Any key with this prefix, compared ignoring case, and at least 14 characters after
        // trimming is accepted. "ALSALIA-" alone is 9 characters, so at least 5 more are needed.
        if (key.StartsWith("ALSALIA-", StringComparison.OrdinalIgnoreCase) && key.Length >= 14)
        {
            IsPro = true;
            // Shows the first 6 and last 4 characters, e.g. "ALSALIA-ABCD-1234" becomes
            // "BRITEN••••1234". The length check above keeps both slices in range.
            MaskedKey = $"{key[..6]}••••{key[^4..]}";
            // Listeners are notified only after all three properties are set, so handlers read a
            // consistent state.
            LastValidatedUtc = DateTime.UtcNow;
            LicenseChanged?.Invoke(this, EventArgs.Empty);
            return TweakResult.Ok("AlsaLia Boost Pro activated. Thanks for supporting us!");
        }
        // A failed attempt leaves the existing state untouched and raises no event, so a license
        // that was already active stays active.
        return TweakResult.Fail("This key is not valid. Demo keys look like ALSALIA-XXXX-XXXX.");
    }
}
