using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Infrastructure;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

/// <summary>The "BIOS" page - a review of the BIOS settings that help a lot for gaming, with the
/// "what to do in your motherboard" steps. Check-only; nothing is changed.</summary>
public sealed partial class BiosViewModel : PageViewModel
{
    public BiosViewModel(AppServices services)
        : base(services, "BIOS", "\uE950", "Check the BIOS settings that matter for gaming, with steps for your motherboard.") { }

    /// <summary>The checks to show, in order.</summary>
    public ObservableCollection<BiosCheckViewModel> Checks { get; } = new();

    /// <summary>
    /// Keeps the Refresh command disabled while a load runs.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    private bool _isLoading;

    [ObservableProperty] private bool _hasLoaded;

    /// <summary>Motherboard, e.g. "ASUS PRIME B550M".</summary>
    [ObservableProperty] private string _boardText = Loc.T("Reading your motherboard…");

    /// <summary>BIOS version (and date) line.</summary>
    [ObservableProperty] private string _biosText = "";

    /// <summary>One-line overall summary.</summary>
    [ObservableProperty] private string _summary = "";

    /// <summary>Whether the PC is a laptop.</summary>
    [ObservableProperty] private bool _isLaptop;

    public override Task OnNavigatedToAsync()
    {
        // Loads once on first visit, and skips starting a second load while one is running.
        if (!HasLoaded && !IsLoading) return RefreshAsync();
        return Task.CompletedTask;
    }

    private bool CanRefresh() => !IsLoading;

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private async Task RefreshAsync()
    {
        IsLoading = true;
        try
        {
            var bios = Services.Core.Bios;
            // The check runs on a pool thread so the page stays responsive; the awaited results
            // are then applied on the captured context, which is where the bound collection is
            // changed.
            var report = await Task.Run(() => bios.CheckAsync());

            // A blank model shows as unknown even when the maker is known; Trim removes the stray
            // space when the maker is empty.
            BoardText = string.IsNullOrWhiteSpace(report.BoardModel)
                ? Loc.T("Unknown motherboard")
                : (report.BoardMaker + " " + report.BoardModel).Trim();
            BiosText = Loc.F("BIOS {0}", report.BiosVersion)
                       + (report.BiosDate is { } date ? " · " + Loc.F("from {0}", date.ToString("d", CultureInfo.CurrentCulture)) : "");
            IsLaptop = report.IsLaptop;

            Checks.Clear();
            foreach (var c in report.Checks) Checks.Add(new BiosCheckViewModel(c));

            // Only checks that need attention and are recommended are counted, matching the ones
            // that open expanded.
            var attention = report.Checks.Count(c => c.State == ReadinessState.No && c.AutoDetected);
            Summary = attention == 0
                ? Loc.T("Everything AlsaLia can check looks good.")
                : Loc.F("{0} settings could give you more performance or are needed by anti-cheat. Open them for the steps.", attention);
        }
        catch (Exception ex)
        {
            Log.Warn("BIOS check failed: " + ex.Message);
            Summary = Loc.T("Couldn't read the BIOS settings. Try again.");
        }
        finally
        {
            // HasLoaded is set even on failure, so navigating back does not retry on its own;
            // Refresh has to be used.
            HasLoaded = true;
            IsLoading = false;
        }
    }
}

/// <summary>One setting on the BIOS page: what it is, whether it is on, and how to change it.
/// The steps are collapsible so the page stays short.</summary>
public sealed partial class BiosCheckViewModel : ObservableObject
{
    public BiosCheckViewModel(BiosCheck c)
    {
        Title = Loc.T(c.Title);
        Status = Loc.T(c.StatusText);
        Why = Loc.T(c.Why);
        State = c.State;
        // Numbers each localized step from 1, e.g. "1. …", "2. …".
        Steps = c.Steps.Select((s, i) => $"{i + 1}. {Loc.T(s)}").ToList();
        // Steps are hidden for settings already in the Yes state, even when steps exist.
        HasSteps = Steps.Count > 0 && c.State != ReadinessState.Yes;
        IsExpanded = c.State == ReadinessState.No && c.AutoDetected;
    }

    public string Title { get; }
    public string Status { get; }
    public string Why { get; }
    public ReadinessState State { get; }
    public IReadOnlyList<string> Steps { get; }
    public bool HasSteps { get; }

    /// <summary>
    /// Any state other than Yes or No maps to no quality mark.
    /// </summary>
    public Quality Quality => State switch
    {
        ReadinessState.Yes => Quality.Good,
        ReadinessState.No => Quality.Okay,
        _ => Quality.None,
    };

    [ObservableProperty] private bool _isExpanded;

    [RelayCommand]
    private void Toggle() => IsExpanded = !IsExpanded;
}
