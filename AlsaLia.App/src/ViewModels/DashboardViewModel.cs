/*
 * Drives the home page: a scan runs on a worker thread, and its report becomes a score, findings
 * sorted by severity, hardware tiles and a summary line. While the page is visible, a one-second
 * timer samples load and temperatures into five live metrics. Security readiness, the graphics
 * driver and reverted tweaks are checked together by RefreshHealthAsync, which runs on the first
 * navigation and again after each successful scan. Fixing a finding applies its tweak and adds the
 * finding's penalty back to the score. Boolean flags (IsScanning, _sampling, _healthRefreshing,
 * IsReapplying) stop each async path from overlapping with itself.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Health;

namespace AlsaLia.App.ViewModels;

/// <summary>Home: health score, hardware, findings. All data comes from real services.</summary>
public sealed partial class DashboardViewModel : PageViewModel
{
    /// <summary>
    /// The constructor only builds the fixed rows and metrics and wires the timer and the
    /// tweak-change handler; nothing is sampled until StartMonitoring runs.
    /// </summary>
    public DashboardViewModel(AppServices services)
        : base(services, "Dashboard", "\uEC4A", "Scan your PC and fix what is holding it back.")
    {
        // CheckReadinessAsync writes row states by index 0 to 3, so this order must stay TPM,
        // Secure Boot, VBS, Memory Integrity; the 110 ms steps stagger each row's animation after
        // the previous one.
        ReadinessRows = new[]
        {
            new ReadinessRowViewModel("TPM 2.0", "Trusted Platform Module, required by Windows 11 and Riot Vanguard.", "https://support.microsoft.com/windows/1fd5a332-360d-4f46-a1e7-ae6b0c90645c", this) { AnimationDelayMs = 0 },
            new ReadinessRowViewModel("Secure Boot", "Firmware only starts signed boot loaders. Vanguard needs it on Windows 11.", "https://support.microsoft.com/windows/a8ff1202-c0d9-42f5-940f-843abef64fad", this) { AnimationDelayMs = 110 },
            new ReadinessRowViewModel("Virtualization-based security", "Windows isolates core security in a small hypervisor.", "windowsdefender://coreisolation", this) { AnimationDelayMs = 220 },
            new ReadinessRowViewModel("Memory Integrity", "Core isolation that blocks unsigned drivers. FACEIT requires it.", "windowsdefender://coreisolation", this) { AnimationDelayMs = 330 },
        };
        CpuMetric = new LiveMetricViewModel("CPU", "%", Color.FromRgb(0x00, 0xE0, 0xFF), maximum: 100);
        GpuMetric = new LiveMetricViewModel("GPU", "%", Color.FromRgb(0x8B, 0x5C, 0xF6), maximum: 100);
        // The maximum of 16 is only a starting scale; ApplySample replaces Maximum and Unit with
        // the reported total as soon as a sample has RamTotalGb above 0.
        RamMetric = new LiveMetricViewModel("RAM", "GB", Color.FromRgb(0x5B, 0x8C, 0xFF), maximum: 16) { Decimals = 1 };
        GpuTempMetric = new LiveMetricViewModel(Loc.T("GPU TEMP"), "°C", Color.FromRgb(0xFF, 0x8A, 0x4C), maximum: 100);
        CpuTempMetric = new LiveMetricViewModel(Loc.T("CPU TEMP"), "°C", Color.FromRgb(0xFF, 0x6B, 0x9A), maximum: 100);
        // The list holds the same five instances as the named properties, so a Push on CpuMetric
        // also updates the entry shown through LiveMetrics.
        LiveMetrics = new[] { CpuMetric, GpuMetric, RamMetric, GpuTempMetric, CpuTempMetric };

        // One-second cadence while the dashboard is on screen. The timer runs on the UI dispatcher
        // and a sample is skipped while the previous one is still running, so no two probes overlap.
        _sampleTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromSeconds(1) };
        // SampleOnceAsync catches its own exceptions, so a failing probe cannot escape from this
        // async tick handler.
        _sampleTimer.Tick += async (_, _) => await SampleOnceAsync();

        // A tweak changed elsewhere is no longer reverted, so its drift entry is removed at once.
        // During a re-apply this is skipped, because ReapplyDriftAsync rebuilds the list with a
        // fresh drift check when it finishes.
        Services.Tweaks.TweakChanged += (_, id) =>
        {
            if (IsReapplying) return;
            var d = Drifts.FirstOrDefault(d => d.TweakId == id);
            if (d is null) return;
            Drifts.Remove(d);
            UpdateDriftText();
        };
    }

    // Live monitoring. The timer runs while the dashboard is visible and stops when the user
    // leaves it, so the probes never wake a process nobody is looking at.
    private readonly DispatcherTimer _sampleTimer;
    /// <summary>
    /// Set for the whole of a sample, including its await, so a tick that fires while a slow probe
    /// is still running is dropped.
    /// </summary>
    private bool _sampling;

    /// <summary>
    /// With no health service, monitoring, sampling and the health refresh all return without doing
    /// anything.
    /// </summary>
    private ISystemHealthService? Health => Services.Core.Health;

    [NotifyPropertyChangedFor(nameof(ScanButtonText))]
    [ObservableProperty] private bool _isScanning;

    [NotifyPropertyChangedFor(nameof(ScanButtonText))]
    [ObservableProperty] private bool _hasReport;

    /// <summary>
    /// Scanning takes precedence over an existing report: during a rescan HasReport is true, but
    /// the button still reads "Scanning…".
    /// </summary>
    public string ScanButtonText
        => Loc.T(IsScanning ? "Scanning…" : HasReport ? "Scan again" : "Scan PC");

    [ObservableProperty] private double _scanPercent;
    /// <summary>
    /// -1 marks "no scan yet"; FixAsync only raises the score after ApplyReport has set a real
    /// value.
    /// </summary>
    [ObservableProperty] private int _score = -1;
    [ObservableProperty] private string _scanStep = "";
    [ObservableProperty] private string _summary = Loc.T("Run a scan to see how healthy your gaming setup is.");
    [ObservableProperty] private string _lastScanText = Loc.T("Never scanned");
    [ObservableProperty] private int _issueCount;
    [ObservableProperty] private int _fixableCount;

    public ObservableCollection<FindingItemViewModel> Findings { get; } = new();
    public ObservableCollection<HardwareTileViewModel> Hardware { get; } = new();

    [RelayCommand]
    private async Task ScanAsync()
    {
        // Guards against a second invocation starting another scan while one is still in flight.
        if (IsScanning) return;
        IsScanning = true;
        ScanPercent = 0;
        ScanStep = Loc.T("Starting scan…");
        try
        {
            // The Progress instance is created on the UI thread, so its callbacks are posted back
            // there even though the scanner runs inside Task.Run.
            var progress = new Progress<ScanProgress>(p =>
            {
                ScanPercent = p.Percent;
                ScanStep = Loc.T(p.Step);
            });
            var report = await Task.Run(() => Services.Core.Scanner.ScanAsync(progress));
            ApplyReport(report);
            Log.Info($"Scan complete: score {report.HealthScore}, {report.Findings.Count} findings");
            // The refresh is not awaited, so the button becomes available again straight away; if
            // a refresh is already running, RefreshHealthAsync returns immediately.
            _ = RefreshHealthAsync();
        }
        catch (Exception ex)
        {
            // ApplyReport only runs after a successful scan, so on failure the findings and tiles
            // from the previous report stay on screen.
            Log.Error("Scan failed", ex);
            Toasts.Error("Scan failed", ex.Message);
        }
        finally
        {
            IsScanning = false;
        }
    }

    private void ApplyReport(ScanReport report)
    {
        HasReport = true;
        Score = report.HealthScore;
        LastScanText = Loc.T("Last scan") + " " + report.ScannedAt.LocalDateTime.ToString("t", CultureInfo.CurrentCulture);

        Findings.Clear();
        // Ordering relies on the numeric order of the severity enum. Within one severity, larger
        // penalties come first, so penalties 8 and 3 are listed as 8 then 3.
        foreach (var f in report.Findings.OrderByDescending(f => f.Severity).ThenByDescending(f => f.ScorePenalty))
        {
            // A finding with no fix id, or an id the catalog does not know, gets a null tweak, and
            // FixAsync ignores it.
            var tweak = f.FixTweakId is null ? null : Services.Core.Tweaks.Get(f.FixTweakId);
            Findings.Add(new FindingItemViewModel(f, tweak, this));
        }
        RecountIssues();

        var h = report.Hardware;
        Hardware.Clear();
        Hardware.Add(new HardwareTileViewModel("CPU", h.CpuName, Loc.F("{0} cores · {1} threads", h.CpuCores, h.CpuThreads), false));
        // Only NVIDIA drivers are converted; others, and a version NvidiaDisplayVersion can't read, show raw.
        var isNvidia = h.GpuName.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
                    || h.GpuName.Contains("GeForce", StringComparison.OrdinalIgnoreCase);
        var displayDriver = (isNvidia ? SystemHealthService.NvidiaDisplayVersion(h.GpuDriverVersion) : null) ?? h.GpuDriverVersion;
        Hardware.Add(new HardwareTileViewModel("GPU", h.GpuName, Loc.F("Driver {0}", displayDriver), false));
        // Attention is flagged only when the rated speed is known and the RAM runs more than 100
        // below it: rated 3200 running at 3000 is flagged (3000 < 3100), while 3133 is not.
        Hardware.Add(new HardwareTileViewModel("RAM",
            h.RamGb.ToString("0.#", CultureInfo.CurrentCulture) + " GB",
            h.RamRatedSpeedMhz > 0 ? Loc.F("{0} / {1} MT/s rated", h.RamSpeedMhz, h.RamRatedSpeedMhz) : $"{h.RamSpeedMhz} MT/s",
            needsAttention: h.RamRatedSpeedMhz > 0 && h.RamSpeedMhz < h.RamRatedSpeedMhz - 100));
        // Any gap between the current and the maximum refresh rate is flagged, for example 60 Hz
        // on a 144 Hz display.
        Hardware.Add(new HardwareTileViewModel(Loc.T("DISPLAY"),
            $"{h.CurrentRefreshHz} Hz", Loc.F("{0} · max {1} Hz", h.Resolution, h.MaxRefreshHz),
            needsAttention: h.CurrentRefreshHz < h.MaxRefreshHz));
        Hardware.Add(new HardwareTileViewModel("OS", h.OsName, Loc.F("Build {0}", h.OsBuild), false));
        Hardware.Add(new HardwareTileViewModel(Loc.T("POWER"), h.PowerPlanName, Loc.T("Active power plan"), false));
    }

    /// <summary>
    /// Counts only unfixed findings, so it is rerun after each successful fix as well as after a
    /// report. Example: 3 issues, 2 of them fixable, gives "We found 3 things worth fixing – 2 can
    /// be fixed in one click."
    /// </summary>
    internal void RecountIssues()
    {
        // Good and Info findings never count as issues, but a fixable Info finding still counts
        // toward FixableCount.
        IssueCount = Findings.Count(f => !f.IsFixed && f.Severity is not (FindingSeverity.Good or FindingSeverity.Info));
        FixableCount = Findings.Count(f => !f.IsFixed && f.CanFix);
        // With exactly one issue the singular text is used and the fixable count is not mentioned.
        Summary = IssueCount switch
        {
            0 => Loc.T("Everything we check looks great. Run a benchmark to confirm."),
            1 => Loc.T("We found 1 thing worth fixing."),
            _ => FixableCount > 0
                ? Loc.F("We found {0} things worth fixing – {1} can be fixed in one click.", IssueCount, FixableCount)
                : Loc.F("We found {0} things worth fixing.", IssueCount),
        };
    }

    /// <summary>
    /// Applies the finding's tweak non-quietly. On success the item is marked fixed and its penalty
    /// is restored, capped at 100, so 92 + 15 gives 100. A failed result leaves the item unfixed.
    /// Exceptions are not caught here, but finally still clears IsFixing.
    /// </summary>
    internal async Task FixAsync(FindingItemViewModel item)
    {
        if (item.Tweak is null) return;
        item.IsFixing = true;
        try
        {
            var result = await Services.Tweaks.ApplyAsync(item.Tweak, false);
            if (result.Success)
            {
                item.IsFixed = true;
                Score = Math.Min(100, Score + item.Finding.ScorePenalty);
                RecountIssues();
            }
        }
        finally
        {
            item.IsFixing = false;
        }
    }

    // Security stack readiness: TPM / Secure Boot / VBS / Memory Integrity, with deep links to fix
    public IReadOnlyList<ReadinessRowViewModel> ReadinessRows { get; }
    public LiveMetricViewModel CpuMetric { get; }
    public LiveMetricViewModel GpuMetric { get; }
    public LiveMetricViewModel RamMetric { get; }
    public LiveMetricViewModel GpuTempMetric { get; }
    public LiveMetricViewModel CpuTempMetric { get; }
    public IReadOnlyList<LiveMetricViewModel> LiveMetrics { get; }

    [ObservableProperty] private bool? _vanguardReady;
    [ObservableProperty] private bool? _faceitReady;
    [ObservableProperty] private bool _isMonitoring;
    [ObservableProperty] private string _readinessSummary = Loc.T("Checking TPM, Secure Boot and core isolation…");
    [NotifyPropertyChangedFor(nameof(ShowDriverLink))]
    [ObservableProperty] private bool _hasDriver;
    [ObservableProperty] private bool _driverChecked;
    [NotifyPropertyChangedFor(nameof(ShowDriverLink))]
    [ObservableProperty] private bool _driverOutdated;
    [ObservableProperty] private bool _driverUnverified;

    /// <summary>
    /// True only when a driver was found and it is not flagged outdated; both inputs raise change
    /// notification for this property.
    /// </summary>
    public bool ShowDriverLink => HasDriver && !DriverOutdated;
    [ObservableProperty] private string _driverTitle = Loc.T("Checking graphics driver…");
    [ObservableProperty] private string _driverDetail = "";
    [ObservableProperty] private string _driverAgeText = "";
    /// <summary>
    /// Written by CheckDriverAsync and read only by OpenDriverDownload; it is cleared when no
    /// adapter is reported.
    /// </summary>
    private string? _driverUrl;
    [ObservableProperty] private string _driverBannerTitle = "";
    [ObservableProperty] private string _driverBannerText = "";

    // Windows can silently revert tweaks (driver updates, App & browser control, cleanups).
    public ObservableCollection<TweakDrift> Drifts { get; } = new();
    [ObservableProperty] private bool _hasDrift;
    [ObservableProperty] private string _driftTitle = "";
    [ObservableProperty] private string _driftDetail = "";
    /// <summary>
    /// Ids dismissed by the user are kept for the lifetime of this view model and are filtered out
    /// on every drift check, so they stay hidden after later refreshes.
    /// </summary>
    private readonly HashSet<string> _dismissedDrift = new(StringComparer.Ordinal);
    /// <summary>
    /// Each change of IsReapplying re-evaluates the command's CanExecute, which disables re-apply
    /// while a run is in progress.
    /// </summary>
    [NotifyCanExecuteChangedFor(nameof(ReapplyDriftCommand))]
    [ObservableProperty] private bool _isReapplying;

    /// <summary>
    /// Monitoring resumes on every visit, but the health checks run on navigation only once; after
    /// that, refreshes come from completed scans.
    /// </summary>
    public override async Task OnNavigatedToAsync()
    {
        StartMonitoring();
        if (!_healthChecked) await RefreshHealthAsync();
    }

    /// <summary>
    /// Starts live sampling unless it is already running. Called when the page appears.
    /// </summary>
    public void StartMonitoring()
    {
        // The first sample is taken immediately so the metrics fill without waiting for the first
        // one-second tick.
        if (Health is null || _sampleTimer.IsEnabled) return;
        IsMonitoring = true;
        _sampleTimer.Start();
        _ = SampleOnceAsync();
    }

    public void StopMonitoring()
    {
        // An in-flight sample is not cancelled; once IsMonitoring is false, SampleOnceAsync
        // discards its result.
        _sampleTimer.Stop();
        IsMonitoring = false;
    }

    private async Task SampleOnceAsync()
    {
        if (_sampling || Health is not { } health) return;
        _sampling = true;
        try
        {
            var s = await Task.Run(() => health.SampleAsync());
            // Monitoring may have stopped during the await; in that case the late sample is thrown
            // away instead of being drawn.
            if (!IsMonitoring) return;
            ApplySample(s);
        }
        catch (Exception ex)
        {
            // A probe failing must not kill the page.
            Log.Warn("Live sample failed: " + ex.Message);
        }
        finally
        {
            _sampling = false;
        }
    }

    private static string NoSensorTip => Loc.T("Temperature needs vendor tools; AlsaLia never installs kernel drivers.");

    /// <summary>
    /// GPU load and the temperatures can be missing on some hardware, so those pushes also pass a
    /// message to use when the value is absent; RAM with no total pushes null together with its own
    /// message.
    /// </summary>
    private void ApplySample(LiveStats s)
    {
        CpuMetric.Push(s.CpuLoadPercent, Loc.T("Processor load"));
        GpuMetric.Push(s.GpuLoadPercent,
            s.GpuVramUsedGb is { } v ? Loc.F("{0:0.0} GB VRAM in use", v) : Loc.T("3D engine load"),
            Loc.T("GPU load is not available on this PC."));

        if (s.RamTotalGb > 0)
        {
            RamMetric.Maximum = s.RamTotalGb;
            RamMetric.Unit = "/ " + s.RamTotalGb.ToString("0", CultureInfo.CurrentCulture) + " GB";
            // Example: 6 GB used of 16 gives the unit "/ 16 GB" and the caption "38% in use" (37.5
            // rounded by the "0" format).
            RamMetric.Push(s.RamUsedGb, Loc.F("{0:0}% in use", s.RamUsedGb / s.RamTotalGb * 100d));
        }
        else RamMetric.Push(null, "", Loc.T("Memory status is not available."));

        // The warning flag is set at 83 °C or above for the GPU and 90 °C or above for the CPU; a
        // null temperature compares false, so it never raises a warning.
        GpuTempMetric.Push(s.GpuTempC, Loc.T("GPU core sensor"), NoSensorTip, s.GpuTempC >= 83);
        CpuTempMetric.Push(s.CpuTempC, Loc.T("ACPI thermal zone (approx.)"), NoSensorTip, s.CpuTempC >= 90);
    }

    private bool _healthChecked;
    private bool _healthRefreshing;

    /// <summary>
    /// _healthChecked is set before the checks run, so even a failed first refresh is not repeated
    /// on the next navigation. Each check catches its own errors, so one failing check does not
    /// stop the other two.
    /// </summary>
    public async Task RefreshHealthAsync()
    {
        if (_healthRefreshing || Health is not { } health) return;
        _healthRefreshing = true;
        _healthChecked = true;
        try
        {
            await Task.WhenAll(CheckReadinessAsync(health), CheckDriverAsync(health), CheckDriftAsync(health));
        }
        finally
        {
            _healthRefreshing = false;
        }
    }

    private async Task CheckReadinessAsync(ISystemHealthService health)
    {
        try
        {
            var r = await Task.Run(() => health.CheckReadinessAsync());
            // Index mapping must match the row order created in the constructor.
            ReadinessRows[0].State = r.Tpm20;
            ReadinessRows[1].State = r.SecureBoot;
            ReadinessRows[2].State = r.Vbs;
            ReadinessRows[3].State = r.MemoryIntegrity;
            VanguardReady = r.ReadyForVanguard;
            FaceitReady = r.ReadyForFaceit;
            // The service returns an English summary string; it is translated here.
            ReadinessSummary = string.IsNullOrWhiteSpace(r.Summary)
                ? Loc.T(r.ReadyForVanguard && r.ReadyForFaceit
                    ? "Your PC meets the anti-cheat security requirements."
                    : "Some anti-cheat requirements are not met.")
                : Loc.T(r.Summary);
        }
        catch (Exception ex)
        {
            Log.Warn("Readiness check failed: " + ex.Message);
            // ??= keeps states read by an earlier successful check and marks only rows that were
            // never read as Unknown.
            foreach (var row in ReadinessRows) row.State ??= ReadinessState.Unknown;
            ReadinessSummary = Loc.T("Could not read the security settings right now.");
        }
    }

    private async Task CheckDriverAsync(ISystemHealthService health)
    {
        try
        {
            var d = await Task.Run(() => health.CheckGpuDriverAsync());
            HasDriver = d is not null;
            if (d is null)
            {
                DriverTitle = Loc.T("Graphics driver not found");
                DriverDetail = Loc.T("Windows did not report a graphics adapter.");
                DriverAgeText = "";
                DriverOutdated = false;
                _driverUrl = null;
                return;
            }

            DriverTitle = d.Vendor + " " + d.InstalledVersion;
            DriverOutdated = d.LikelyOutdated;
            DriverUnverified = !d.CheckedOnline;
            // An outdated driver takes precedence; otherwise the text depends on whether the
            // online check ran at all.
            DriverAgeText = d.LikelyOutdated ? Loc.T("Update available")
                : d.CheckedOnline ? Loc.T("Up to date")
                : Loc.T("Update not checked");
            // Example: AgeDays 0 gives "installed today", 45 gives "45 days old", and null adds
            // nothing to the detail line.
            string age = d.AgeDays switch
            {
                null => "",
                0 => Loc.T("installed today"),
                1 => Loc.T("1 day old"),
                _ => Loc.F("{0} days old", d.AgeDays),
            };
            string line = d.GpuName;
            if (d.DriverDate is { } dt)
                line += " · " + Loc.F("released {0}", dt.ToString("d", CultureInfo.CurrentCulture));
            if (age.Length > 0) line += " · " + age;
            // The service's note is appended on its own line only when the online check did not
            // run.
            if (!d.CheckedOnline && !string.IsNullOrWhiteSpace(d.CheckNote)) line += "\n" + Loc.T(d.CheckNote);
            DriverDetail = line;

            if (d.LikelyOutdated)
            {
                DriverBannerTitle = Loc.F("{0} driver {1} is available", d.Vendor, d.LatestVersion ?? "");
                // Without a release date, the shorter message names only the installed version and
                // the vendor.
                DriverBannerText = d.LatestReleaseDate is { } rd
                    ? Loc.F("{0} released it on {1}. You have {2}. AlsaLia never installs drivers; download it from {0}.", d.Vendor, rd.ToString("d", CultureInfo.CurrentCulture), d.InstalledVersion)
                    : Loc.F("You have {0}. AlsaLia never installs drivers; download it from {1}.", d.InstalledVersion, d.Vendor);
            }
            _driverUrl = d.DownloadUrl;
        }
        catch (Exception ex)
        {
            Log.Warn("Driver check failed: " + ex.Message);
            HasDriver = false;
            DriverTitle = Loc.T("Could not check the graphics driver");
            DriverDetail = ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return when no adapter is found and the
            // failure path.
            DriverChecked = true;
        }
    }

    private async Task CheckDriftAsync(ISystemHealthService health)
    {
        try
        {
            var list = await Task.Run(() => health.DetectDriftAsync());
            // The list is rebuilt from the service result rather than merged, so tweaks that are
            // no longer reverted drop out.
            Drifts.Clear();
            foreach (var d in list.Where(d => !_dismissedDrift.Contains(d.TweakId)))
                Drifts.Add(d);
            UpdateDriftText();
            if (Drifts.Count > 0)
                Log.Info("Drift: Windows reset " + string.Join(", ", Drifts.Select(d => d.TweakId)));
        }
        catch (Exception ex) { Log.Warn("Drift check failed: " + ex.Message); }
    }

    private void UpdateDriftText()
    {
        // With no drift, only the flag is cleared; the title and detail keep their old text but
        // are hidden.
        HasDrift = Drifts.Count > 0;
        if (!HasDrift) return;
        DriftTitle = Drifts.Count == 1
            ? Loc.T("Windows reset 1 of your tweaks")
            : Loc.F("Windows reset {0} of your tweaks", Drifts.Count);
        var list = string.Join(", ", Drifts.Select(d => Loc.T(d.TweakName)));
        DriftDetail = list + ". " + Loc.T("Windows updates and some apps can switch settings back. Re-apply to restore them.");
    }

    [RelayCommand(CanExecute = nameof(CanReapplyDrift))]
    private async Task ReapplyDriftAsync()
    {
        if (Drifts.Count == 0) return;
        IsReapplying = true;
        try
        {
            int ok = 0, failed = 0;
            // Iterates over a snapshot, since the awaits inside the loop let other code run and
            // change Drifts. A tweak id the catalog no longer knows counts as a failure.
            foreach (var d in Drifts.ToList())
            {
                var t = Services.Core.Tweaks.Get(d.TweakId);
                if (t is null) { failed++; continue; }
                if ((await Services.Tweaks.ApplyAsync(t, quiet: true)).Success) ok++; else failed++;
            }
            if (failed == 0)
                Toasts.Success("Tweaks re-applied", ok == 1 ? Loc.T("1 setting is back the way you set it.") : Loc.F("{0} settings are back the way you set them.", ok));
            else
                Toasts.Warning("Some tweaks could not be re-applied", Loc.F("{0} re-applied, {1} failed. See the Optimize page for details.", ok, failed));
            // The closing drift check rebuilds the list, so any tweak that is still reverted stays
            // listed.
            if (Health is { } health) await CheckDriftAsync(health);
        }
        finally { IsReapplying = false; }
    }
    private bool CanReapplyDrift() => !IsReapplying;

    [RelayCommand]
    private void DismissDrift()
    {
        // Records every current id and hides the banner; the entries remain in Drifts until the
        // next drift check filters them out.
        foreach (var d in Drifts) _dismissedDrift.Add(d.TweakId);
        HasDrift = false;
    }

    [RelayCommand]
    private void OpenDriverDownload()
    {
        // Does nothing until a driver check has supplied a download address.
        if (_driverUrl is { } u) Services.Links.Open(u, "driver download page");
    }

    /// <summary>
    /// The readiness rows and finding items are built with this view model, and links opened
    /// through this method are labelled "guide".
    /// </summary>
    internal void OpenUrl(string url) => Services.Links.Open(url, "guide");
}
