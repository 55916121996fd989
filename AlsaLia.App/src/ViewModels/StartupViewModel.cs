using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>
/// View-model for the Startup page. Lists autostart programs and lets the user turn them on or
/// off.
/// </summary>
public sealed partial class StartupViewModel : PageViewModel
{
    /// <summary>
    /// Refresh is disabled while a load runs, so two reloads can never race to clear and refill
    /// Items.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    private bool _isLoading;

    [ObservableProperty] private bool _hasLoaded;
    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private int _totalCount;
    [ObservableProperty] private int _enabledCount;

    /// <summary>
    /// Shown under the page title.
    /// </summary>
    [ObservableProperty]
    private string _summary = Loc.T("Looking for apps that start with Windows…");

    public ObservableCollection<StartupItemViewModel> Items { get; } = new();

    public StartupViewModel(AppServices services)
        : base(services, "Startup", "\uE7E8",
            "Choose which apps start with Windows. Turning one off never uninstalls it.")
    {
    }

    /// <summary>
    /// True when AlsaLia is running with another account's admin rights (admin with a different
    /// username). In that case the per-user rows live under the wrong account's profile, so the
    /// page disables their toggles - flipping one would touch the wrong account.
    /// </summary>
    public bool PerUserLocked => Services.ElevatedAsDifferentUser != null;

    public override Task OnNavigatedToAsync()
    {
        // Reload on every visit unless a load is already running.
        return IsLoading ? Task.CompletedTask : RefreshAsync();
    }

    private bool CanRefresh() => !IsLoading;

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshAsync()
    {
        // A null StartupApps service means the feature is absent; the page then shows an empty,
        // loaded state without ever setting IsLoading.
        var startup = Services.Core.StartupApps;
        if (startup == null)
        {
            Summary = Loc.T("Startup apps are not available in this version.");
            IsEmpty = true;
            HasLoaded = true;
            return;
        }

        IsLoading = true;
        try
        {
            // GetEntriesAsync walks the registry and a few folders, so off the UI thread.
            var entries = await Task.Run(() => startup.GetEntriesAsync());
            // Clearing happens only after the read succeeds, so a failed reload keeps the previous
            // rows on screen.
            Items.Clear();
            foreach (var entry in entries)
            {
                Items.Add(new StartupItemViewModel(entry, this));
            }

            HasLoaded = true;
            // Counts and summary are rebuilt from the new rows, so the header never shows numbers
            // from the previous load.
            RecountAll();
        }
        catch (Exception ex)
        {
            // A read failure is logged and toasted but not rethrown; HasLoaded stays as it was.
            Log.Error("Could not read startup apps", ex);
            Toasts.Error("Could not read startup apps", ex.Message);
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Recomputes the header counts and the single status line from the rows' current toggle
    /// state. Cheap, so it runs after any change.
    /// </summary>
    internal void RecountAll()
    {
        // TotalCount drives the summary wording below: 0 gives the empty sentence, 1 the singular
        // form, anything else the plural form.
        TotalCount = Items.Count;
        EnabledCount = Items.Count(i => i.IsEnabled);
        IsEmpty = Items.Count == 0;

        Summary = TotalCount switch
        {
            0 => Loc.T("No apps start with Windows."),
            1 => Loc.F("1 app starts with Windows · {0} enabled", EnabledCount),
            _ => Loc.F("{0} apps start with Windows · {1} enabled", TotalCount, EnabledCount),
        };
    }

    /// <summary>
    /// Entry point for every row toggle. Errors never escape: an exception is turned into a failed
    /// TweakResult so both outcomes go through the same logging and toast path.
    /// </summary>
    internal async Task SetEnabledAsync(StartupItemViewModel item, bool enable)
    {
        var startup = Services.Core.StartupApps;
        if (startup == null)
        {
            return;
        }

        // Marking the row busy disables its toggle and confirm commands until the write finishes.
        item.IsBusy = true;
        TweakResult result;
        try
        {
            var entry = item.Entry;
            result = await Task.Run(() =>
                enable ? startup.EnableAsync(entry) : startup.DisableAsync(entry));
        }
        catch (Exception ex)
        {
            Log.Error($"{(enable ? "Enable" : "Disable")} {item.Entry.Id} threw", ex);
            result = TweakResult.Fail(ex.Message);
        }
        finally
        {
            // Cleared in finally so a throwing write cannot leave the row permanently disabled.
            item.IsBusy = false;
        }

        Log.Info($"{(enable ? "Enable" : "Disable")} {item.Entry.Id}: " +
                 $"{(result.Success ? "OK" : "FAILED")} - {result.Message}");

        if (result.Success)
        {
            // Reflect the new state locally.
            item.Update(item.Entry with { IsEnabled = enable });
            // Counts are recomputed only on success; on failure the entry, and so the counts,
            // never changed.
            RecountAll();
            Toasts.Success(enable ? Loc.F("{0} will start with Windows", item.Name) : Loc.F("{0} won't start with Windows", item.Name), "Takes effect at next sign-in. You can undo this anytime in the Undo Center.");
        }
        else
        {
            // The ToggleSwitch already flipped itself on a click - put it back to where it was.
            item.SyncToggle();
            Toasts.Error(Loc.F("Could not change {0}", item.Name), result.Message);
        }
    }
}
