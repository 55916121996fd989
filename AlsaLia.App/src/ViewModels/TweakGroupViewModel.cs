/*
 * Represents one category of tweaks. A switch on the category picks the title, glyph and
 * description, and Items is filled from outside. The visible and applied counts are stored values
 * that change only when Refresh is called. Refresh also raises change notices for the computed
 * HasVisible, Progress and CountText.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.App.ViewModels;

public sealed partial class TweakGroupViewModel : ObservableObject
{
    public TweakGroupViewModel(TweakCategory category)
    {
        // Categories the switch does not list fall back to the enum name, a generic glyph and an
        // empty description.
        Category = category;
        (string title, string glyph, string description) = category switch
        {
            TweakCategory.Power => ("Power", "\uE945", "Keep the CPU responsive instead of saving every watt."),
            TweakCategory.Gaming => ("Gaming", "\uE7FC", "Windows features that compete with your game."),
            TweakCategory.Graphics => ("Graphics", "\uE7F4", "Display and GPU scheduling."),
            TweakCategory.Startup => ("Startup", "\uE7E8", "Apps that launch with Windows."),
            TweakCategory.Network => ("Network", "\uE701", "Latency-related network settings."),
            TweakCategory.Privacy => ("Privacy & background", "\uEA18", "Background activity you don't need while gaming."),
            _ => (category.ToString(), "\uE713", ""),
        };
        Title = Localization.Loc.T(title);
        Glyph = glyph;
        Description = Localization.Loc.T(description);
    }

    public TweakCategory Category { get; }
    public string Title { get; }
    public string Glyph { get; }
    public string Description { get; }
    public ObservableCollection<TweakItemViewModel> Items { get; } = new();
    public bool HasVisible => VisibleCount > 0;
    public int Total => Items.Count;
    /// <summary>
    /// Ratio of applied items to all items: 3 applied out of 4 gives 0.75, and an empty group gives
    /// 0 instead of dividing by zero.
    /// </summary>
    public double Progress => Items.Count == 0 ? 0 : (double)AppliedCount / Items.Count;
    public string CountText => Localization.Loc.F("{0} of {1} active", AppliedCount, Items.Count);

    /// <summary>
    /// Groups start expanded, and ToggleExpanded flips this flag through the generated
    /// ToggleExpandedCommand.
    /// </summary>
    [ObservableProperty] private bool _isExpanded = true;
    [ObservableProperty] private int _visibleCount;
    [ObservableProperty] private int _appliedCount;

    [RelayCommand]
    private void ToggleExpanded() => IsExpanded = !IsExpanded;

    internal void Refresh()
    {
        // Both counts are set before the notices below because the computed properties read them.
        VisibleCount = Items.Count(i => i.IsVisible);
        AppliedCount = Items.Count(i => i.IsApplied);
        // HasVisible, Progress and CountText are computed, so the generated setters don't notify
        // for them; these explicit calls do.
        OnPropertyChanged(nameof(HasVisible));
        OnPropertyChanged(nameof(Progress));
        OnPropertyChanged(nameof(CountText));
    }
}
