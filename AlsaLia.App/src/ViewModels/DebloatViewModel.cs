using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// Removing the preinstalled OEM/consumer apps. The flow is deliberately conservative:
/// scan → pick (recommended preselected) → explain that each app can be reinstalled from the
/// Store → remove → show a persistent history with a Reinstall push button. EVERY removal is
/// preceded by an explicit confirmation step and a clear note about reinstalling.
/// </summary>
public sealed partial class DebloatViewModel : PageViewModel
{
    public ObservableCollection<BloatItemViewModel> Items { get; } = [];
    public ObservableCollection<RemovedItemViewModel> Removed { get; } = [];

    /// <summary>
    /// Raising CanExecuteChanged here keeps Refresh and AskRemove disabled while a scan or removal
    /// is running.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RefreshCommand), nameof(AskRemoveCommand))]
    private bool _isBusy;

    [ObservableProperty] private bool _hasLoaded;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _status = "";
    [ObservableProperty] private bool _isConfirming;
    [ObservableProperty] private bool _hasRemoved;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(AskRemoveCommand))]
    private int _selectedCount;

    public DebloatViewModel(AppServices services)
        : base(services, "Debloat", "\uE7B8", "Remove preinstalled apps you never use. Each one can be reinstalled from Microsoft Store.")
    {
    }

    private IDebloatService Debloat => Services.Core.Debloat;

    /// <summary>Locked while AlsaLia is running under a different (elevated) account — removing apps
    /// must happen in the signed-in user's profile, so the page links back instead.</summary>
    public bool Locked => Services.ElevatedAsDifferentUser is not null;

    public string ConfirmText => Loc.F(
        "Remove {0} apps from your account? You can reinstall any of them from Microsoft Store later.",
        SelectedCount);

    public override Task OnNavigatedToAsync()
    {
        // Only the first visit scans; later navigations keep the current list and selection until
        // Refresh is used.
        if (!HasLoaded && !IsBusy)
        {
            return RefreshAsync();
        }
        return Task.CompletedTask;
    }

    private bool CanRefresh() => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshAsync()
    {
        IsBusy = true;
        // A rescan replaces the items, so a pending confirmation could show a stale count; it is
        // closed first.
        IsConfirming = false;
        Status = Loc.T("Looking for preinstalled apps…");

        try
        {
            // The scan runs on the thread pool, and ConfigureAwait(true) brings the continuation
            // back to the UI thread, which Items and the observable properties need.
            IReadOnlyList<BloatApp> apps = await Task.Run(() => Debloat.ScanAsync()).ConfigureAwait(true);
            Items.Clear();
            foreach (BloatApp app in apps)
            {
                var item = new BloatItemViewModel(app) { IsSelected = app.Recommended };
                // Each item recounts on its own checkbox change, so SelectedCount and
                // AskRemoveCommand stay current for clicks and for the bulk Select commands alike.
                item.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(BloatItemViewModel.IsSelected)) Recount();
                };
                Items.Add(item);
            }

            IsEmpty = Items.Count == 0;
            Status = IsEmpty
                ? Loc.T("No bloatware found. Your PC is already clean.")
                : Loc.F("Found {0} preinstalled apps.", Items.Count);
            // The handlers above never fire for the IsSelected set in the initializer, so the
            // count is taken once after the list is built.
            Recount();
            LoadHistory();
        }
        catch (Exception ex)
        {
            Log.Warn("Debloat scan failed: " + ex.Message);
            Status = Loc.T("Couldn't read the installed apps. Try again.");
        }
        finally
        {
            // Set even on failure, so a failed scan is not retried automatically on every
            // navigation.
            HasLoaded = true;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Removal is blocked under a different elevated account because it must act on the signed-in
    /// user's profile.
    /// </summary>
    private bool CanAskRemove() => !IsBusy && SelectedCount > 0 && !Locked;

    [RelayCommand(CanExecute = nameof(CanAskRemove))]
    private void AskRemove()
    {
        // Show the confirmation panel with the real count + the Store caveat (dialog-less, in-page).
        OnPropertyChanged(nameof(ConfirmText));
        IsConfirming = true;
    }

    [RelayCommand]
    private void CancelRemove() => IsConfirming = false;

    [RelayCommand]
    private async Task ConfirmRemoveAsync()
    {
        // The panel closes before the empty check so a confirm with nothing selected still
        // dismisses it.
        IsConfirming = false;
        // The selection is snapshotted before the await, so the list sent to RemoveAsync stays
        // fixed even if checkboxes change while removal runs.
        var chosen = Items.Where(i => i.IsSelected).Select(i => i.App).ToList();
        if (chosen.Count == 0) return;

        IsBusy = true;
        try
        {
            // Progress<T> captures the UI context at construction, so Status is updated on the UI
            // thread even though RemoveAsync runs in Task.Run.
            var progress = new Progress<string>(name => Status = Loc.F("Removing {0}…", name));
            (int removed, IReadOnlyList<string> failed) = await Task.Run(
                () => Debloat.RemoveAsync(chosen, progress)).ConfigureAwait(true);

            // Drop what was removed from the candidate list; keep the failures visible.
            foreach (BloatItemViewModel item in Items.Where(i => chosen.Contains(i.App)).ToList())
            {
                // Failures are matched by display name, so this relies on RemoveAsync reporting
                // failures with the exact DisplayName; any other string leaves the item treated as
                // removed.
                if (!failed.Contains(item.App.DisplayName)) Items.Remove(item);
            }
            Recount();
            // Recount runs after removals so the button reflects only the failures that stay
            // checked.
            IsEmpty = Items.Count == 0;
            Status = failed.Count == 0
                ? Loc.F("Removed {0} apps.", removed)
                : Loc.F("Removed {0} apps. Couldn't remove: {1}.", removed, string.Join(", ", failed));

            if (removed > 0)
            {
                Toasts.Success(Loc.F("Removed {0} apps", removed), "Reinstall any of them from Microsoft Store if you miss it.");
            }
            LoadHistory();
        }
        catch (Exception ex)
        {
            Log.Warn("Debloat failed: " + ex.Message);
            // The exception message is passed through the localizer as a key; an unknown message
            // presumably shows as is.
            Status = Loc.T(ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void SelectRecommended()
    {
        foreach (BloatItemViewModel item in Items) item.IsSelected = item.App.Recommended;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (BloatItemViewModel item in Items) item.IsSelected = false;
    }

    /// <summary>Opens the app's Store page so it can be reinstalled.</summary>
    internal void OpenStore(RemovedApp app)
    {
        // Microsoft Store deep link by package family name.
        Services.Links.Open($"ms-windows-store://pdp/?PFN={app.PackageFamilyName}", "Microsoft Store");
    }

    private void Recount() => SelectedCount = Items.Count(i => i.IsSelected);

    private void LoadHistory()
    {
        Removed.Clear();
        // Newest removals first; the history is rebuilt from the service each time, not merged.
        foreach (RemovedApp app in Debloat.History.OrderByDescending(h => h.RemovedAt))
        {
            Removed.Add(new RemovedItemViewModel(app, this));
        }
        HasRemoved = Removed.Count > 0;
    }
}

/// <summary>One candidate app with a checkbox. Localizes the hand-written label/description.</summary>
public sealed partial class BloatItemViewModel : ObservableObject
{
    public BloatApp App { get; }
    public string Name { get; }
    public string Description { get; }
    public bool Recommended => App.Recommended;

    [ObservableProperty] private bool _isSelected;

    public BloatItemViewModel(BloatApp app)
    {
        App = app;
        Name = Loc.T(app.DisplayName);
        Description = Loc.T(app.Description);
    }
}

/// <summary>One previously removed app, with a persistent "Reinstall" push button.</summary>
public sealed partial class RemovedItemViewModel
{
    private readonly DebloatViewModel _owner;

    public RemovedApp App { get; }
    public string Name { get; }
    public string When { get; }

    public RemovedItemViewModel(RemovedApp app, DebloatViewModel owner)
    {
        App = app;
        _owner = owner;
        Name = Loc.T(app.DisplayName);
        // Short date in the user's culture and local time zone.
        When = app.RemovedAt.LocalDateTime.ToString("d", System.Globalization.CultureInfo.CurrentCulture);
    }

    [RelayCommand]
    private void Reinstall() => _owner.OpenStore(App);
}
