/*
 * Drives the benchmark page. It runs either a built-in test (Pulse mode) or an in-game capture of
 * a chosen process, reports live samples while a run is in progress, and saves each result.
 * Results are tagged with a label that combines the run kind and the source. Runs are matched by
 * that label to fill the Before/After comparison table, the verdict, the recent-history list and a
 * per-source trend chart. A share flow turns the latest pair into a result card. It opens at once
 * with registry-based specs and swaps in scanned hardware names once a background scan returns
 * them.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Controls;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Benchmark;

namespace AlsaLia.App.ViewModels;

public sealed partial class BenchmarkViewModel : PageViewModel
{
    /// <summary>
    /// Passes the page title, icon glyph and tagline to the base page, then builds the four
    /// comparison rows. It also copies the current license state into IsPro.
    /// </summary>
    public BenchmarkViewModel(AppServices services)
        : base(services, "Benchmark", "\uE9D2", "Measure before and after. See the difference yourself.")
    {
        // The row order is fixed, and UpdateComparison addresses rows by index: 0 is average FPS,
        // 1 is the 1% low, 2 is the 0.1% low and 3 is frametime deviation. Inserting or reordering
        // rows here changes what each index updates.
        Metrics = new ObservableCollection<MetricRowViewModel>
        {
            new(Loc.T("Average FPS"), "fps", higherIsBetter: true, decimals: 0,
                tooltip: Loc.T("Average frames per second over the whole run.")),
            new(Loc.T("1% low"), "fps", higherIsBetter: true, decimals: 0,
                tooltip: Loc.T("1% low (avg of slowest 1%): the average FPS of the slowest 1% of frames. Shows how bad the dips feel.")),
            new(Loc.T("0.1% low"), "fps", higherIsBetter: true, decimals: 0,
                tooltip: Loc.T("0.1% low (avg of slowest 0.1%): the average FPS of the slowest 0.1% of frames – the worst stutters.")),
            new(Loc.T("Frametime stability (σ)"), "ms", higherIsBetter: false, decimals: 2,
                tooltip: Loc.T("Standard deviation of frametimes. Lower means more even frame pacing.")),
        };

        IsPro = services.License.IsPro;
        // The license event can fire off the UI thread, so IsPro is assigned through the
        // dispatcher. If no application is current, the update is skipped. The handler stays
        // subscribed for the lifetime of the license service.
        services.License.LicenseChanged += (_, _) =>
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => IsPro = services.License.IsPro);
    }

    /// <summary>
    /// These are the two values ModeIndex can take. Every mode check compares against ModeGame, so
    /// any value other than 1 behaves as Pulse mode.
    /// </summary>
    private const int ModePulse = 0;
    private const int ModeGame = 1;

    /// <summary>Where to grab PresentMon if the bundled copy can't run.</summary>
    public const string PresentMonDownloadUrl = "https://github.com/GameTechDev/PresentMon/releases";

    // ---- state -----------------------------------------------------------

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Set on the first navigation so that history is read only once. OnIsProChanged also checks
    /// it, so it does not rebuild a chart before any history has been loaded.
    /// </summary>
    private bool _historyLoaded;

    /// <summary>In-game capture service (bundled PresentMon).</summary>
    private IInGameBenchmarkService? InGame => Services.Core.InGameBenchmark;

    /// <summary>Length of one run. Longer runs are steadier but slower to repeat.</summary>
    public int[] DurationOptions { get; } = [15, 30, 60];

    // Live numbers change too fast to read; the FPS readout is updated only on every fifth sample.
    private int _sampleCounter;

    /// <summary>Real per-frame delivery times streaming in while a game run is in progress.</summary>
    public ObservableCollection<double> LiveFrametimes { get; } = [];

    /// <summary>
    /// Read once when a run starts, so changing it mid-run does not affect that run. The 60 default
    /// matches the longest entry in DurationOptions.
    /// </summary>
    [ObservableProperty] private int _durationSeconds = 60;
    /// <summary>
    /// Toggling this refreshes every command's CanExecute through OnIsRunningChanged. That disables
    /// the run, refresh and share buttons and enables Cancel while a run is active.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanShare))] private bool _isRunning;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _runningLabel = "";
    [ObservableProperty] private string _remainingText = "";

    /// <summary>
    /// Throttled readouts fed from the progress callback in RunAsync. HasLiveData stays true after
    /// the first run starts, so the last values remain on screen.
    /// </summary>
    [ObservableProperty] private double _liveFps;
    [ObservableProperty] private double _liveFrametime;
    [ObservableProperty] private bool _hasLiveData;

    /// <summary>
    /// The comparison halves. Each is the latest saved result whose label matches the kind and the
    /// current source, or a run that has just finished for that same source.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBefore), nameof(BeforeCaption), nameof(CanShare))]
    private BenchmarkResult? _before;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasAfter), nameof(AfterCaption), nameof(CanShare))]
    private BenchmarkResult? _after;

    /// <summary>Metric rows shown in the comparison table.</summary>
    public ObservableCollection<MetricRowViewModel> Metrics { get; }

    /// <summary>
    /// This first text matches the Pulse-mode prompt in UpdateComparison. It is replaced as soon as
    /// the first comparison is computed.
    /// </summary>
    [ObservableProperty] private string _verdict = Loc.T("Run a “Before” benchmark, apply tweaks on the Optimize page, then run “After”.");
    /// <summary>
    /// HistoryPoints feeds the trend chart, History holds the newest 20 runs from every source, and
    /// HistorySources fills the chart's source menu.
    /// </summary>
    public ObservableCollection<HistoryChartPoint> HistoryPoints { get; } = [];
    public ObservableCollection<BenchmarkHistoryItem> History { get; } = [];
    public ObservableCollection<HistorySourceOption> HistorySources { get; } = [];

    // ---- game mode (Pro) ----------------------------------------------------

    /// <summary>Changes smaller than this percentage count as run-to-run variation.</summary>
    private const double VariationPercent = 5d;

    /// <summary>Running games the in-game tool can capture.</summary>
    public ObservableCollection<GameProcessOption> GameProcesses { get; } = [];

    /// <summary>Pro unlocks game measuring. Refreshed as soon as the license changes.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsGameLocked), nameof(IsGameToolMissing), nameof(IsGameReady), nameof(IsHistoryLocked))]
    private bool _isPro;

    /// <summary>0 = AlsaLia Pulse, 1 = In game.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsGameMode), nameof(IsPulseMode), nameof(IsGameLocked), nameof(IsGameToolMissing), nameof(IsGameReady), nameof(EmptyGraphText), nameof(MethodNote))]
    private int _modeIndex;

    /// <summary>
    /// Changing the picked process reloads the comparison for that game and refreshes the run
    /// commands.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelectedProcess))]
    private GameProcessOption? _selectedProcess;
    [ObservableProperty] private bool _isRefreshingProcesses;
    [ObservableProperty] private bool _hasNoGameProcesses;

    /// <summary>
    /// A null key in the selected option means Pulse runs. Changing the selection rebuilds the
    /// chart for that source.
    /// </summary>
    [ObservableProperty] private HistorySourceOption? _selectedHistorySource;

    /// <summary>
    /// Chart state written only by RebuildHistoryChart.
    /// </summary>
    [ObservableProperty] private bool _hasHistoryChart;
    [ObservableProperty] private bool _isHistorySample;
    [ObservableProperty] private string _historySummary = "";

    /// <summary>
    /// Share-card state. _specsCache holds the formatted scanned specs once a scan succeeds.
    /// _specsTask is the single in-flight or finished scan, so repeated shares do not start
    /// parallel scans.
    /// </summary>
    [ObservableProperty] private bool _isShareOpen;
    [ObservableProperty] private ResultCardData? _shareCard;
    [ObservableProperty] private bool _isShareBusy;
    private string? _specsCache;
    private Task? _specsTask;

    /// <summary>Friendly names for well-known game executables.</summary>
    private static readonly Dictionary<string, string> GameNames = new(StringComparer.OrdinalIgnoreCase)
    {
        ["cs2"] = "Counter-Strike 2",
        ["VALORANT-Win64-Shipping"] = "VALORANT",
        ["FortniteClient-Win64-Shipping"] = "Fortnite",
        ["r5apex"] = "Apex Legends",
        ["r5apex_dx12"] = "Apex Legends",
        ["RocketLeague"] = "Rocket League",
        ["Overwatch"] = "Overwatch 2",
        ["RainbowSix"] = "Rainbow Six Siege",
        ["dota2"] = "Dota 2",
        ["GTA5"] = "GTA V",
        ["Marvel-Win64-Shipping"] = "Marvel Rivals",
        ["RobloxPlayerBeta"] = "Roblox",
        ["League of Legends"] = "League of Legends",
    };

    /// <summary>
    /// Captions show when each saved run was made and how long it lasted, or a prompt when that
    /// half is missing.
    /// </summary>
    public string? BeforeCaption => Before is null ? Loc.T("Not measured yet") : Describe(Before);
    public string? AfterCaption => After is null ? Loc.T("Run after applying tweaks") : Describe(After);
    public string VariationCaption => Loc.T("Differences under 5% are within normal run-to-run variation. Run 2–3 times for a reliable result.");

    /// <summary>
    /// Uses the culture's short general date/time plus whole seconds. For example, a 30-second run
    /// shows its local date and time followed by "· 30 s".
    /// </summary>
    private static string Describe(BenchmarkResult r) =>
        $"{r.RunAt.LocalDateTime.ToString("g", System.Globalization.CultureInfo.CurrentCulture)} · {(int)r.Duration.TotalSeconds} s";

    public bool HasBefore => Before is not null;
    public bool HasAfter => After is not null;

    /// <summary>
    /// Game mode is on only when ModeIndex is exactly ModeGame.
    /// </summary>
    public bool IsGameMode => ModeIndex == ModeGame;
    public bool IsPulseMode => !IsGameMode;

    /// <summary>Game mode without Pro: the upgrade card is shown instead of the game picker.</summary>
    public bool IsGameLocked => IsGameMode && !IsPro;

    /// <summary>Pro game mode, but the bundled PresentMon tool is not available.</summary>
    public bool IsGameToolMissing => IsGameMode && IsPro && !IsInGameAvailable;

    /// <summary>
    /// These three flags are mutually exclusive in game mode: not Pro, Pro without the tool, or Pro
    /// with the tool. All three are false in Pulse mode.
    /// </summary>
    public bool IsGameReady => IsGameMode && IsPro && IsInGameAvailable;

    /// <summary>Without Pro the history chart may show sample data.</summary>
    public bool IsHistoryLocked => !IsPro;

    /// <summary>True when the bundled PresentMon tool was found.</summary>
    public bool IsInGameAvailable => SafeInGame(s => s.IsAvailable, false);

    /// <summary>Why the tool is missing, when it is.</summary>
    public string InGameUnavailableReason =>
        Loc.T(SafeInGame(s => s.UnavailableReason, null)
              ?? "AlsaLia could not prepare its FPS tool. Make sure AlsaLia runs as administrator and that your antivirus did not block PresentMon.exe, then try again.");

    /// <summary>The bundled tools folder.</summary>
    public string ToolsFolderText => Path.Combine(AppContext.BaseDirectory, "tools");

    /// <summary>
    /// Empty-graph text and the method note both follow ModeIndex, which raises change
    /// notifications for them.
    /// </summary>
    public string EmptyGraphText => IsGameMode
        ? Loc.T("Pick your game, then press “Run Before” while you play.")
        : Loc.T("Press “Run Before” to start the AlsaLia Pulse test.");

    public string MethodNote => IsGameMode
        ? Loc.T("Captured in your game with Intel PresentMon (reads Windows frame events – safe with anti-cheat). Play the same scene for every run.")
        : Loc.T("AlsaLia Pulse measures how consistently your PC delivers game-loop frames. In-game results vary.");

    /// <summary>True once a process is picked.</summary>
    public bool HasSelectedProcess => SelectedProcess is not null;

    /// <summary>null = AlsaLia Pulse (no game source).</summary>
    private string? CurrentSource => IsGameMode ? SelectedProcess?.ProcessName : null;

    /// <summary>
    /// Lookups ignore case. A process with no entry in the table keeps its raw process name.
    /// </summary>
    public static string FriendlyGameName(string processName) =>
        GameNames.TryGetValue(processName, out var name) ? name : processName;

    /// <summary>
    /// A null source always stands for Pulse runs. Any other value is treated as a game process
    /// name.
    /// </summary>
    private static string FriendlySourceName(string? source) =>
        source is null ? "AlsaLia Pulse" : FriendlyGameName(source);

    /// <summary>Reads an in-game accessor without throwing before the tool has been probed.</summary>
    private T? SafeInGame<T>(Func<IInGameBenchmarkService, T?> f, T? fallback)
    {
        // Returns the fallback both when no in-game service is registered and when the accessor
        // throws. That lets the availability bindings be evaluated at any time.
        try
        {
            var s = InGame;
            return s is null ? fallback : f(s);
        }
        catch (Exception)
        {
            return fallback;
        }
    }

    /// <summary>
    /// Blocked during a run and while a refresh is already under way. This keeps two refreshes from
    /// clearing and refilling GameProcesses at once.
    /// </summary>
    private bool CanRefreshProcesses() => !IsRefreshingProcesses && !IsRunning;

    [RelayCommand(CanExecute = nameof(CanRefreshProcesses))]
    private async Task RefreshProcessesAsync()
    {
        // Without an in-game service there is nothing to list, so the busy flag is never set.
        var inGame = InGame;
        if (inGame is null) return;
        // The command's CanExecute reads this flag, so the notification right after it greys the
        // button out for the duration of the refresh.
        IsRefreshingProcesses = true;
        RefreshProcessesCommand.NotifyCanExecuteChanged();
        try
        {
            // Let the bindings re-read the tool's availability.
            OnPropertyChanged(nameof(IsInGameAvailable));
            OnPropertyChanged(nameof(IsGameToolMissing));
            OnPropertyChanged(nameof(IsGameReady));

            // The process listing runs on a worker thread. GameProcesses is then cleared and
            // refilled after the await, back on the calling context.
            var names = await Task.Run(inGame.GetCandidateProcesses);

            // Remembers the current pick by process name. If that process is still running after
            // the refresh, the same entry stays selected; otherwise the first entry is picked, or
            // none when the list is empty.
            var keep = SelectedProcess?.ProcessName;
            GameProcesses.Clear();
            foreach (var name in names)
                GameProcesses.Add(new GameProcessOption(name, FriendlyGameName(name) + "  (" + name + ".exe)"));

            SelectedProcess = GameProcesses
                                  .FirstOrDefault(p => string.Equals(p.ProcessName, keep, StringComparison.OrdinalIgnoreCase))
                              ?? GameProcesses.FirstOrDefault();

            // Drives the empty-list message. An exception leaves the previous value as it was.
            HasNoGameProcesses = GameProcesses.Count == 0;
        }
        catch (Exception ex)
        {
            Log.Error("Could not list game processes", ex);
            Toasts.Error(Loc.T("Could not list running games"), Loc.T(ex.Message));
        }
        finally
        {
            // Runs on success and on failure alike, so the refresh button is always re-enabled.
            IsRefreshingProcesses = false;
            RefreshProcessesCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// Opens the download page constant through the app's link service, together with a display
    /// label.
    /// </summary>
    [RelayCommand]
    private void OpenPresentMonDownload() => Services.Links.Open(PresentMonDownloadUrl, "PresentMon download page");

    /// <summary>
    /// Every visit starts a process refresh when game mode is ready and the list is empty. The
    /// comparison and history are read only on the first visit; later runs refresh them directly.
    /// </summary>
    public override Task OnNavigatedToAsync()
    {
        if (IsGameReady && GameProcesses.Count == 0 && !IsRefreshingProcesses)
            _ = RefreshProcessesAsync();

        // The flag is set before loading, so a failed load is not retried on later visits. Only an
        // error toast is shown.
        if (_historyLoaded) return Task.CompletedTask;
        _historyLoaded = true;
        try
        {
            LoadComparisonForCurrentSource();
            ReloadHistory();
        }
        catch (Exception ex)
        {
            Toasts.Error(Loc.T("Could not load benchmark history"), Loc.T(ex.Message));
        }
        return Task.CompletedTask;
    }

    /// <summary>Pick the latest Before/After for the current source (game mode requires a selected process).</summary>
    private void LoadComparisonForCurrentSource()
    {
        // In game mode with no picked process there is no source to match. Both halves are cleared
        // instead of falling back to Pulse results.
        if (IsGameMode && SelectedProcess is null)
        {
            Before = After = null;
            UpdateComparison();
            return;
        }

        try
        {
            var source = CurrentSource;
            // LastOrDefault picks the last matching entry in the history's own order. For example,
            // two "Before" runs for the same game means the later-listed one wins.
            var all = Services.Core.Benchmark.History;
            Before = all.LastOrDefault(h => Matches(h, "Before", source));
            After  = all.LastOrDefault(h => Matches(h, "After", source));
        }
        catch (Exception ex)
        {
            Log.Error("Could not load benchmark comparison", ex);
            Before = After = null;
        }
        // Called even after a failed read, so the table and verdict reflect the cleared halves.
        UpdateComparison();
    }

    /// <summary>
    /// Both the kind and the source must match, ignoring case. A null source only matches a null
    /// source, so Pulse runs never pair with game runs.
    /// </summary>
    private static bool Matches(BenchmarkResult r, string kind, string? source)
    {
        var (k, src) = BenchmarkStats.ParseLabel(r.Label);
        return k.Equals(kind, StringComparison.OrdinalIgnoreCase)
               && string.Equals(src, source, StringComparison.OrdinalIgnoreCase);
    }

    // ---- benchmarking ------------------------------------------------------

    /// <summary>Run buttons stay disabled in game mode until Pro is on and a process is picked.</summary>
    private bool CanRun()
    {
        // Pulse mode needs nothing beyond "not running". Game mode also needs Pro, the tool and a
        // picked process.
        if (IsRunning) return false;
        if (!IsGameMode) return true;
        return IsPro && IsInGameAvailable && SelectedProcess is not null;
    }

    /// <summary>
    /// Both run commands share CanRun and differ only in the kind string that becomes part of the
    /// saved label.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task RunBeforeAsync() => RunAsync("Before");

    [RelayCommand(CanExecute = nameof(CanRun))]
    private Task RunAfterAsync() => RunAsync("After");

    private bool CanCancel() => IsRunning;

    /// <summary>
    /// Signals the running capture through its token. The cancellation then surfaces in RunAsync as
    /// an OperationCanceledException.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanCancel))]
    private void Cancel() => _cts?.Cancel();

    /// <summary>
    /// Every command whose CanExecute depends on IsRunning, IsPro, the mode or the selection is
    /// notified here, so callers only need one call.
    /// </summary>
    private void RefreshCommands()
    {
        RunBeforeCommand.NotifyCanExecuteChanged();
        RunAfterCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        RefreshProcessesCommand.NotifyCanExecuteChanged();
        ShareCommand.NotifyCanExecuteChanged();
    }

    partial void OnIsRunningChanged(bool value) => RefreshCommands();

    partial void OnBeforeChanged(BenchmarkResult? value) => ShareCommand.NotifyCanExecuteChanged();

    partial void OnAfterChanged(BenchmarkResult? value) => ShareCommand.NotifyCanExecuteChanged();

    /// <summary>
    /// Always refreshes the commands. The chart is rebuilt only after history exists, because IsPro
    /// decides whether sample data replaces real points.
    /// </summary>
    partial void OnIsProChanged(bool value)
    {
        RefreshCommands();
        if (!_historyLoaded) return;
        RebuildHistoryChart();
        if (IsGameReady && GameProcesses.Count == 0 && !IsRefreshingProcesses)
            _ = RefreshProcessesAsync();
    }

    /// <summary>
    /// The tool availability is computed, so it is re-raised here before it is tested. Switching
    /// into ready game mode with an empty list starts a refresh. Then the comparison, chart source
    /// and commands are updated for the new mode.
    /// </summary>
    partial void OnModeIndexChanged(int value)
    {
        OnPropertyChanged(nameof(IsInGameAvailable));
        OnPropertyChanged(nameof(InGameUnavailableReason));
        OnPropertyChanged(nameof(IsGameToolMissing));
        OnPropertyChanged(nameof(IsGameReady));
        if (IsGameMode && IsPro && IsInGameAvailable && GameProcesses.Count == 0)
            _ = RefreshProcessesAsync();
        LoadComparisonForCurrentSource();
        // Switches the chart to the new mode's source only if that source already has an entry.
        // Otherwise the user's current graph stays selected.
        SelectHistorySource(CurrentSource);
        RefreshCommands();
    }

    /// <summary>
    /// In Pulse mode the picked process does not affect the source, so the comparison is reloaded
    /// only in game mode.
    /// </summary>
    partial void OnSelectedProcessChanged(GameProcessOption? value)
    {
        if (IsGameMode) LoadComparisonForCurrentSource();
        RefreshCommands();
    }

    partial void OnSelectedHistorySourceChanged(HistorySourceOption? value) => RebuildHistoryChart();

    /// <summary>
    /// Snapshots the mode and process at the start so the label, capture and final checks all refer
    /// to the same source. The run is saved in every success case, but it is attached to
    /// Before/After only if the user is still viewing that same source when it ends.
    /// </summary>
    private async Task RunAsync(string kind)
    {
        // CanRun is repeated because this method can be reached while a run is already active.
        // Returning early keeps a second run from starting.
        if (!CanRun()) return;

        var gameMode = IsGameMode;
        var process = gameMode ? SelectedProcess?.ProcessName : null;
        if (gameMode && process is null) return;

        // The label carries the kind and source together. Matches and ParseLabel later split it to
        // pair runs and build the chart.
        var label = BenchmarkStats.MakeLabel(kind, process);
        // A new source for each run. Cancel reaches it through the field, and the finally block
        // disposes it and sets the field to null.
        _cts = new CancellationTokenSource();
        var duration = TimeSpan.FromSeconds(DurationSeconds);
        IsRunning = true;
        // The kind is localized and then upper-cased in the current culture for the running
        // banner. Game runs also append the upper-cased friendly game name.
        var prefix = Loc.T(kind).ToUpper(System.Globalization.CultureInfo.CurrentCulture);
        RunningLabel = gameMode ? prefix + " · " + FriendlyGameName(process!).ToUpper(System.Globalization.CultureInfo.CurrentCulture) : prefix;
        Progress = 0;
        LiveFps = 0;
        LiveFrametime = 0;
        _sampleCounter = 0;
        LiveFrametimes.Clear();
        HasLiveData = true;
        // Game mode waits for the first frame before a countdown makes sense. Pulse mode starts
        // counting immediately from the chosen duration.
        RemainingText = gameMode ? Loc.T("Waiting for frames…") : Loc.F("{0} s left", DurationSeconds);

        // Progress<T> posts each callback to the context it was created on, so these collection
        // and property updates happen back on the creating context.
        var live = new Progress<BenchmarkSample>(s =>
        {
            LiveFrametimes.Add(s.FrametimeMs);
            // The live graph keeps only the latest 600 frametimes. The 601st sample removes the
            // oldest one.
            if (LiveFrametimes.Count > 600) LiveFrametimes.RemoveAt(0);

            // Progress is elapsed time as a share of the chosen duration. For example, 15 s into a
            // 60 s run gives 25. The value is clamped to 0–100 so late samples cannot overshoot.
            Progress = Math.Clamp(s.ElapsedSeconds / duration.TotalSeconds * 100d, 0, 100);

            // The post-increment means samples 0, 5, 10 and so on update the readouts. For
            // example, 12 samples give 3 updates.
            if (_sampleCounter++ % 5 == 0)
            {
                LiveFps = s.CurrentFps;
                LiveFrametime = s.FrametimeMs;
                // Remaining time is rounded up and never goes below zero. For example, 60 − 14.2 =
                // 45.8 shows "46 s left".
                RemainingText = Loc.F("{0:0} s left", Math.Max(0, Math.Ceiling(duration.TotalSeconds - s.ElapsedSeconds)));
            }
        });

        try
        {
            var bench = Services.Core.Benchmark;
            var token = _cts.Token;

            BenchmarkResult result;
            if (gameMode)
            {
                var inGame = InGame ?? throw new InvalidOperationException("In-game benchmarking is not available.");
                // The token is also passed to Task.Run, so a cancel before the work starts throws
                // OperationCanceledException. That is reported as a cancellation, not as a
                // failure.
                result = await Task.Run(() => inGame.CaptureAsync(process!, label, duration, live, token), token);
            }
            else
            {
                result = await Task.Run(() => bench.RunAsync(label, duration, live, token), token);
            }
            // Saved before any UI bookkeeping, so the run enters history even if it does not
            // belong to the current comparison.
            bench.Save(result);

            // Only attach this run to the comparison it belongs to.
            if (string.Equals(CurrentSource, process, StringComparison.OrdinalIgnoreCase) && IsGameMode == gameMode)
            {
                // For a Pulse run, process is null and CurrentSource is null in Pulse mode, so the
                // check passes as long as the mode is unchanged.
                if (kind == "Before") Before = result;
                else After = result;
            }

            // Reloading history refreshes the recent list, the source menu and the chart.
            // UpdateComparison recomputes the table and verdict from whatever Before and After now
            // hold.
            Progress = 100;
            ReloadHistory();
            UpdateComparison();

            Log.Info($"Benchmark {label}: avg {result.AvgFps:0.0} fps, 1% low {result.OnePercentLowFps:0.0}, 0.1% low {result.PointOnePercentLowFps:0.0}");
            Toasts.Success(Loc.F("{0} benchmark complete", Loc.T(kind)),
                Loc.F("{0:0} FPS average · 1% low {1:0} FPS", result.AvgFps, result.OnePercentLowFps));
        }
        catch (OperationCanceledException)
        {
            // Cancellation gets a short info toast instead of an error, and nothing is saved.
            Toasts.Show(Loc.T("Benchmark cancelled"), kind: ToastKind.Info, seconds: 4.5);
        }
        catch (Exception ex)
        {
            Log.Error("Benchmark " + label + " failed", ex);
            Toasts.Error(Loc.T(gameMode ? "In-game capture failed" : "Benchmark failed"), Loc.T(ex.Message));
        }
        finally
        {
            // IsRunning is cleared first, which re-enables the commands through
            // OnIsRunningChanged. The token source is then disposed and the field is set to null.
            IsRunning = false;
            RunningLabel = "";
            RemainingText = "";
            _cts.Dispose();
            _cts = null;
        }
    }

    /// <summary>
    /// A failed read leaves an empty list. The recent list, source menu and chart then all rebuild
    /// as empty instead of keeping stale entries.
    /// </summary>
    private void ReloadHistory()
    {
        IReadOnlyList<BenchmarkResult> all;
        try { all = Services.Core.Benchmark.History; }
        catch (Exception ex)
        {
            Log.Error("Could not read benchmark history", ex);
            all = Array.Empty<BenchmarkResult>();
        }

        History.Clear();
        // Shows the newest 20 runs from every source, each named by its friendly source.
        foreach (var h in all.OrderByDescending(h => h.RunAt).Take(20))
        {
            History.Add(new BenchmarkHistoryItem(h, FriendlySourceName(BenchmarkStats.ParseLabel(h.Label).Source)));
        }

        // The sources are rebuilt before the chart because RebuildHistoryChart filters by the
        // selected source.
        RebuildHistorySources(all);
        RebuildHistoryChart();
    }

    /// <summary>
    /// Feeds each row a nullable before and after value, so a missing half clears that side. The
    /// verdict then compares 1% lows against VariationPercent.
    /// </summary>
    private void UpdateComparison()
    {
        Metrics[0].Set(Before?.AvgFps, After?.AvgFps);
        Metrics[1].Set(Before?.OnePercentLowFps, After?.OnePercentLowFps);
        Metrics[2].Set(Before?.PointOnePercentLowFps, After?.PointOnePercentLowFps);
        Metrics[3].Set(Before?.FrametimeStdDevMs, After?.FrametimeStdDevMs);

        OnPropertyChanged(nameof(AfterCaption));

        // With one or both halves missing, the verdict only prompts for the next step. Game mode
        // gets a prompt that asks for the same scene.
        if (Before is null || After is null)
        {
            Verdict = Before is null
                ? (IsGameMode
                    ? Loc.T("Run “Before” while playing, apply tweaks on the Optimize page, then run “After” in the same scene.")
                    : Loc.T("Run a “Before” benchmark, apply tweaks on the Optimize page, then run “After”."))
                : Loc.T("Now apply tweaks on the Optimize page and run “After” to compare.");
            return;
        }

        // With the 5% threshold: a change of +7 reports an improvement, −6 reports worse results,
        // and −3 or +4.9 counts as normal variation.
        var pct = Metrics[1].Goodness; // change of the 1% lows
        Verdict = pct >= VariationPercent
            ? Loc.F("1% lows improved by {0:0.#}% – your PC delivers frames more consistently.", pct)
            : pct <= -VariationPercent
                ? Loc.T("Results got worse. Background activity can skew a run – try again, or undo the last tweaks.")
                : Loc.T("Results are within normal run-to-run variation.");
    }

    // ---- graph source menu ---------------------------------------------

    /// <summary>Rebuilds the graph source menu from the history.</summary>
    private void RebuildHistorySources(IReadOnlyList<BenchmarkResult> all)
    {
        // Captured before the list is cleared, because clearing and refilling can change
        // SelectedHistorySource.
        var previous = SelectedHistorySource?.Key;
        var hadSelection = SelectedHistorySource is not null;

        // Distinct sources: AlsaLia Pulse first, then games alphabetically.
        var sources = all.Select(r => BenchmarkStats.ParseLabel(r.Label).Source)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(s => s is null ? 0 : 1)
                .ThenBy(s => FriendlySourceName(s), StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        // Always offer the AlsaLia Pulse entry.
        if (!sources.Contains(null)) sources.Insert(0, null);

        // Pulse is guaranteed an entry even before its first run, so the first option always
        // exists.
        HistorySources.Clear();
        foreach (var key in sources)
            HistorySources.Add(new HistorySourceOption(key, FriendlySourceName(key)));

        // Keeps the user's previous graph choice across rebuilds. Only on the first build does it
        // follow the current mode/game. If the key is gone, it falls back to the first entry,
        // which is always AlsaLia Pulse.
        var target = hadSelection ? previous : CurrentSource;
        SelectedHistorySource = HistorySources
                                    .FirstOrDefault(o => string.Equals(o.Key, target, StringComparison.OrdinalIgnoreCase))
                                ?? HistorySources.FirstOrDefault();
    }

    /// <summary>
    /// Unlike RebuildHistorySources, this never falls back. An unknown key leaves the current
    /// selection unchanged.
    /// </summary>
    private void SelectHistorySource(string? key)
    {
        var match = HistorySources.FirstOrDefault(o => string.Equals(o.Key, key, StringComparison.OrdinalIgnoreCase));
        if (match is not null) SelectedHistorySource = match;
    }

    /// <summary>
    /// Plots only the selected source's runs in time order. Each run's series name is its localized
    /// kind, plus the friendly game name for game runs, so Before and After appear as separate
    /// series.
    /// </summary>
    private void RebuildHistoryChart()
    {
        IReadOnlyList<BenchmarkResult> all;
        try
        {
            all = Services.Core.Benchmark.History;
        }
        catch (Exception)
        {
            all = Array.Empty<BenchmarkResult>();
        }

        // A null selection gives a null key, which matches Pulse runs because their parsed source
        // is null.
        var key = SelectedHistorySource?.Key;
        var filtered = all
            .Where(r => string.Equals(BenchmarkStats.ParseLabel(r.Label).Source, key, StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => r.RunAt)
            .Select(r =>
            {
                var (kind, source) = BenchmarkStats.ParseLabel(r.Label);
                var series = source is null ? Loc.T(kind) : Loc.T(kind) + " · " + FriendlyGameName(source);
                return new HistoryChartPoint(r.RunAt, series, r.AvgFps, r.OnePercentLowFps);
            }).ToList();

        // Users without Pro who have fewer than 3 real points see the sample series instead. Pro
        // users always see their real data, even a single point.
        IsHistorySample = !IsPro && filtered.Count < 3;
        if (IsHistorySample)
            filtered = SampleHistory();

        HistoryPoints.Clear();
        foreach (var p in filtered) HistoryPoints.Add(p);

        HasHistoryChart = HistoryPoints.Count > 0;

        // A trend needs two real points. Sample data gets no summary, a single real run gets a
        // prompt, and an empty chart gets a blank summary.
        if (IsHistorySample || filtered.Count < 2)
        {
            HistorySummary = filtered.Count == 1
                ? Loc.T("Run another benchmark to see your trend.")
                : "";
            return;
        }

        var first = filtered[0];
        var last = filtered[^1];
        // The change is the percentage change of the 1% low between the first and last plotted
        // runs. For example, going from 100 to 90 gives −10, shown as "−10%". A first value of 0
        // gives 0 instead of dividing by zero.
        var change = first.LowFps > 0 ? (last.LowFps - first.LowFps) / first.LowFps * 100d : 0d;
        HistorySummary = Loc.F("{0} runs · 1% low {1}{2:0.#}% since {3}",
            filtered.Count,
            change >= 0 ? "+" : "−",
            Math.Abs(change),
            first.RunAt.LocalDateTime.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
    }

    /// <summary>Deterministic numbers for the teaser — same pattern every time so it never looks "random".</summary>
    private static List<HistoryChartPoint> SampleHistory()
    {
        // Eight points spaced three days apart, ending three days before now: index 0 is 24 days
        // back and index 7 is 3 days back. Even indexes are labelled Before and odd ones After.
        var now = DateTimeOffset.Now;
        double[] avg = [212, 218, 215, 236, 241, 239, 252, 258];
        double[] low = [128, 133, 126, 151, 162, 158, 174, 181];

        return avg.Select((a, i) => new HistoryChartPoint(
            now.AddDays(-(avg.Length - i) * 3),
            Loc.T(i % 2 == 0 ? "Before" : "After"),
            a, low[i])).ToList();
    }

    // ---- share (result card) -------------------------------------------

    /// <summary>A shared comparison only makes sense with both halves, and only when nothing's running.</summary>
    public bool CanShare => HasBefore && HasAfter && !IsRunning;

    /// <summary>
    /// Notified from OnBeforeChanged, OnAfterChanged and RefreshCommands, because CanShare depends
    /// on both halves and on IsRunning.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanShare))]
    private void Share()
    {
        // The command state can lag behind the properties, so both halves are checked again before
        // building.
        if (Before is null || After is null) return;
        // A cached scan result is preferred. Otherwise the registry-based specs fill the card
        // until LoadSpecsAsync replaces them.
        ShareCard = BuildShareCard(_specsCache ?? QuickSpecs());
        IsShareOpen = true;
        // Specs aren't cached yet: open with whatever we know now (registry-based) so the button works
        // immediately, then resolve the richer hardware names in the background.
        _specsTask ??= LoadSpecsAsync();
    }

    [RelayCommand]
    private void CloseShare() => IsShareOpen = false;

    /// <summary>
    /// The title and subtitle come from the After run's label. For Pulse runs they use fixed Pulse
    /// wording; game runs name the game and the capture tool.
    /// </summary>
    private ResultCardData? BuildShareCard(string specs)
    {
        if (Before is null || After is null) return null;
        var source = BenchmarkStats.ParseLabel(After.Label).Source;
        var title = source is null ? "AlsaLia Pulse" : FriendlyGameName(source);
        var subtitle = source is null ? Loc.T("Measured with AlsaLia Pulse") : Loc.F("Measured in {0} with PresentMon", FriendlyGameName(source));
        return new ResultCardData(title, Before.AvgFps, After.AvgFps,
            Before.OnePercentLowFps, After.OnePercentLowFps, specs, After.RunAt, subtitle);
    }

    /// <summary>Resolves readable CPU/GPU names and RAM off the UI thread via the scanner.</summary>
    private async Task LoadSpecsAsync()
    {
        try
        {
            // The scan is bounded to 20 seconds. A timeout lands in the catch block like any other
            // failure.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));
            var scanner = Services.Core.Scanner;
            // Only the hardware part of the scan result is used for the card.
            var hw = (await Task.Run(() => scanner.ScanAsync(null, cts.Token), cts.Token)).Hardware;

            var specs = FormatSpecs(hw.CpuName, hw.GpuName, hw.RamGb);
            // A blank result returns without caching and without clearing _specsTask, so no
            // further scan starts and the quick specs stay in use.
            if (string.IsNullOrWhiteSpace(specs)) return;
            _specsCache = specs;
            // Refresh the card if one is showing.
            if (ShareCard is not null) ShareCard = BuildShareCard(specs);
        }
        catch (Exception ex)
        {
            Log.Warn("Share card: could not read PC specs (" + ex.Message + "); using quick specs.");
            _specsTask = null; // allow a retry next time
        }
    }

    /// <summary>Registry-only specs: instant, no hardware scan. Good enough until the richer names arrive.</summary>
    private static string? QuickSpecs()
    {
        // Each registry read has its own try block, so a failure in one part still lets the others
        // fill in. Missing parts simply drop out in FormatSpecs.
        string? cpu = null, gpu = null;
        try
        {
            // The first processor entry's name string is read. A missing key or value leaves cpu
            // null.
            using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                cpu = k?.GetValue("ProcessorNameString") as string;
        }
        catch (Exception)
        {
        }

        try
        {
            using (var root = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                       @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}"))
            {
                if (root is not null)
                    foreach (var name in root.GetSubKeyNames().Where(n => n.All(char.IsDigit)).OrderBy(n => n))
                    {
                        using var sub = root.OpenSubKey(name);
                        if (sub?.GetValue("DriverDesc") is not string desc) continue;
                        if (desc.Contains("Basic", StringComparison.OrdinalIgnoreCase)
                            || desc.Contains("Virtual", StringComparison.OrdinalIgnoreCase)) continue;
                        gpu = desc; // the last adapter wins unless a discrete one is found first
                        if (desc.Contains("RTX", StringComparison.OrdinalIgnoreCase)
                            || desc.Contains("GTX", StringComparison.OrdinalIgnoreCase)
                            || desc.Contains("RX ", StringComparison.OrdinalIgnoreCase)
                            || desc.Contains("Arc", StringComparison.OrdinalIgnoreCase)) break;
                    }
            }
        }
        catch (Exception)
        {
        }

        double ramGb = 0;
        // Uses the memory total reported by the garbage collector as the RAM figure. On failure it
        // stays 0, and FormatSpecs then omits RAM.
        try { ramGb = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024.0 * 1024 * 1024); } catch (Exception) { }
        return FormatSpecs(cpu, gpu, ramGb);
    }

    /// <summary>
    /// Joins the shortened CPU name, the GPU name and the RAM size with a spaced dot. Empty parts
    /// are skipped, so no input at all yields an empty string.
    /// </summary>
    private static string FormatSpecs(string? cpu, string? gpu, double ramGb)
    {
        var parts = new List<string>(3);
        var cpuShort = ShortHardwareName(cpu);
        if (cpuShort.Length > 0) parts.Add(cpuShort);
        var gpuShort = ShortHardwareName(gpu);
        if (gpuShort.Length > 0) parts.Add(gpuShort);
        if (ramGb > 0.5)
        {
            int[] sizes = [4, 6, 8, 12, 16, 24, 32, 48, 64, 96, 128, 192, 256];
            // Snaps the figure to the first common size that is at least the value minus 0.6. For
            // example, 15.8 picks 16 and 7.3 picks 8. A value above 256.6 matches nothing, so the
            // rounded raw figure is used instead, and values of 0.5 or less are omitted.
            var gb = sizes.FirstOrDefault(n => n >= ramGb - 0.6);
            parts.Add(gb > 0 ? gb + " GB RAM" : Math.Round(ramGb) + " GB RAM");
        }
        return string.Join("  ·  ", parts);
    }

    // Marketing strings ("AMD Ryzen 7 9700X 8-Core Processor") don't fit the
    // card; keep brand + model, drop the filler words.
    internal static string ShortHardwareName(string? s)
    {
        // Null or blank input gives an empty string. Callers test the length of the result to
        // decide whether to include that part.
        if (string.IsNullOrWhiteSpace(s)) return "";
        // The ordinal replacements are case-sensitive, while the trademark marks are removed in
        // any case.
        var v = s.Replace("(R)", "", StringComparison.OrdinalIgnoreCase)
                 .Replace("(TM)", "", StringComparison.OrdinalIgnoreCase)
                 .Replace(" CPU", "", StringComparison.Ordinal)
                 .Replace(" Processor", "", StringComparison.Ordinal)
                 .Replace("NVIDIA ", "", StringComparison.Ordinal)
                 .Replace("AMD Radeon", "Radeon", StringComparison.Ordinal);
        // Each cut keeps only the text before its marker, such as a clock-speed suffix after " @ "
        // or an integrated-graphics suffix. A marker at index 0 is left alone.
        var at = v.IndexOf(" @ ", StringComparison.Ordinal);
        if (at > 0) v = v[..at];
        var wth = v.IndexOf(" w/ ", StringComparison.Ordinal);
        if (wth > 0) v = v[..wth];
        var rad = v.IndexOf(" with Radeon", StringComparison.OrdinalIgnoreCase);
        if (rad > 0) v = v[..rad];
        // Removes a trailing core-count word, so "... 8-Core" loses " 8-Core". The last step
        // collapses the double spaces left by the removals and trims the ends.
        v = Regex.Replace(v, @"\s+\d+-Core$", "");
        return Regex.Replace(v, @"\s{2,}", " ").Trim();
    }

    [RelayCommand]
    private async Task CopyImageAsync()
    {
        // Without an open card there is nothing to render, so the busy flag is never set.
        if (ShareCard is not { } card) return;
        IsShareBusy = true;
        try
        {
            var bmp = ResultCard.RenderBitmap(card);
            // The clipboard is a system-wide resource another process can own for a moment (RDP, clipboard
            // managers, the system's own cut/paste); retry briefly instead of failing the user's click.
            const int tries = 5;
            // Up to five attempts 120 ms apart. The filter lets a clipboard COMException on the
            // last attempt escape to the outer catch, which shows the error toast.
            for (var attempt = 0; attempt < tries; attempt++)
            {
                try
                {
                    System.Windows.Clipboard.SetImage(bmp);
                    break;
                }
                catch (System.Runtime.InteropServices.COMException) when (attempt < tries - 1)
                {
                    // The delay yields without blocking the UI thread between attempts.
                    await Task.Delay(120);
                }
            }
            // Reached only after a successful set, because the last failed attempt throws out of
            // the loop.
            Toasts.Success(Loc.T("Image copied"), Loc.T("Paste it into Discord, X or Reddit."));
        }
        catch (Exception ex)
        {
            Log.Error("Could not copy the result card", ex);
            Toasts.Error(Loc.T("Could not copy image"), Loc.T(ex.Message));
        }
        finally
        {
            IsShareBusy = false;
        }
    }

    [RelayCommand]
    private void SavePng()
    {
        if (ShareCard is not { } card) return;
        try
        {
            var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // The suggested file name is stamped with the local date and time down to the minute.
            // The dialog adds ".png" and asks before overwriting an existing file.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = Loc.T("Save benchmark result"),
                Filter = Loc.T("PNG image (*.png)|*.png"),
                DefaultExt = ".png",
                AddExtension = true,
                OverwritePrompt = true,
                FileName = "AlsaLia-Boost-result-" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + ".png"
            };
            // The Pictures folder is used as the start folder only when it resolves and exists.
            if (!string.IsNullOrEmpty(pictures) && Directory.Exists(pictures)) dialog.InitialDirectory = pictures;
            // Cancelling the dialog returns before the busy flag is set. The finally block still
            // clears it harmlessly.
            if (dialog.ShowDialog(System.Windows.Application.Current?.MainWindow) != true) return;

            IsShareBusy = true;
            // The bitmap is rendered again from the card data rather than reusing the copy made
            // for the clipboard.
            ResultCard.SavePng(ResultCard.RenderBitmap(card), dialog.FileName);
            Log.Info("Saved result card: " + dialog.FileName);
            Toasts.Success(Loc.T("Result saved"), System.IO.Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            Log.Error("Could not save the result card", ex);
            Toasts.Error(Loc.T("Could not save image"), Loc.T(ex.Message));
        }
        finally
        {
            IsShareBusy = false;
        }
    }
}
