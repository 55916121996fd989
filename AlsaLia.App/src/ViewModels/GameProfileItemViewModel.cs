/*
 * Backs one game's row in the games list. It holds an immutable GameProfile record and exposes
 * read-only flags and a summary derived from it. Each toggle or app edit builds a changed copy
 * with a with-expression and hands it to the owning GamesViewModel's SaveAsync; the local Profile
 * itself changes only through Update. Edits are refused while the owner reports locked or while a
 * save is running, and the add panel fills its suggestions from the owner when opened.
 */
using System.Collections.ObjectModel;
using System.Linq;
using AlsaLia.Core.Abstractions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Localization;
using AlsaLia.App.Services;

namespace AlsaLia.App.ViewModels;

public sealed partial class GameProfileItemViewModel : ObservableObject
{
    private readonly GamesViewModel _owner;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowInitials))]
    private System.Windows.Media.ImageSource? _icon;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowInitials))]
    private System.Windows.Media.ImageSource? _mark;

    /// <summary>
    /// Mirrors Profile.AppsToClose for binding; it is refilled only by the constructor and Update,
    /// never by the add or remove commands themselves.
    /// </summary>
    public ObservableCollection<string> AppsToClose { get; } = new();
    public ObservableCollection<string> Suggestions { get; } = new();

    /// <summary>
    /// Setting Profile raises change events for every flag and the summary, since they all read
    /// straight from the record.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEnabled), nameof(HighPriority), nameof(HighPerformancePower),
        nameof(AskFirst), nameof(SummaryText))]
    private GameProfile _profile;

    [ObservableProperty]
    private bool _isExpanded;

    [ObservableProperty]
    private bool _isActive;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private bool _isAddOpen;

    [ObservableProperty]
    private bool _isLoadingSuggestions;

    [ObservableProperty]
    private bool _hasNoSuggestions;

    public GameProfileItemViewModel(
        GamesViewModel owner,
        GameInfo game,
        GameProfile profile,
        System.Windows.Media.Brush tile,
        string initials)
    {
        _owner = owner;
        Game = game;
        TileBrush = tile;
        Initials = initials;
        _profile = profile;
        foreach (var app in profile.AppsToClose)
        {
            AppsToClose.Add(app);
        }
    }

    public GameInfo Game { get; }
    public string Name => Loc.T(Game.Name);
    public string Initials { get; }
    public System.Windows.Media.Brush TileBrush { get; }
    /// <summary>
    /// The tile falls back to initials only while neither picture has been set.
    /// </summary>
    public bool ShowInitials => Icon is null && Mark is null;

    internal void SetPicture(GameIcon icon)
    {
        if (icon.IsMark) Mark = icon.Image;
        else Icon = icon.Image;
    }
    /// <summary>
    /// For process names "game" and "launcher" this gives "game.exe · launcher.exe".
    /// </summary>
    public string ProcessText =>
        string.Join(" · ", Game.ProcessNames.Select(n => n + ".exe"));

    // Model state read from the current profile.
    public bool IsEnabled => Profile.Enabled;
    public bool HighPriority => Profile.HighPriority;
    public bool HighPerformancePower => Profile.HighPerformancePower;
    public bool AskFirst => Profile.AskFirst;

    /// <summary>
    /// With AskFirst on and three apps this yields "Asks first · Closes 3 apps"; with no options
    /// set it is "Detect only".
    /// </summary>
    public string SummaryText
    {
        get
        {
            var parts = new System.Collections.Generic.List<string>();
            if (Profile.AskFirst) parts.Add(Loc.T("Asks first"));
            if (Profile.HighPriority) parts.Add(Loc.T("High priority"));
            if (Profile.HighPerformancePower) parts.Add(Loc.T("Power boost"));
            if (Profile.AppsToClose.Count == 1) parts.Add(Loc.T("Closes 1 app"));
            else if (Profile.AppsToClose.Count > 1)
                parts.Add(Loc.F("Closes {0} apps", Profile.AppsToClose.Count));
            return parts.Count == 0 ? Loc.T("Detect only") : string.Join(" · ", parts);
        }
    }

    internal void Update(GameProfile profile)
    {
        // The generated setter raises nothing when the new record equals the old one, so the
        // explicit notifications below still refresh every switch.
        Profile = profile;
        OnPropertyChanged(nameof(IsEnabled));
        OnPropertyChanged(nameof(HighPriority));
        OnPropertyChanged(nameof(HighPerformancePower));
        OnPropertyChanged(nameof(AskFirst));
        AppsToClose.Clear();
        foreach (var app in profile.AppsToClose)
        {
            AppsToClose.Add(app);
        }
    }

    /// <summary>
    /// Posting the notification to the dispatcher lets the checkbox finish its own update first, so
    /// the binding then re-reads the unchanged value; with no Application.Current it does nothing.
    /// </summary>
    private void Sync(string property)
    {
        // The checkbox has already shown the new value; put it back.
        System.Windows.Application.Current?.Dispatcher.BeginInvoke(new System.Action(
            () => OnPropertyChanged(property)));
    }

    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    private async System.Threading.Tasks.Task ChangeAsync(GameProfile next, string property)
    {
        if (!_owner.CheckUnlocked() || IsBusy)
        {
            // Re-sync the switch when a locked or busy state stops it toggling.
            Sync(property);
            return;
        }
        // IsBusy blocks a second change until this save ends, and finally clears it even when
        // SaveAsync throws.
        IsBusy = true;
        try
        {
            await _owner.SaveAsync(this, next);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private System.Threading.Tasks.Task ToggleEnabledAsync()
        => ChangeAsync(Profile with { Enabled = !Profile.Enabled }, nameof(IsEnabled));

    [RelayCommand]
    private System.Threading.Tasks.Task ToggleHighPriorityAsync()
        => ChangeAsync(Profile with { HighPriority = !Profile.HighPriority }, nameof(HighPriority));

    [RelayCommand]
    private System.Threading.Tasks.Task ToggleAskFirstAsync()
        => ChangeAsync(Profile with { AskFirst = !Profile.AskFirst }, nameof(AskFirst));

    [RelayCommand]
    private System.Threading.Tasks.Task TogglePowerAsync()
        => ChangeAsync(Profile with { HighPerformancePower = !Profile.HighPerformancePower },
            nameof(HighPerformancePower));

    [RelayCommand]
    private async System.Threading.Tasks.Task RemoveAppAsync(string? app)
    {
        // Null or empty input is ignored; every entry matching regardless of case is removed.
        if (string.IsNullOrEmpty(app)) return;
        var next = Profile.AppsToClose
            .Where(a => !a.Equals(app, System.StringComparison.OrdinalIgnoreCase)).ToList();
        await ChangeAsync(Profile with { AppsToClose = next }, nameof(AppsToClose));
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task AddAppAsync(string? app)
    {
        // The panel closes before any check, so a rejected or duplicate pick still closes it.
        IsAddOpen = false;
        // Duplicates are found without regard to case, so "Steam" is not added when "steam" is
        // already listed.
        if (string.IsNullOrEmpty(app) || Profile.AppsToClose.Contains(app,
                System.StringComparer.OrdinalIgnoreCase)) return;
        var next = Profile with
        {
            AppsToClose = Profile.AppsToClose.Concat(new[] { app }).ToList()
        };
        await ChangeAsync(next, nameof(AppsToClose));
    }

    partial void OnIsAddOpenChanged(bool value)
    {
        if (value)
        {
            // Opening while locked is undone on the dispatcher after the open completes; the
            // Func<bool> form only fits the assignment expression.
            if (!_owner.CheckUnlocked())
            {
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(
                    new System.Func<bool>(() => IsAddOpen = false));
            }
            else
            {
                // Fire-and-forget; the load clears its own flags in its finally block.
                _ = LoadSuggestionsAsync();
            }
        }
    }

    private async System.Threading.Tasks.Task LoadSuggestionsAsync()
    {
        // A panel reopened while a load is still running keeps that load, so the list fills once.
        if (IsLoadingSuggestions) return;
        IsLoadingSuggestions = true;
        HasNoSuggestions = false;
        Suggestions.Clear();
        try
        {
            var list = await _owner.GetSuggestionsAsync();
            // Apps already in the profile are left out, again ignoring case.
            foreach (var s in list.Where(a =>
                !Profile.AppsToClose.Contains(a, System.StringComparer.OrdinalIgnoreCase)))
            {
                Suggestions.Add(s);
            }
        }
        finally
        {
            IsLoadingSuggestions = false;
            // Set after every load, including a failed one, so a failed fetch shows the empty
            // state.
            HasNoSuggestions = Suggestions.Count == 0;
        }
    }
}
