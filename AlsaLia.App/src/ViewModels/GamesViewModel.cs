/*
 * Backs the Games page: it builds one item per known game from saved profiles and one item per
 * preset, and tracks whether the profile service is watching and which game is being boosted.
 * License changes and the stored Auto-Boost preference decide when watching starts or stops.
 * Session events and license events are posted to the UI dispatcher before they touch bound state.
 * Outside demo mode, a 4-second timer scans running processes and shows at most one note per
 * catalog game that Auto-Boost won't handle. Opening the presets tab starts a one-time GPU probe
 * that filters which vendor notes are shown for the selected preset.
 */
using System.Collections.ObjectModel;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Games;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// Per-game recommended tweaks and Auto-Boost profiles, shown as two tabs.
/// </summary>
public sealed partial class GamesViewModel : PageViewModel
{
    /// <summary>
    /// Null when the core has no profile service. Members here check it before use, and in that
    /// case the Games list stays empty.
    /// </summary>
    private readonly IGameProfileService? _profiles;
    private readonly IGamePresetCatalog? _presets;
    /// <summary>
    /// Set as soon as the GPU probe begins, so the probe runs at most once per view model, even if
    /// it fails or finds no vendor.
    /// </summary>
    private bool _gpuDetectionStarted;

    /// <summary>
    /// Null in demo mode, so no process scanning happens there.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer? _detectTimer;
    /// <summary>
    /// Guards against re-entry: a Tick that fires while a previous scan is still awaiting returns
    /// immediately.
    /// </summary>
    private bool _detecting;

    public ObservableCollection<GameProfileItemViewModel> Games { get; } = new();
    public ObservableCollection<GamePresetItemViewModel> Presets { get; } = new();
    public ObservableCollection<VendorNoteViewModel> VendorNotes { get; } = new();

    /// <summary>
    /// 0 is the Auto-Boost tab and 1 is the presets tab. Changing to 1 starts GPU detection through
    /// OnSelectedTabChanged.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsAutoBoostTab), nameof(IsPresetsTab))]
    private int _selectedTab;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLocked))]
    private bool _isPro;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText), nameof(StatusDetail))]
    private bool _isWatching;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsBoosting), nameof(StatusText), nameof(StatusDetail))]
    private string? _activeGameName;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusDetail))]
    private int _enabledCount;

    [ObservableProperty]
    private GamePresetItemViewModel? _selectedPreset;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VendorHeader))]
    private string? _gpuText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VendorHeader))]
    private GpuVendor _vendor = GpuVendor.Unknown;

    /// <summary>
    /// Holds the game ids seen in the previous scan. It is replaced wholesale after each scan, so a
    /// game only counts as newly started when it was absent last time.
    /// </summary>
    private HashSet<string> _runningGames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds the ids that have already had a note. It is never cleared, so each game gets at most
    /// one note for the lifetime of this view model.
    /// </summary>
    private readonly HashSet<string> _notifiedGames = new(StringComparer.OrdinalIgnoreCase);

    public GamesViewModel(AppServices services) : base(services, "Games", "\uE7FC", "Auto-boost profiles and recommended settings for your games")
    {
        _profiles = services.Core.GameProfiles;
        _presets = services.Core.GamePresets;

        // Writes the backing field rather than IsPro, so no change notification fires during
        // construction.
        _isPro = services.License.IsPro;
        // Becoming Pro resumes watching if the saved preference asks for it. Losing Pro stops
        // watching but leaves the saved preference untouched, so watching comes back after an
        // upgrade.
        services.License.LicenseChanged += (_, _) => System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            IsPro = services.License.IsPro;
            if (IsPro && (Preference?.AutoBoostEnabled ?? false) && !IsWatching) StartWatchingCore(quiet: true);
            if (!IsPro && IsWatching) _ = StopWatchingCoreAsync();
        });

        LoadGames();
        LoadPresets();

        if (_profiles is not null)
        {
            _profiles.SessionChanged += OnSessionChanged;
            // The service calls this delegate to ask the user before boosting, and the user's
            // answer flows back as a BoostDecision.
            _profiles.ConfirmBoost = AskBeforeBoostAsync;
            // Reads the service's current state first, so a watch that is already running isn't
            // started a second time.
            _isWatching = _profiles.IsWatching;
            if (IsPro && !_isWatching && (Preference?.AutoBoostEnabled ?? false)) StartWatchingCore(quiet: true);
        }

        if (!services.IsDemo)
        {
            _detectTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            // Exceptions inside DetectGamesAsync are caught there, so this handler doesn't throw.
            _detectTimer.Tick += async (_, _) => await DetectGamesAsync();
            _detectTimer.Start();
        }
    }

    /// <summary>Jump to the Games page if the user is elsewhere (wired by the shell).</summary>
    public Action? OpenGamesPage { get; set; }

    /// <summary>
    /// Process enumeration and catalog matching run on the thread pool, and the comparison
    /// continues after the await. A found game is skipped if it was running in the last scan, was
    /// already notified, or is covered by Pro watching with an enabled profile. Example: on the
    /// first scan game X is found without Pro, so a note is shown and X is recorded. On the next
    /// scan X is in both sets and is skipped.
    /// </summary>
    private async Task DetectGamesAsync()
    {
        if (_detecting) return;
        _detecting = true;
        try
        {
            var found = await Task.Run(() =>
            {
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in System.Diagnostics.Process.GetProcesses())
                {
                    // Reading a process name can throw for processes that are exiting or
                    // inaccessible. Those processes are skipped, and every handle is disposed
                    // either way.
                    try { names.Add(p.ProcessName); }
                    catch { }
                    finally { p.Dispose(); }
                }
                // A catalog game matches when any one of its process names is running, compared
                // case-insensitively.
                return AlsaLia.Core.Games.GameCatalog.Known.Where(g => g.ProcessNames.Any(names.Contains)).ToList();
            });

            var current = found.Select(g => g.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var game in found)
            {
                if (_runningGames.Contains(game.Id) || _notifiedGames.Contains(game.Id)) continue;
                var p = _profiles?.GetProfiles().FirstOrDefault(x => x.GameId == game.Id);
                // Such a game is not marked as notified. Because it still lands in _runningGames,
                // it gets no note on later scans until it stops and starts again.
                if (IsPro && IsWatching && p?.Enabled == true) continue; // Auto-Boost will handle it

                _notifiedGames.Add(game.Id);
                ShowDetectedNote(game, profileEnabled: p?.Enabled ?? false);
            }
            // Assigned after the loop, so the games found in this scan count as already running
            // next time.
            _runningGames = current;
        }
        catch (Exception ex) { Log.Warn("Game detection failed: " + ex.Message); }
        finally { _detecting = false; }
    }

    /// <summary>
    /// Picks one of three messages: non-Pro users see an upsell, Pro users with watching off are
    /// asked to turn it on, and Pro users who are watching are asked to enable this game. The
    /// button switches to the Auto-Boost tab and asks the shell to show this page.
    /// </summary>
    private void ShowDetectedNote(GameInfo game, bool profileEnabled)
    {
        var name = Loc.T(game.Name);
        Log.Info($"Game detected: {game.Id} (pro={IsPro}, watching={IsWatching}, profile={profileEnabled})");

        string body, button;
        if (!IsPro)
        {
            body = Loc.T("With Pro, Auto-Boost tunes your PC every time this game starts and puts everything back after.");
            button = Loc.T("See Auto-Boost");
        }
        else if (!IsWatching)
        {
            body = Loc.F("Auto-Boost is off. Turn it on to boost {0} automatically next time.", name);
            button = Loc.T("Set up Auto-Boost");
        }
        else
        {
            body = Loc.F("{0} isn't set up for Auto-Boost yet. Turn it on in Games to boost it next time.", name);
            button = Loc.T("Set up Auto-Boost");
        }

        Views.GameDetectedWindow.ShowNote(
            Loc.F("{0} detected", name),
            body,
            button,
            () => { SelectedTab = 0; OpenGamesPage?.Invoke(); });
    }

    /// <summary>
    /// Present only when the profile service also implements IAutoBoostPreference. Otherwise reads
    /// fall back to off and writes are skipped.
    /// </summary>
    private IAutoBoostPreference? Preference => _profiles as IAutoBoostPreference;
    public string Disclaimer => Loc.T("Recommendations, not guarantees. Game updates may rename settings.");

    /// <summary>
    /// The setters act only on true, so a radio button being unchecked doesn't move the tab.
    /// </summary>
    public bool IsAutoBoostTab { get => SelectedTab == 0; set { if (value) SelectedTab = 0; } }
    public bool IsPresetsTab { get => SelectedTab == 1; set { if (value) SelectedTab = 1; } }
    public bool IsLocked => !IsPro;

    /// <summary>
    /// Returns true for Pro users. Otherwise it shows a warning toast and returns false, and
    /// callers then stop.
    /// </summary>
    internal bool CheckUnlocked()
    {
        if (!IsLocked) return true;
        Toasts.Warning(Loc.T("Auto-Boost is a Pro feature"), Loc.T("Browse the profiles freely. Upgrade to AlsaLia Boost Pro to switch them on."));
        return false;
    }
    public bool HasProfiles => _profiles is not null && Games.Count > 0;
    public bool IsBoosting => ActiveGameName is not null;

    public string StatusText => IsBoosting ? Loc.F("Boosting {0}", ActiveGameName)
                              : IsWatching ? Loc.T("Watching for games")
                              : Loc.T("Auto-Boost is off");

    /// <summary>
    /// Checks in this order: boosting, then watching (with separate texts for 0, 1 and several
    /// enabled games), then off.
    /// </summary>
    public string StatusDetail => IsBoosting ? Loc.T("Everything goes back to normal when you close the game.")
                                : IsWatching ? EnabledCount == 0 ? Loc.T("Turn on at least one game below.")
                                             : EnabledCount == 1 ? Loc.T("1 game set up · checks every 3 seconds")
                                                 : Loc.F("{0} games set up · checks every 3 seconds", EnabledCount)
                                : Loc.T("Turn it on and AlsaLia boosts your PC whenever a game below starts, then puts everything back.");

    /// <summary>
    /// Every known game gets an item. A game without a saved profile gets a fallback profile built
    /// in place. A read failure is logged and treated as no saved profiles, so the list still shows
    /// every game. The loop index is passed to GameVisuals.Tile together with the id.
    /// </summary>
    private void LoadGames()
    {
        Games.Clear();
        if (_profiles is null) return;

        IReadOnlyList<GameProfile> saved;
        try { saved = _profiles.GetProfiles(); }
        catch (Exception ex) { Log.Error("Could not read game profiles", ex); saved = Array.Empty<GameProfile>(); }

        var active = _profiles.ActiveGameId;

        for (int i = 0; i < _profiles.KnownGames.Count; i++)
        {
            var game = _profiles.KnownGames[i];
            var p = saved.FirstOrDefault(x => x.GameId == game.Id)
                    ?? new GameProfile(game.Id, false, true, true, Array.Empty<string>(), true);
            var item = new GameProfileItemViewModel(this, game, p,
                GameVisuals.Tile(game.Id, i), GameVisuals.Initials(game.Id, game.Name));
            item.IsActive = game.Id == active;
            // ActiveGameName is only set when a game matches; it is not cleared when none does.
            if (item.IsActive) ActiveGameName = item.Name;
            Games.Add(item);
        }

        RecountEnabled();
        OnPropertyChanged(nameof(HasProfiles));
        // Not awaited. ApplyGameIconsAsync catches its own exceptions.
        ApplyGameIconsAsync();
    }

    internal void RecountEnabled() => EnabledCount = Games.Count(g => g.IsEnabled);

    /// <summary>
    /// Starts synchronously on the calling thread. The quiet flag suppresses the success toasts for
    /// automatic starts. On failure, IsWatching is forced false and the error toast shows whether
    /// or not quiet is set.
    /// </summary>
    private void StartWatchingCore(bool quiet)
    {
        if (_profiles is null) return;
        try
        {
            _profiles.StartWatching();
            IsWatching = true;
            Log.Info("Auto-Boost: watching started");

            if (!quiet)
            {
                if (EnabledCount == 0)
                    Toasts.Show(Loc.T("Auto-Boost is on"), Loc.T("Turn on at least one game below so AlsaLia knows what to watch for."), ToastKind.Info, 4.5);
                else
                    Toasts.Success(Loc.T("Auto-Boost is on"), Loc.T("AlsaLia boosts your PC when one of your games starts and restores everything when it closes."));
            }
        }
        catch (Exception ex)
        {
            Log.Error("Auto-Boost: could not start watching", ex);
            Toasts.Error(Loc.T("Could not start Auto-Boost"), Loc.T(ex.Message));
            IsWatching = false;
        }
    }

    /// <summary>
    /// Stops on the thread pool while IsBusy is set. IsWatching is then re-read from the service
    /// instead of assumed false, so a failed stop leaves the toggle showing the real state. The
    /// active marker is cleared only when the service reports no active game.
    /// </summary>
    private async Task StopWatchingCoreAsync()
    {
        if (_profiles is null) return;
        IsBusy = true;
        try
        {
            await Task.Run(_profiles.StopWatching);
            Log.Info("Auto-Boost: watching stopped");
        }
        catch (Exception ex) { Log.Error("Auto-Boost: stop failed", ex); }
        finally
        {
            IsBusy = false;
            IsWatching = _profiles.IsWatching;
            if (_profiles.ActiveGameId is null) SetActive(null);
        }
    }

    [RelayCommand]
    private async Task ToggleAutoBoostAsync()
    {
        if (_profiles is null) return;
        if (!CheckUnlocked()) { SyncProperty(nameof(IsWatching)); return; }

        if (IsWatching)
        {
            SetPreference(false);
            await StopWatchingCoreAsync();
            // The toast appears only when the stop really left the service not watching.
            if (!IsWatching) Toasts.Show(Loc.T("Auto-Boost is off"), Loc.T("Games run with your normal settings."), ToastKind.Info, 4.5);
        }
        else
        {
            SetPreference(true);
            StartWatchingCore(quiet: false);
        }
    }

    private void SetPreference(bool on)
    {
        // A failed preference write is logged and swallowed, so the toggle still proceeds.
        try { if (Preference is not null) Preference.AutoBoostEnabled = on; }
        catch (Exception ex) { Log.Error("Auto-Boost: could not save preference", ex); }
    }

    /// <summary>
    /// Builds the prompt summary from the stored profile. If no profile is found, every check fails
    /// and the summary says nothing will change. Example: with power and priority on and two apps
    /// listed, the summary reads "Power boost · High priority · closes a, b".
    /// </summary>
    private Task<BoostDecision> AskBeforeBoostAsync(GameInfo game, CancellationToken ct)
    {
        var p = _profiles?.GetProfiles().FirstOrDefault(x => x.GameId == game.Id);
        var steps = new List<string>();
        if (p?.HighPerformancePower == true) steps.Add(Loc.T("Power boost"));
        if (p?.HighPriority == true) steps.Add(Loc.T("High priority"));
        // The comparison is false when p is null, so p is non-null inside this branch.
        if (p?.AppsToClose.Count > 0) steps.Add(Loc.F("closes {0}", string.Join(", ", p.AppsToClose)));
        var summary = steps.Count == 0 ? Loc.T("Nothing will be changed.") : Loc.F("AlsaLia will turn on: {0}. Everything is restored when you close the game.", string.Join(" · ", steps));

        Log.Info("Auto-Boost: asking before boosting " + game.Id);
        return AskAndRefreshAsync(game, summary, ct);
    }

    /// <summary>
    /// For Always or Never, the matching item is refreshed from the service's stored profile after
    /// 400 ms on the dispatcher, and EnabledCount is then recomputed. That refresh is not awaited,
    /// so the decision is returned straight away.
    /// </summary>
    private async Task<BoostDecision> AskAndRefreshAsync(GameInfo game, string summary, CancellationToken ct)
    {
        var decision = await Views.BoostPromptWindow.AskAsync(Loc.T(game.Name), summary, ct);
        Log.Info($"Auto-Boost: {game.Id} answer {decision}");

        if (decision is BoostDecision.Always or BoostDecision.Never)
        {
            System.Windows.Application.Current?.Dispatcher.InvokeAsync(async () =>
            {
                await Task.Delay(400);
                var p = _profiles?.GetProfiles().FirstOrDefault(x => x.GameId == game.Id);
                var item = Games.FirstOrDefault(g => g.Game.Id == game.Id);
                if (p is not null && item is not null)
                {
                    item.Update(p);
                    RecountEnabled();
                }
            });

            Toasts.Show(decision == BoostDecision.Always
                    ? Loc.F("{0} will be boosted automatically from now on", Loc.T(game.Name))
                    : Loc.F("Auto-Boost turned off for {0}", Loc.T(game.Name)),
                Loc.T("You can change this on the Games page."), ToastKind.Info, 5);
        }
        return decision;
    }

    /// <summary>
    /// A start event marks the game active and an end event clears it. Each one shows a toast with
    /// the event's summary.
    /// </summary>
    private void OnSessionChanged(object? sender, GameSessionEvent e)
    {
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
        {
            Log.Info("Auto-Boost: " + e.GameId + " " + (e.Started ? "started" : "ended"));
            SetActive(e.Started ? e.GameId : null);
            if (e.Started)
                Toasts.Success(Loc.F("{0} detected — boost on", Loc.T(e.GameName)), Loc.T(e.Summary));
            else
                Toasts.Show(Loc.F("{0} closed — settings restored", Loc.T(e.GameName)), Loc.T(e.Summary),
                            ToastKind.Info, 5);
        });
    }

    /// <summary>
    /// Marks at most one item active. A null or unknown id clears every item and nulls
    /// ActiveGameName, which also turns IsBoosting off.
    /// </summary>
    private void SetActive(string? gameId)
    {
        GameProfileItemViewModel? active = null;
        foreach (var g in Games)
        {
            g.IsActive = g.Game.Id == gameId;
            if (g.IsActive) active = g;
        }
        ActiveGameName = active?.Name;
    }

    /// <summary>
    /// Saves on the thread pool, then updates the item from the profile the service returns,
    /// falling back to the submitted one if none is found. On failure the item is reset to its
    /// previous Profile and false is returned.
    /// </summary>
    internal async Task<bool> SaveAsync(GameProfileItemViewModel item, GameProfile profile)
    {
        if (_profiles is null) return false;
        try
        {
            await Task.Run(() => _profiles.SaveProfile(profile));
            var fresh = _profiles.GetProfiles().FirstOrDefault(p => p.GameId == profile.GameId) ?? profile;
            item.Update(fresh);
            RecountEnabled();
            return true;
        }
        catch (Exception ex)
        {
            Log.Error("Could not save game profile " + profile.GameId, ex);
            Toasts.Error(Loc.F("Could not save {0}", item.Name), Loc.T(ex.Message));
            item.Update(item.Profile);
            return false;
        }
    }

    internal async Task<IReadOnlyList<string>> GetSuggestionsAsync()
    {
        // Returns an empty list when there is no service or when listing fails.
        if (_profiles is null) return Array.Empty<string>();
        try { return await Task.Run(_profiles.SuggestClosableApps); }
        catch (Exception ex) { Log.Error("Could not list running apps", ex); return Array.Empty<string>(); }
    }

    /// <summary>
    /// Posted to the dispatcher, so the notification runs after the current call stack returns.
    /// </summary>
    internal void SyncProperty(string name) =>
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(() => OnPropertyChanged(name));

    // ---------- GPU recommendations ----------

    public string VendorHeader => Vendor != GpuVendor.Unknown ? Loc.T("FOR YOUR GPU") : Loc.T("GPU NOTES");

    // ---------- Presets ----------

    public bool HasPresets => Presets.Count > 0;

    private void LoadPresets()
    {
        Presets.Clear();
        if (_presets is null) return;

        int index = 0;
        foreach (var game in _presets.All)
        {
            Presets.Add(new GamePresetItemViewModel(game,
                GameVisuals.Tile(game.GameId, index), GameVisuals.Initials(game.GameId, game.GameName)));
            index++;
        }
        // Selecting the first preset triggers OnSelectedPresetChanged, which fills VendorNotes.
        // With no presets the selection is null and the notes stay empty.
        SelectedPreset = Presets.FirstOrDefault();
        OnPropertyChanged(nameof(HasPresets));
        ApplyGameIconsAsync();
    }

    /// <summary>Pull real cover art for the well-known titles; keep the letter tiles elsewhere.</summary>
    private async Task ApplyGameIconsAsync()
    {
        try
        {
            // Icons are keyed by game id. Games are matched by Game.Id and presets by
            // Preset.GameId.
            var icons = await GameIcons.LoadAsync(AlsaLia.Core.Games.GameCatalog.Known);
            foreach (var g in Games)
                if (icons.TryGetValue(g.Game.Id, out var icon)) g.SetPicture(icon);
            foreach (var g in Presets)
                if (icons.TryGetValue(g.Preset.GameId, out var icon)) g.SetPicture(icon);
        }
        catch (Exception ex) { Log.Warn("Game icons unavailable: " + ex.Message); }
    }

    [RelayCommand]
    private void SelectPreset(GamePresetItemViewModel? preset)
    {
        // A null argument is ignored, so the command never clears the selection.
        if (preset is not null) SelectedPreset = preset;
    }

    partial void OnSelectedTabChanged(int value)
    {
        if (value == 1) _ = DetectGpuAsync();
    }

    partial void OnSelectedPresetChanged(GamePresetItemViewModel? value)
    {
        // Flags exactly the chosen instance by reference, then rebuilds the notes for it.
        foreach (var p in Presets) p.IsSelected = ReferenceEquals(p, value);
        RebuildVendorNotes();
    }

    private void RebuildVendorNotes()
    {
        VendorNotes.Clear();
        var pr = SelectedPreset?.Preset;
        if (pr is null) return;
        // Notes are added in a fixed order: Nvidia, AMD, Intel.
        AddVendorNote(GpuVendor.Nvidia, pr.NvidiaNote);
        AddVendorNote(GpuVendor.Amd, pr.AmdNote);
        AddVendorNote(GpuVendor.Intel, pr.IntelNote);
    }

    private void AddVendorNote(GpuVendor v, string? text)
    {
        // Blank notes are dropped. While the vendor is still Unknown, every non-blank note is
        // shown.
        if (string.IsNullOrWhiteSpace(text)) return;
        if (Vendor != GpuVendor.Unknown && Vendor != v) return;   // vendor known: hide the others
        VendorNotes.Add(new VendorNoteViewModel(v, text));
    }

    private async Task DetectGpuAsync()
    {
        // Demo mode uses the single GPU name from the scanner report, and real mode asks the probe
        // for all adapter names. An Unknown result leaves Vendor and the notes unchanged, and the
        // flag stays set, so detection is not retried.
        if (_gpuDetectionStarted) return;
        _gpuDetectionStarted = true;

        try
        {
            System.Collections.Generic.IReadOnlyList<string> names;
            if (Services.IsDemo)
            {
                var report = await Task.Run(() => Services.Core.Scanner.ScanAsync());
                names = new[] { report.Hardware.GpuName };
            }
            else
            {
                names = await Task.Run(GamesGpuProbe.GetGpuNames);
            }

            var vendor = GamesGpuProbe.DetectVendor(names);
            if (vendor == GpuVendor.Unknown) return;

            Vendor = vendor;
            // Prefers the first name that on its own maps to the detected vendor, falling back to
            // the first name in the list.
            GpuText = names.FirstOrDefault(n => GamesGpuProbe.DetectVendor(new[] { n }) == vendor) ?? names[0];
            RebuildVendorNotes();
        }
        catch (Exception ex)
        {
            Log.Warn("GPU vendor detection failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Re-reads the watching state and the active game from the service each time the page is
    /// shown, and starts GPU detection if the presets tab is already selected.
    /// </summary>
    public override Task OnNavigatedToAsync()
    {
        if (_profiles is not null)
        {
            IsWatching = _profiles.IsWatching;
            SetActive(_profiles.ActiveGameId);
        }
        if (IsPresetsTab) _ = DetectGpuAsync();
        return Task.CompletedTask;
    }
}
