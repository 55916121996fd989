using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.App.Localization;

namespace AlsaLia.App.ViewModels;

/// <summary>One row in the region-ping matrix. Fraction = latency ÷ group max, drives the bar width.</summary>
public sealed partial class RegionRowViewModel : ObservableObject
{
    /// <summary>
    /// Quality is fixed here from the measured latency: under 40 ms is Good, under 90 ms Okay,
    /// anything else Bad, and a missing answer is None.
    /// </summary>
    public RegionRowViewModel(string name, string games, double? ms)
    {
        Name = name;
        Games = games;
        Ms = ms;
        PingText = ms is null ? Loc.T("No answer") : NetworkViewModel.Ms(ms);
        Quality = ms is null ? Quality.None
            : ms < 40 ? Quality.Good
            : ms < 90 ? Quality.Okay
            : Quality.Bad;
    }

    public string Name { get; }
    public string Games { get; }
    public double? Ms { get; }
    public string PingText { get; }
    public Quality Quality { get; }
    /// <summary>
    /// Fraction stays zero until set after construction, because it needs the largest latency in
    /// the row's group.
    /// </summary>
    [ObservableProperty] private double _fraction;
}
