/*
 * Drives a page that lists system tweaks grouped by category, where the user can filter them, pick
 * presets, and apply or revert them in batches. The first navigation builds groups and category
 * chips from the core tweak catalog and reads each item's real state; later navigations only
 * re-read idle items. UpdateCounts recomputes the applied and total counts and then calls
 * ApplyFilter, which sets each item's visibility. Selection changes on items feed SelectedCount,
 * and SelectedCount together with IsBatchRunning decides when the apply and undo commands are
 * enabled. Tweak and license events are moved onto the UI dispatcher before they touch any item.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.Core.Abstractions;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;

namespace AlsaLia.App.ViewModels;

public sealed partial class OptimizeViewModel : PageViewModel
{
    /// <summary>
    /// Set before LoadAsync is awaited, so only the first OnNavigatedToAsync call builds the list
    /// and every later call takes the refresh branch.
    /// </summary>
    private bool _loaded;

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private int _appliedCount;
    [ObservableProperty] private int _totalCount;
    /// <summary>
    /// A change in the selection count re-evaluates CanApplySelected, so Apply is enabled only
    /// while at least one item is selected.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ApplySelectedCommand))]
    private int _selectedCount;
    /// <summary>
    /// While a batch runs, both batch commands are disabled, so an apply and an undo cannot
    /// interleave.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(ApplySelectedCommand))]
    [NotifyCanExecuteChangedFor(nameof(UndoAllCommand))]
    private bool _isBatchRunning;
    /// <summary>
    /// Holds the last preset name chosen through SelectWhere; ClearSelection resets it to empty.
    /// </summary>
    [ObservableProperty] private string _activePreset = "";

    // Filters
    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private string _statusFilter = "all";                  // all | active | off
    [ObservableProperty] private TweakCategory? _categoryFilter;                // null = all categories
    /// <summary>
    /// Number of items that pass all three filters, recomputed on every ApplyFilter.
    /// </summary>
    [ObservableProperty] private int _visibleCount;

    public ObservableCollection<TweakGroupViewModel> Groups { get; } = new();
    public ObservableCollection<CategoryChipViewModel> CategoryChips { get; } = new();

    public OptimizeViewModel(AppServices services)
        : base(services, "Optimize", "\uE945", "Safe, documented tweaks. Every change is reversible with one click.")
    {
        // When a tweak is changed elsewhere, keep its toggle in sync with
        // the real system state.
        services.Tweaks.TweakChanged += (_, id) =>
            _ = System.Windows.Application.Current?.Dispatcher.BeginInvoke(async () =>
            {
                // Nothing observes the dispatched operation, so exceptions are caught and logged
                // here rather than left unobserved.
                try
                {
                    var item = AllItems.FirstOrDefault(i => i.Tweak.Id == id);
                    // Items in the middle of their own operation are skipped so this refresh does
                    // not overwrite them; an unknown id, for example one arriving before the list
                    // is loaded, only recounts.
                    if (item is not null && !item.IsBusy) await item.RefreshStateAsync();
                    UpdateCounts();
                }
                catch (Exception ex) { Log.Error("Could not refresh a tweak", ex); }
            });
        services.License.LicenseChanged += (_, _) =>
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(() =>
            {
                // Whether an item is locked depends on the license, so every item re-evaluates its
                // lock.
                foreach (var item in AllItems) item.RefreshLock();
            });
    }

    /// <summary>
    /// Flattened on each access, so counts always reflect the current Groups rather than a
    /// snapshot.
    /// </summary>
    private IEnumerable<TweakItemViewModel> AllItems => Groups.SelectMany(g => g.Items);

    /// <summary>
    /// True only when tweaks exist but the filters hide all of them; it stays false while loading
    /// or when the catalog is empty. Its change notification is raised by hand in ApplyFilter.
    /// </summary>
    public bool HasNoResults => !IsLoading && VisibleCount == 0 && TotalCount > 0;

    /// <summary>True while a search, a status filter or a category filter narrows the list.</summary>
    public bool IsFiltered => SearchText.Trim().Length > 0 || StatusFilter != "all" || CategoryFilter is not null;

    /// <summary>
    /// Any value other than "active" or "off", including null, falls back to "all".
    /// </summary>
    [RelayCommand]
    private void SetStatusFilter(string filter) => StatusFilter = filter is "active" or "off" ? filter : "all";

    [RelayCommand]
    private void SetCategoryFilter(CategoryChipViewModel? chip) => CategoryFilter = chip?.Category;

    [RelayCommand]
    private void ClearFilters()
    {
        SearchText = "";
        StatusFilter = "all";
        CategoryFilter = null;
    }

    [RelayCommand]
    private void ToggleAllGroups()
    {
        // If any group is collapsed, all groups expand; they collapse only when every group is
        // already open. For example, with three groups of which one is collapsed, all three
        // expand.
        var expand = Groups.Any(g => !g.IsExpanded);
        foreach (var g in Groups) g.IsExpanded = expand;
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnStatusFilterChanged(string value) => ApplyFilter();

    partial void OnCategoryFilterChanged(TweakCategory? value)
    {
        // Exactly the matching chip is marked; a null value marks the "All" chip, whose category
        // is null.
        foreach (var chip in CategoryChips) chip.IsSelected = chip.Category == value;
        ApplyFilter();
    }

    internal void ApplyFilter()
    {
        var query = SearchText.Trim();
        foreach (var group in Groups)
        {
            var categoryMatch = CategoryFilter is null || group.Category == CategoryFilter;
            foreach (var item in group.Items)
            {
                var statusMatch = StatusFilter switch
                {
                    "active" => item.IsApplied,
                    "off"    => !item.IsApplied,
                    _        => true
                };
                // Localized name and description are compared with the current culture, and the
                // tweak's own name ordinally, so either the displayed or the underlying name finds
                // a match.
                var textMatch = query.Length == 0
                    || item.Name.Contains(query, StringComparison.CurrentCultureIgnoreCase)
                    || item.Description.Contains(query, StringComparison.CurrentCultureIgnoreCase)
                    || item.Tweak.Name.Contains(query, StringComparison.OrdinalIgnoreCase);
                item.IsVisible = categoryMatch && statusMatch && textMatch;
            }
            // Called before group.VisibleCount is read below, so the expansion check sees this
            // pass's visibility.
            group.Refresh();
            // A search expands groups with hits; clearing the query does not collapse them again.
            if (query.Length > 0 && group.VisibleCount > 0)
                group.IsExpanded = true;
        }
        VisibleCount = AllItems.Count(i => i.IsVisible);
        // Both properties are computed with no backing field, so their change notifications are
        // raised here.
        OnPropertyChanged(nameof(HasNoResults));
        OnPropertyChanged(nameof(IsFiltered));
    }

    public override async Task OnNavigatedToAsync()
    {
        if (!_loaded)
        {
            _loaded = true;
            await LoadAsync();
        }
        else
        {
            // Re-validate current state in case it changed outside the app.
            await Task.WhenAll(AllItems.Where(i => !i.IsBusy).Select(i => i.RefreshStateAsync()));
            UpdateCounts();
        }
    }

    private async Task LoadAsync()
    {
        IsLoading = true;
        try
        {
            var all = Services.Core.Tweaks.All;
            Groups.Clear();
            // Groups follow the order of the category values; within a group, items are sorted by
            // risk and then non-Pro before Pro, since false sorts before true.
            var groups = all.GroupBy(t => t.Category).OrderBy(g => g.Key);
            foreach (var g in groups)
            {
                var vm = new TweakGroupViewModel(g.Key);
                foreach (var tweak in g.OrderBy(t => t.Risk).ThenBy(t => t.IsPro))
                {
                    var item = new TweakItemViewModel(tweak, this, Services.Tweaks);
                    // This subscription keeps SelectedCount current as items are ticked.
                    item.PropertyChanged += OnItemPropertyChanged;
                    vm.Items.Add(item);
                }
                Groups.Add(vm);
            }

            CategoryChips.Clear();
            // The leading chip with a null category stands for all categories and starts selected,
            // matching the initial null CategoryFilter.
            CategoryChips.Add(new CategoryChipViewModel(null, Loc.T("All"), "") { IsSelected = true });
            foreach (var g in Groups)
                CategoryChips.Add(new CategoryChipViewModel(g.Category, g.Title, g.Glyph));

            // Set from the catalog here; UpdateCounts later recomputes it from the loaded items.
            TotalCount = all.Count;
            // The state reads run concurrently, and counts are updated only after all of them
            // finish.
            await Task.WhenAll(AllItems.Select(i => i.RefreshStateAsync()));
            UpdateCounts();
        }
        catch (Exception ex)
        {
            Log.Error("Could not load tweaks", ex);
            Toasts.Error("Could not load tweaks", ex.Message);
        }
        finally
        {
            // Runs even after a failure, which may leave the list partly built.
            IsLoading = false;
        }
    }

    private void OnItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only selection changes matter; the count is redone across all items.
        if (e.PropertyName == nameof(TweakItemViewModel.IsSelected))
            SelectedCount = AllItems.Count(i => i.IsSelected);
    }

    internal void UpdateCounts()
    {
        AppliedCount = AllItems.Count(i => i.IsApplied);
        TotalCount = AllItems.Count();
        ApplyFilter();
    }

    [RelayCommand]
    private void SelectSafe() => SelectWhere("Safe", r => r == RiskLevel.Safe);

    [RelayCommand]
    private void SelectCompetitive() => SelectWhere("Competitive", r => r is RiskLevel.Safe or RiskLevel.Advanced);

    [RelayCommand]
    private void SelectLaptop() => SelectWhere("Laptop", i =>
        i.Risk == RiskLevel.Safe && i.Tweak.Category != TweakCategory.Power
        && !i.Tweak.Id.Contains("power", StringComparison.OrdinalIgnoreCase)
        && !i.Tweak.Id.Contains("pstate", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Adapts a risk-only predicate into the item-based overload.
    /// </summary>
    private void SelectWhere(string preset, Func<RiskLevel, bool> predicate)
        => SelectWhere(preset, i => predicate(i.Risk));

    private void SelectWhere(string preset, Func<TweakItemViewModel, bool> predicate)
    {
        ActivePreset = preset;
        // Every item is reassigned, so a preset replaces the previous selection rather than adding
        // to it; unselectable and already applied items are never picked.
        foreach (var item in AllItems)
            item.IsSelected = item.CanSelect && !item.IsApplied && predicate(item);

        // Expand the groups that contain selections so the user sees them.
        foreach (var g in Groups)
            if (g.Items.Any(i => i.IsSelected)) g.IsExpanded = true;

        // SelectedCount is updated synchronously through OnItemPropertyChanged during the loop, so
        // zero here means the preset had nothing left to apply.
        if (SelectedCount == 0)
            Toasts.Show(Loc.F("{0} preset", Loc.T(preset)), "Everything in this preset is already applied.", ToastKind.Success, 3);
    }

    [RelayCommand]
    private void ClearSelection()
    {
        ActivePreset = "";
        foreach (var item in AllItems) item.IsSelected = false;
    }

    private bool CanApplySelected() => SelectedCount > 0 && !IsBatchRunning;

    [RelayCommand(CanExecute = nameof(CanApplySelected))]
    private async Task ApplySelectedAsync()
    {
        // Filters again at run time, so an item that became applied or locked after being selected
        // is skipped.
        var items = AllItems.Where(i => i.IsSelected && !i.IsApplied && !i.IsLocked).ToList();
        if (items.Count == 0) return;
        IsBatchRunning = true;
        try
        {
            // A single restore point is requested before the first change of the batch.
            await Services.Tweaks.EnsureRestorePointAsync();
            var ok = 0; var failed = 0; var reboot = false;
            foreach (var item in items)
            {
                // Items run one at a time; successful ones are deselected and failed ones stay
                // selected, so a second Apply retries only the failures.
                if (await item.SetAppliedAsync(true, true))
                {
                    ok++;
                    // Becomes true if any successful item needs a reboot.
                    reboot |= item.RequiresReboot;
                    item.IsSelected = false;
                }
                else failed++;
            }

            // Counts and filters are refreshed once after the whole batch rather than per item.
            UpdateCounts();
            if (failed == 0)
                Toasts.Success(ok == 1 ? Loc.T("1 tweak applied") : Loc.F("{0} tweaks applied", ok), reboot
                    ? "Some changes need a restart to take effect."
                    : "Run a benchmark to see the difference.");
            else
                Toasts.Warning(Loc.F("{0} applied, {1} failed", ok, failed), "Failed tweaks were left unchanged.");
        }
        finally
        {
            IsBatchRunning = false;
        }
    }

    private bool CanUndoAll() => !IsBatchRunning;

    [RelayCommand(CanExecute = nameof(CanUndoAll))]
    private async Task UndoAllAsync()
    {
        // Busy items are left out, so an item already being changed is not reverted mid-operation.
        var items = AllItems.Where(i => i.IsApplied && !i.IsBusy).ToList();
        if (items.Count == 0)
        {
            Toasts.Show("Nothing to undo", "No tweaks are currently applied.", ToastKind.Info, 4.5);
            return;
        }
        IsBatchRunning = true;
        try
        {
            var ok = 0; var failed = 0;
            foreach (var item in items)
            {
                // Reverts run sequentially; each result is counted, and a failure does not stop
                // the rest.
                if (await item.SetAppliedAsync(false, true)) ok++; else failed++;
            }

            UpdateCounts();
            if (failed == 0)
                Toasts.Success("All tweaks reverted", ok == 1 ? Loc.T("1 setting restored to the original values.") : Loc.F("{0} settings restored to the original values.", ok));
            else
                Toasts.Warning(Loc.F("{0} reverted, {1} failed", ok, failed), "Check the Undo Center for details.");
        }
        finally
        {
            IsBatchRunning = false;
        }
    }
}
