using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.App.Localization;

namespace AlsaLia.App.ViewModels;

/// <summary>One row in the region-ping matrix. Fraction = latency ÷ group max, drives the bar width.</summary>
public sealed partial class RegionRowViewModel : ObservableObject
{
    /// <summary>
    /// Quality is fixed here from the measured latency: under 40 ms is Excellent, under 90 ms Good,
    /// anything else Poor, and a missing answer is Unknown.
    /// </summary>
    public RegionRowViewModel(string name, string games, double? ms)
    {
        Name = name;
        Games = games;
        Ms = ms;
        PingText = ms is null ? Loc.T("No answer") : NetworkViewModel.Ms(ms);
        Quality = ms is null ? Quality.Unknown
            : ms < 40 ? Quality.Excellent
            : ms < 90 ? Quality.Good
            : Quality.Poor;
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
