/*
 * Runs a six-step first-run wizard overlay: welcome, safety, scan, Before benchmark, batch apply
 * of safe tweaks, and a summary. Changes to StepIndex drive the step-strip flags, a one-time tweak
 * load when the optimize step is first entered, and a fresh summary each time the done step is
 * entered. Scanning, benchmarking, loading and applying each raise a busy flag that disables Next
 * and Back and updates the Next label. Results kept by earlier steps (HasScan, _benchSaved,
 * AppliedCount, TweaksDone) are read later by BuildSummary. Scan, benchmark and apply use one
 * cancellation source that Close cancels, and work checks _closing after awaits and in progress
 * callbacks. Closing has two phases: Close records completion and raises CloseRequested, then
 * CompleteClose runs the owner's close action once.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// First-run installation wizard shown as an overlay on the main window. One step at a
/// time walks the user through the whole optimization loop with the real services:
/// scan (<see cref="ISystemScanner"/>) → Before benchmark (<see cref="IBenchmarkService"/>)
/// → batch-apply all safe optimizations → summary with links
/// to the After benchmark and the Undo Center.
/// </summary>
public sealed partial class FirstRunViewModel : ObservableObject
{
    /// <summary>
    /// Step indexes match the positions in StepTitles and Steps; Next and Back keep StepIndex
    /// between WelcomeStep and DoneStep.
    /// </summary>
    public const int WelcomeStep = 0;
    public const int SafetyStep = 1;
    public const int ScanningStep = 2;
    public const int BenchmarkStep = 3;
    public const int OptimizeStep = 4;
    public const int DoneStep = 5;

    /// <summary>
    /// Length of the Before run; the same constant feeds the button text and the countdown status,
    /// so they stay consistent.
    /// </summary>
    private const int BenchmarkSeconds = 30;

    /// <summary>
    /// Untranslated titles: they go through Loc.T for the step strip and StepLabel, and Close logs
    /// them raw. The array length is StepCount.
    /// </summary>
    private static readonly string[] StepTitles =
    ["Welcome", "Safety", "Scan", "Benchmark", "Optimize", "Done"];

    private readonly AppServices _services;
    private readonly MainViewModel _main;
    private readonly Action _close;
    /// <summary>
    /// Cancelled only by Close; scan and apply use its token directly and the benchmark through a
    /// linked source.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Non-null only while a benchmark runs, so CancelBenchmark and Close can reach it;
    /// RunBenchmarkAsync clears it in its finally.
    /// </summary>
    private CancellationTokenSource? _benchCts;
    /// <summary>
    /// Set at the start of Close and checked after each await and in progress callbacks, so nothing
    /// updates the view once closing has begun.
    /// </summary>
    private bool _closing;
    /// <summary>
    /// Guards CompleteClose so the owner's close action runs at most once.
    /// </summary>
    private bool _closed;
    /// <summary>
    /// Set when loading starts, so returning to the optimize step never reloads. It also separates
    /// "not loaded yet" from "loaded, nothing to do" in NextText and ShowNoCandidates.
    /// </summary>
    private bool _tweaksLoaded;
    /// <summary>
    /// Counts live benchmark samples to throttle the readout; reset at the start of each run.
    /// </summary>
    private int _sampleCounter;
    /// <summary>
    /// True only once bench.Save has succeeded. The summary and Done texts test this rather than
    /// HasBenchResult, because a measured result may have failed to save.
    /// </summary>
    private bool _benchSaved;

    public FirstRunViewModel(AppServices services, MainViewModel main, Action close)
    {
        _services = services;
        _main     = main;
        _close    = close;

        for (var i = 0; i < StepTitles.Length; i++)
        {
            // One strip item per title, and only the first starts as current. OnStepIndexChanged
            // keeps the flags in sync afterwards.
            Steps.Add(new FirstRunStepItem(i, Loc.T(StepTitles[i])) { IsCurrent = i == 0 });
        }
    }

    /// <summary>Whether the wizard should appear on its own for this session.</summary>
    public static bool ShouldShow(AppServices services) =>
        FirstRunSettings.ShouldShow(services.IsDemo, null);

    public ObservableCollection<FirstRunStepItem> Steps { get; } = [];

    /// <summary>Raised when the wizard wants to be torn down (user skipped or finished).</summary>
    public event EventHandler? CloseRequested;

    public bool AnimationsEnabled => Motion.Enabled;

    public bool IsDemo => _services.IsDemo;

    public int StepCount => StepTitles.Length;

    /// <summary>
    /// Example: at StepIndex 2 this gives "STEP 3 OF 6 · SCAN", with the title translated and then
    /// uppercased in the current culture.
    /// </summary>
    public string StepLabel =>
        Loc.F("STEP {0} OF {1}  ·  {2}", StepIndex + 1, StepCount,
            Loc.T(StepTitles[StepIndex]).ToUpper(CultureInfo.CurrentCulture));

    /// <summary>
    /// The listed properties are computed from StepIndex, so they must be re-announced. Re-querying
    /// NextCommand and BackCommand updates their enabled state through CanNext and CanBack.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(StepLabel), nameof(NextText), nameof(ShowBack), nameof(IsLastStep), nameof(SkipText))]
    [NotifyCanExecuteChangedFor(nameof(NextCommand), nameof(BackCommand))]
    private int _stepIndex;

    public bool ShowBack => StepIndex > 0;
    public bool IsLastStep => StepIndex == DoneStep;

    public string SkipText => Loc.T(IsLastStep ? "Close" : "Skip setup");

    /// <summary>
    /// On steps with a result, the label says Continue once that result exists and "Skip …"
    /// otherwise. On the optimize step it also says Continue when loading finished with no
    /// candidates. HasScan, HasBenchResult and TweaksDone notify NextText, while OnBusyChanged and
    /// LoadTweaksAsync raise it for the other inputs.
    /// </summary>
    public string NextText => StepIndex switch
    {
        WelcomeStep   => Loc.T("Get started"),
        SafetyStep    => Loc.T("Continue"),
        ScanningStep  => Loc.T(HasScan ? "Continue" : "Skip scan"),
        BenchmarkStep => Loc.T(HasBenchResult ? "Continue" : "Skip benchmark"),
        OptimizeStep  => Loc.T(TweaksDone || (_tweaksLoaded && !HasCandidates && !IsLoadingTweaks)
            ? "Continue" : "Skip tweaks"),
        _             => Loc.T("Go to Dashboard"), // Done
    };

    /// <summary>
    /// True while any of the four operations runs; both CanNext and CanBack return false then.
    /// </summary>
    public bool IsBusy => IsScanning || IsBenchmarking || IsApplying || IsLoadingTweaks;

    /// <summary>
    /// Hooks called after the generated setters change a value. Every busy flag goes through
    /// OnBusyChanged.
    /// </summary>
    partial void OnIsScanningChanged(bool value) => OnBusyChanged();
    partial void OnIsBenchmarkingChanged(bool value) => OnBusyChanged();
    /// <summary>
    /// CanApply is computed from HasCandidates, so it is re-announced here.
    /// </summary>
    partial void OnHasCandidatesChanged(bool value) => OnPropertyChanged(nameof(CanApply));
    partial void OnIsLoadingTweaksChanged(bool value) => OnBusyChanged();
    partial void OnIsApplyingChanged(bool value) => OnBusyChanged();

    /// <summary>
    /// IsBusy and NextText have no setters of their own, so their change is raised by hand. The
    /// commands are re-queried so the buttons disable as soon as work starts.
    /// </summary>
    private void OnBusyChanged()
    {
        OnPropertyChanged(nameof(IsBusy));
        OnPropertyChanged(nameof(NextText));
        NextCommand.NotifyCanExecuteChanged();
        BackCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Earlier steps are marked done and the new one current. The summary is rebuilt on every entry
    /// to the done step, so going back and forward again shows newer results.
    /// </summary>
    partial void OnStepIndexChanged(int value)
    {
        foreach (var s in Steps)
        {
            s.IsCurrent = s.Index == value;
            s.IsDone = s.Index < value;
        }

        if (value == OptimizeStep && !_tweaksLoaded)
        {
            // Fire-and-forget is fine here, because LoadTweaksAsync catches its own exceptions and
            // updates state itself.
            _ = LoadTweaksAsync();
        }

        if (value == DoneStep)
        {
            BuildSummary();
        }
    }

    private bool CanNext() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanNext))]
    private void Next()
    {
        // On the last step Next leaves the wizard for the Dashboard instead of moving past
        // DoneStep.
        if (StepIndex >= DoneStep)
        {
            GoToDashboard();
            return;
        }

        StepIndex++;
    }

    /// <summary>
    /// Hidden-step guard plus busy check: the first step has nowhere to go back to.
    /// </summary>
    private bool CanBack() => StepIndex > 0 && !IsBusy;

    [RelayCommand(CanExecute = nameof(CanBack))]
    private void Back()
    {
        if (StepIndex > 0)
        {
            StepIndex--;
        }
    }

    [RelayCommand]
    private void Skip() => Close();

    [RelayCommand]
    private void GoToDashboard()
    {
        // The main page is switched before closing, so the app already shows the Dashboard when
        // the overlay goes away.
        _main.CurrentPage = _main.Dashboard;
        Close();
    }

    [RelayCommand]
    private void OpenBenchmark()
    {
        // Used from the done step to reach the Benchmark page, for example for the After run.
        _main.CurrentPage = _main.Benchmark;
        Close();
    }

    /// <summary>Dismiss the wizard and remember that it shouldn't auto-open again.</summary>
    public void Close()
    {
        // Makes Close idempotent: Skip, GoToDashboard, OpenBenchmark and the view can all call it,
        // but only the first call acts.
        if (_closing)
        {
            return;
        }

        _closing = true;
        try
        {
            // Stops a running benchmark. RunBenchmarkAsync's finally may already have disposed
            // this source.
            _benchCts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Benchmark task still references the token; ignore.
        }

        _cts.Cancel();
        // Completion is recorded at whatever step the user stopped, so skipping also stops the
        // wizard from opening on its own again.
        FirstRunSettings.MarkCompleted(_services.IsDemo);
        Log.Info($"First-run wizard closed at step {StepIndex + 1} ({StepTitles[StepIndex]})");

        // The event is copied to a local before the null check. With no subscriber, closing
        // finishes at once; with one, the view calls CompleteClose after its animation.
        var handler = CloseRequested;
        if (handler is null)
        {
            CompleteClose();
        }
        else
        {
            handler(this, EventArgs.Empty);
        }
    }

    /// <summary>Invoked by the view tearing down the overlay after its exit animation.</summary>
    public void CompleteClose()
    {
        if (_closed)
        {
            return;
        }

        // The flag is set before the callback, so a re-entrant call during _close returns early.
        _closed = true;
        _close();
    }

    /// <summary>Restore points are a prerequisite for every tweak — send the user to Windows.</summary>
    [RelayCommand]
    private void OpenSystemProtection()
    {
        try
        {
            // Builds the path to the System Protection tool under the Windows folder's System32.
            var sysProt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "System32", "SystemPropertiesProtection.exe");
            if (!File.Exists(sysProt))
            {
                _services.Toasts.Warning(Loc.T("System Protection not found"),
                    Loc.T("Open it from Control Panel > System > System protection."));
                return;
            }

            // UseShellExecute is false, so the executable starts directly. The using disposes only
            // the Process object, not the launched program.
            using var p = Process.Start(new ProcessStartInfo(sysProt) { UseShellExecute = false });
        }
        catch (Exception e)
        {
            // A failed launch is logged and shown as an error toast; the wizard stays where it is.
            Log.Error("Could not open System Protection", e);
            _services.Toasts.Error(Loc.T("Could not open System Protection"), Loc.T(e.Message));
        }
    }

    // ── Step 3: scan ───────────────────────────────────────────────

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ScanButtonText), nameof(ShowScanHint))]
    private bool _isScanning;

    /// <summary>
    /// Set only when a scan completes. A later failed or cancelled rescan leaves it true, along
    /// with the earlier results.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NextText), nameof(ScanButtonText), nameof(ShowScanHint))]
    private bool _hasScan;

    [ObservableProperty] private double _scanPercent;
    [ObservableProperty] private string _scanStatus = Loc.T("Takes about 10 seconds. Nothing is changed.");
    /// <summary>
    /// -1 until the first scan completes.
    /// </summary>
    [ObservableProperty] private int _score = -1;
    [ObservableProperty] private int _issueCount;
    [ObservableProperty] private string _scanSummary = "";

    public ObservableCollection<ScanFinding> TopFindings { get; } = [];

    public bool ShowScanHint => !IsScanning && !HasScan;

    public string ScanButtonText =>
        Loc.T(IsScanning ? "Scanning…" : HasScan ? "Scan again" : "Scan my PC");

    [RelayCommand]
    private async Task ScanAsync()
    {
        // Ignores repeat clicks while a scan runs, and any start once closing has begun.
        if (IsScanning || _closing)
        {
            return;
        }

        IsScanning = true;
        ScanPercent = 0;
        ScanStatus = Loc.T("Starting scan…");
        // The shared token lets Close cancel a running scan.
        var ct = _cts.Token;

        try
        {
            // Progress captures the UI synchronization context when it is created here, so this
            // callback updates bound properties on the UI thread.
            var progress = new Progress<ScanProgress>(p =>
            {
                if (_closing)
                {
                    return;
                }

                ScanPercent = p.Percent;
                ScanStatus = Loc.T(p.Step);
            });

            var scanner = _services.Core.Scanner;
            // Task.Run keeps the scan off the UI thread. Passing ct to Task.Run as well skips the
            // scan entirely if cancellation comes before it starts.
            var report = await Task.Run(() => scanner.ScanAsync(progress, ct), ct);
            // The wizard may have closed during the await, so the results are dropped then.
            if (_closing)
            {
                return;
            }

            ScanPercent = 100;
            Score = report.HealthScore;

            // Findings with Good severity are not problems; IssueCount counts all the rest, not
            // just the three shown.
            var problems = report.Findings
                .Where(f => f.Severity != FindingSeverity.Good)
                .ToList();
            IssueCount = problems.Count;

            TopFindings.Clear();
            // Picks three findings: by Severity descending, with ties broken by the larger
            // ScorePenalty.
            foreach (var f in problems
                         .OrderByDescending(f => f.Severity)
                         .ThenByDescending(f => f.ScorePenalty)
                         .Take(3))
            {
                TopFindings.Add(f);
            }

            // Example: 0 issues gives the all-clear, 1 uses the singular, 2 or 3 lists them all,
            // and 5 says "the top 3" because TopFindings holds only three.
            ScanSummary = IssueCount switch
            {
                0 => Loc.T("Everything we check looks great."),
                1 => Loc.T("We found 1 thing worth fixing:"),
                <= 3 => Loc.F("We found {0} things worth fixing:", IssueCount),
                _ => Loc.F("We found {0} things worth fixing – the top 3:", IssueCount),
            };

            ScanStatus = Loc.T("Scan complete");
            // Set after the results are filled in, so the button texts change only when the data
            // is complete.
            HasScan = true;
            Log.Info($"First-run scan: score {report.HealthScore}, {report.Findings.Count} findings");
        }
        catch (OperationCanceledException)
        {
            // Closing the wizard – nothing to report.
        }
        catch (Exception e)
        {
            Log.Error("First-run scan failed", e);
            ScanStatus = Loc.F("Scan failed: {0}", Loc.T(e.Message));
            _services.Toasts.Error(Loc.T("Scan failed"), Loc.T(e.Message));
        }
        finally
        {
            // In a finally so the busy flag clears after success, cancellation or failure, which
            // re-enables Next and Back.
            IsScanning = false;
        }
    }

    // ── Step 4: Before benchmark ───────────────────────────────────

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(BenchIdle), nameof(BenchShowResult))]
    private bool _isBenchmarking;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NextText), nameof(BenchIdle), nameof(BenchShowResult))]
    private bool _hasBenchResult;

    [ObservableProperty] private double _benchProgress;
    [ObservableProperty] private double _liveFps;
    [ObservableProperty] private string _benchStatus = Loc.F("{0} seconds · keep your PC idle while it runs", BenchmarkSeconds);
    [ObservableProperty] private double _beforeAvgFps;
    [ObservableProperty] private double _beforeLowFps;
    [ObservableProperty] private double _beforeStdDevMs;

    /// <summary>
    /// Exactly one view state shows at a time: idle (no run, no result), running, or result. During
    /// a run BenchIdle and BenchShowResult are both false.
    /// </summary>
    public bool BenchIdle => !IsBenchmarking && !HasBenchResult;

    public bool BenchShowResult => HasBenchResult && !IsBenchmarking;

    public string BenchButtonText => Loc.F("Run a {0} s Before benchmark", BenchmarkSeconds);

    [RelayCommand]
    private async Task RunBenchmarkAsync()
    {
        if (IsBenchmarking || _closing)
        {
            return;
        }

        // Linked to _cts, so either Close or CancelBenchmark cancels the run. It is stored in the
        // field so those methods can reach it.
        var cts = _benchCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
        var duration = TimeSpan.FromSeconds(BenchmarkSeconds);
        IsBenchmarking = true;
        BenchProgress = 0;
        LiveFps = 0;
        // Resetting the counter makes the first sample of each run update the readout.
        _sampleCounter = 0;
        BenchStatus = Loc.F("{0} s left", BenchmarkSeconds);

        var live = new Progress<BenchmarkSample>(s =>
        {
            if (_closing)
            {
                return;
            }

            // Example: 12 s elapsed of 30 gives 40. The clamp keeps late samples at 100.
            BenchProgress = Math.Clamp(s.ElapsedSeconds / duration.TotalSeconds * 100, 0, 100);

            // Refresh the live readout only on every fifth sample.
            if (_sampleCounter++ % 5 == 0)
            {
                LiveFps = s.CurrentFps;
                BenchStatus = Loc.F("{0:0} s left", Math.Max(0, Math.Ceiling(duration.TotalSeconds - s.ElapsedSeconds)));
            }
        });

        try
        {
            var bench = _services.Core.Benchmark;
            var ct = cts.Token;
            // Runs off the UI thread under the label "Before". The token is passed to both the
            // task and the benchmark.
            var result = await Task.Run(() => bench.RunAsync("Before", duration, live, ct), ct);

            if (_closing)
            {
                return;
            }

            // A failed save does not discard the run: its numbers are still shown, but _benchSaved
            // stays false, which changes the status text and the summary.
            try
            {
                bench.Save(result);
                _benchSaved = true;
            }
            catch (Exception e)
            {
                Log.Error("Could not save the Before benchmark", e);
                _services.Toasts.Warning(Loc.T("Benchmark not saved"), Loc.T(e.Message));
            }

            BenchProgress = 100;
            BeforeAvgFps = result.AvgFps;
            BeforeLowFps = result.OnePercentLowFps;
            BeforeStdDevMs = result.FrametimeStdDevMs;
            HasBenchResult = true;
            BenchStatus = Loc.T(_benchSaved ? "Before result saved – compare it with an After run later." : "Benchmark not saved");
            Log.Info($"First-run Before benchmark: avg {result.AvgFps:0.0} fps, 1% low {result.OnePercentLowFps:0.0}");
        }
        catch (OperationCanceledException)
        {
            // A cancel from CancelBenchmark while the wizard is open resets the progress bar. Any
            // HasBenchResult from an earlier run is kept.
            if (!_closing)
            {
                BenchProgress = 0;
                BenchStatus = Loc.T("Benchmark cancelled.");
            }
        }
        catch (Exception e)
        {
            Log.Error("First-run benchmark failed", e);
            BenchStatus = Loc.F("Benchmark failed: {0}", Loc.T(e.Message));
            _services.Toasts.Error(Loc.T("Benchmark failed"), Loc.T(e.Message));
        }
        finally
        {
            // The field is cleared before Dispose, so later cancel calls see null. The
            // ObjectDisposedException catches cover a cancel that races this block.
            IsBenchmarking = false;
            _benchCts = null;
            cts.Dispose();
        }
    }

    [RelayCommand]
    private void CancelBenchmark()
    {
        try
        {
            // Does nothing when no benchmark is running, because the field is null then.
            _benchCts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // Already finishing on its own.
        }
    }

    // ── Step 5: optimize ───────────────────────────────────────────

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ApplyButtonText), nameof(ShowNoCandidates))]
    private bool _hasCandidates;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowNoCandidates))]
    private bool _isLoadingTweaks;

    [ObservableProperty] private bool _isApplying;

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(NextText), nameof(CanApply))]
    private bool _tweaksDone;

    [ObservableProperty] private int _appliedCount;
    [ObservableProperty] private int _failedCount;
    [ObservableProperty] private int _rebootCount;
    [ObservableProperty] private string _optimizeStatus = "";

    public ObservableCollection<FirstRunTweakItem> Candidates { get; } = [];

    /// <summary>
    /// Also true after a failed load, since HasCandidates stays false. The user then sees the empty
    /// state and Next reads Continue.
    /// </summary>
    public bool ShowNoCandidates => _tweaksLoaded && !IsLoadingTweaks && !HasCandidates;

    public bool CanApply => HasCandidates && !TweaksDone;

    /// <summary>
    /// Reads Candidates.Count at the moment it is asked. LoadTweaksAsync raises the change after
    /// filling the list, because a collection change does not notify this property.
    /// </summary>
    public string ApplyButtonText => Candidates.Count switch
    {
        1 => Loc.T("Apply 1 safe tweak"),
        _ => Loc.F("Apply {0} safe tweaks", Candidates.Count),
    };

    /// <summary>
    /// Picks tweaks that are Safe, not Pro and not locked, then detects their state concurrently.
    /// It keeps those not already Applied, Mismatch or NotSupported as candidates.
    /// </summary>
    private async Task LoadTweaksAsync()
    {
        // Set before the first await, so leaving and re-entering the step during a load does not
        // start a second one.
        _tweaksLoaded = true;
        IsLoadingTweaks = true;
        OptimizeStatus = Loc.T("Checking what is already optimized…");

        try
        {
            var safe = _services.Core.Tweaks.All
                .Where(t => t.Risk == RiskLevel.Safe && !t.IsPro && !_services.Tweaks.IsLocked(t))
                .ToList();

            // Task.WhenAll returns results in input order, so states[i] belongs to safe[i] in the
            // loop below.
            var states = await Task.WhenAll(safe.Select(t => _services.Tweaks.DetectAsync(t)));
            if (_closing)
            {
                return;
            }

            Candidates.Clear();
            for (var i = 0; i < safe.Count; i++)
            {
                // Already-applied tweaks are done, and ones this PC can't take – nothing for the wizard to do there.
                if (states[i] is TweakState.Applied or TweakState.Mismatch or TweakState.NotSupported)
                {
                    continue;
                }

                Candidates.Add(new FirstRunTweakItem(safe[i]));
            }

            HasCandidates = Candidates.Count > 0;
            OnPropertyChanged(nameof(ApplyButtonText));
            OptimizeStatus = HasCandidates
                ? Loc.T("A restore point is created first. Each tweak can be undone in the Undo Center.")
                : Loc.T("Every safe tweak is already applied on this PC – nothing to do here.");
        }
        catch (Exception e)
        {
            Log.Error("First-run: could not load tweaks", e);
            OptimizeStatus = Loc.F("Could not load tweaks: {0}", Loc.T(e.Message));
        }
        finally
        {
            IsLoadingTweaks = false;
            // NextText also reads _tweaksLoaded and Candidates, which do not notify, so it is
            // raised here once loading ends either way.
            OnPropertyChanged(nameof(NextText));
        }
    }

    [RelayCommand]
    private async Task ApplyTweaksAsync()
    {
        if (IsApplying || TweaksDone || !HasCandidates || _closing)
        {
            return;
        }

        var ct = _cts.Token;
        IsApplying = true;
        var ok = 0;
        var failed = 0;
        var reboot = 0;

        try
        {
            // If the restore point throws, the catch below reports it and no tweak is touched.
            // TweaksDone stays false, so Apply can be tried again.
            OptimizeStatus = Loc.T("Creating a Windows restore point…");
            // Always first: a failed restore point aborts the whole batch.
            await _services.Tweaks.EnsureRestorePointAsync();

            // Tweaks apply one at a time in list order, so each row's status changes in sequence.
            // Cancellation is checked before each one starts.
            foreach (var item in Candidates)
            {
                if (ct.IsCancellationRequested)
                {
                    break;
                }

                item.Status = FirstRunTweakStatus.Working;
                OptimizeStatus = Loc.F("Applying {0}…", item.Name);

                var result = await _services.Tweaks.ApplyAsync(item.Tweak, true);
                if (result.Success)
                {
                    ok++;
                    if (item.Tweak.RequiresReboot)
                    {
                        reboot++;
                    }

                    item.Status = FirstRunTweakStatus.Done;
                    item.Message = Loc.T(item.Tweak.RequiresReboot ? "Applied · restart to finish" : "Applied");
                }
                else
                {
                    failed++;
                    item.Status = FirstRunTweakStatus.Failed;
                    item.Message = Loc.T(result.Message);
                }

                // Let the live progress read as motion while still staying safe to cancel.
                if (Motion.Enabled && !ct.IsCancellationRequested)
                {
                    try
                    {
                        // The pause uses ct so Close cuts it short; a cancel here ends the loop.
                        await Task.Delay(140, ct);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }

            // On cancellation (the wizard is closing), the counts and toasts are skipped. Tweaks
            // already applied stay applied.
            if (ct.IsCancellationRequested)
            {
                return;
            }

            AppliedCount = ok;
            FailedCount = failed;
            RebootCount = reboot;
            // Makes Apply one-shot: CanApply turns false, the guard above rejects reruns, and Next
            // reads Continue.
            TweaksDone = true;

            // Examples: ok 3, failed 0, reboot 1 gives "Done – 3 tweaks applied. Restart your PC
            // to finish."; ok 0, failed 2 gives the none-applied text; ok 2, failed 1 gives "2
            // applied, 1 failed."
            OptimizeStatus = failed switch
            {
                0 => (ok == 1 ? Loc.T("Done – 1 tweak applied.") : Loc.F("Done – {0} tweaks applied.", ok))
                    + (reboot > 0 ? Loc.T(" Restart your PC to finish.") : ""),
                _ when ok == 0 => Loc.T("No tweak could be applied. Details are in the list above."),
                _ => Loc.F("{0} applied, {1} failed.", ok, failed)
                    + (reboot > 0 ? Loc.T(" Restart your PC to finish.") : ""),
            };

            if (ok > 0)
            {
                _services.Toasts.Success(
                    ok == 1 ? Loc.T("1 safe tweak applied") : Loc.F("{0} safe tweaks applied", ok),
                    Loc.T("Undo any of them in the Undo Center."));
            }

            if (failed > 0)
            {
                _services.Toasts.Warning(
                    failed == 1 ? Loc.T("1 tweak not applied") : Loc.F("{0} tweaks not applied", failed),
                    Loc.T("See the Optimize page for details."));
            }
        }
        catch (Exception e)
        {
            Log.Error("First-run: applying tweaks failed", e);
            OptimizeStatus = Loc.F("Something went wrong: {0}", Loc.T(e.Message));
            _services.Toasts.Error(Loc.T("Applying tweaks failed"), Loc.T(e.Message));
        }
        finally
        {
            // Cleared in all cases, re-enabling Next and Back through OnBusyChanged.
            IsApplying = false;
        }
    }

    // ── Step 6: summary ────────────────────────────────────────────

    public ObservableCollection<FirstRunSummaryItem> Summary { get; } = [];

    [ObservableProperty] private string _doneHeadline = Loc.T("You're all set.");
    [ObservableProperty] private string _doneText = "";
    [ObservableProperty] private string _benchmarkButtonText = Loc.T("Run the After benchmark");

    /// <summary>
    /// Rebuilt on each entry to the done step from the state left by the earlier steps. A skipped
    /// step shows an unchecked row instead of a result.
    /// </summary>
    private void BuildSummary()
    {
        Summary.Clear();
        // The current culture formats FPS as whole numbers, so 143.6 shows as "144".
        var p = CultureInfo.CurrentCulture;

        // Issue text: none for 0, singular for 1, the count otherwise. Example: score 72 with 4
        // issues gives "PC scanned – health score 72/100, 4 things worth fixing".
        Summary.Add(HasScan
            ? new FirstRunSummaryItem(true, Loc.F("PC scanned – health score {0}/100", Score)
                + (IssueCount == 1 ? Loc.T(", 1 thing worth fixing")
                    : IssueCount > 1 ? Loc.F(", {0} things worth fixing", IssueCount) : ""))
            : new FirstRunSummaryItem(false, Loc.T("Scan skipped – run it any time from the Dashboard")));

        // Tests _benchSaved, so a run that measured but failed to save shows as unchecked
        // "Benchmark not saved" rather than skipped.
        Summary.Add(_benchSaved
            ? new FirstRunSummaryItem(true, Loc.F("Before benchmark saved – {0} FPS average, 1% low {1} FPS",
                BeforeAvgFps.ToString("0", p), BeforeLowFps.ToString("0", p)))
            : new FirstRunSummaryItem(false, Loc.T(HasBenchResult ? "Benchmark not saved" : "Before benchmark skipped")));

        // When nothing was applied, TweaksDone tells a batch that ran with no successes apart from
        // a step that was skipped.
        Summary.Add(AppliedCount > 0
            ? new FirstRunSummaryItem(true, AppliedCount == 1
                ? Loc.T("1 safe tweak applied – undo it in the Undo Center")
                : Loc.F("{0} safe tweaks applied – undo any of them in the Undo Center", AppliedCount))
            : new FirstRunSummaryItem(false, Loc.T(TweaksDone ? "No tweaks applied" : "Tweaks skipped – browse them on the Optimize page")));

        if (RebootCount > 0)
        {
            // This restart reminder passes null instead of true or false and appears only when at
            // least one applied tweak needs a reboot.
            Summary.Add(new FirstRunSummaryItem(null, RebootCount == 1
                ? Loc.T("Restart your PC to finish 1 tweak before benchmarking again")
                : Loc.F("Restart your PC to finish {0} tweaks before benchmarking again", RebootCount)));
        }

        // The After prompt only makes sense when there is both a saved Before result and at least
        // one applied tweak to compare.
        if (_benchSaved && AppliedCount > 0)
        {
            // Three outcomes: a saved Before run plus applied tweaks prompts for the After run; a
            // saved run alone points to the Benchmark page; with nothing saved, the text advises
            // measuring first next time.
            DoneHeadline = Loc.T("Now see the difference.");
            DoneText = Loc.T("Run the After benchmark with the same settings. Differences under 5% are normal run-to-run variation.");
            BenchmarkButtonText = Loc.T("Run the After benchmark");
        }
        else if (_benchSaved)
        {
            DoneHeadline = Loc.T("You're all set.");
            DoneText = Loc.T("Apply tweaks on the Optimize page whenever you like, then run the After benchmark to compare.");
            BenchmarkButtonText = Loc.T("Open Benchmark");
        }
        else
        {
            DoneHeadline = Loc.T("You're all set.");
            DoneText = Loc.T("Measure first next time: run a Before benchmark, apply tweaks, then run After to see what really changed.");
            BenchmarkButtonText = Loc.T("Open Benchmark");
        }
    }
}
