using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace AlsaLia.App.ViewModels;

/// <summary>One audit finding as shown in the dashboard's findings list.</summary>
public sealed partial class FindingItemViewModel : ObservableObject
{
    private readonly DashboardViewModel _owner;

    public FindingItemViewModel(ScanFinding finding, ITweak? tweak, DashboardViewModel owner)
    {
        Finding = finding;
        Tweak = tweak;
        _owner = owner;
    }

    public ScanFinding Finding { get; }
    public ITweak? Tweak { get; }

    public string Title => Loc.T(Finding.Title);
    public string Detail => Loc.T(Finding.Detail);
    public FindingSeverity Severity => Finding.Severity;

    /// <summary>Whether AlsaLia can apply a one-click fix for this finding.</summary>
    public bool CanFix => Tweak is not null && Severity != FindingSeverity.Good;

    /// <summary>Whether there is an external guide to suggest instead.</summary>
    public bool HasGuide => !CanFix && !string.IsNullOrWhiteSpace(Finding.GuideUrl);

    /// <summary>
    /// A zero or negative penalty shows no text, so passing findings carry no "−0 pts" label.
    /// </summary>
    public string PenaltyText => Finding.ScorePenalty > 0 ? Loc.F("−{0} pts", Finding.ScorePenalty) : "";

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FixCommand))]
    private bool _isFixing;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(FixCommand))]
    private bool _isFixed;

    /// <summary>
    /// A fix runs only once per finding: IsFixing blocks re-entry while it runs and IsFixed blocks
    /// it afterwards, and both notify FixCommand so the button updates.
    /// </summary>
    private bool CanRunFix() => CanFix && !IsFixing && !IsFixed;

    /// <summary>
    /// The command hands this item to the owning dashboard, which does the work of applying the
    /// tweak.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanRunFix))]
    private Task FixAsync() => _owner.FixAsync(this);

    [RelayCommand]
    private void OpenGuide()
    {
        // The pattern guards against a null GuideUrl; HasGuide additionally hides whitespace-only
        // links in the UI.
        if (Finding.GuideUrl is { } url)
        {
            _owner.OpenUrl(url);
        }
    }
}

/// <summary>One tile of the dashboard's hardware grid, filled from the scan report.</summary>
public sealed class HardwareTileViewModel
{
    public HardwareTileViewModel(string label, string value, string detail,
        bool needsAttention = false)
    {
        Label = label;
        Value = value;
        Detail = detail;
        NeedsAttention = needsAttention;
    }

    public string Label { get; }
    public string Value { get; }
    public string Detail { get; }
    public bool NeedsAttention { get; }
}

/// <summary>One gaming-readiness checklist row.</summary>
public sealed partial class ReadinessRowViewModel : ObservableObject
{
    private readonly DashboardViewModel _owner;

    public ReadinessRowViewModel(string name, string description, string guideUrl,
        DashboardViewModel owner)
    {
        Name = Loc.T(name);
        Description = Loc.T(description);
        GuideUrl = guideUrl;
        _owner = owner;
    }

    public string Name { get; }
    public string Description { get; }
    public string GuideUrl { get; }

    /// <summary>Sequential reveal delay (ms) while the checklist fades in.</summary>
    public double AnimationDelayMs { get; init; }

    /// <summary>
    /// A null State means the check has not reported yet, which StateText shows as "Checking…".
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StateText), nameof(ShowFix))]
    private ReadinessState? _state;

    public string StateText => State switch
    {
        ReadinessState.Yes => Loc.T("On"),
        ReadinessState.No => Loc.T("Off"),
        ReadinessState.Unknown => Loc.T("Unknown"),
        _ => Loc.T("Checking…"),
    };

    /// <summary>
    /// Only No rows offer the guide action; Yes and Unknown rows hide it.
    /// </summary>
    public bool ShowFix => State == ReadinessState.No;

    [RelayCommand]
    private void OpenGuide() => _owner.OpenUrl(GuideUrl);
}

/// <summary>
/// One live hardware metric: a current value, a detail line and ~60 seconds of
/// history feeding a sparkline. Each sensor reads "Not available"
/// rather than a dashed placeholder on machines where it cannot be read.
/// </summary>
public sealed partial class LiveMetricViewModel : ObservableObject
{
    /// <summary>Telemetry cadence is 1 Hz, so 60 samples is one minute of history.</summary>
    public const int HistoryLength = 60;

    /// <summary>
    /// The maximum is stored as given and is not used to clamp pushed values.
    /// </summary>
    public LiveMetricViewModel(string label, string unit, Color color, double maximum)
    {
        Label = label;
        _unit = unit;
        Color = color;
        _maximum = maximum;
    }

    public string Label { get; }
    public Color Color { get; }
    public int Decimals { get; init; }

    /// <summary>Rolling history the sparkline is drawn from, oldest first.</summary>
    public ObservableCollection<double> Samples { get; } = [];

    /// <summary>
    /// Apply one telemetry sample. <paramref name="hot"/> marks a reading that is
    /// unhealthy (e.g. a temperature near its limit) so the UI can tint it.
    /// </summary>
    public void Push(double? value, string detail, string? unavailableTip = null,
        bool hot = false)
    {
        // A null or NaN reading only flips the tile to "Not available"; Value, HasValue and
        // Samples keep their last contents, so the sparkline pauses rather than dropping to zero.
        if (value is null || double.IsNaN(value.Value))
        {
            IsAvailable = false;
            Detail = Loc.T("Not available");
            ToolTip = unavailableTip;
            IsHot = false;
            return;
        }

        // HasValue is set on the first real reading and is never cleared again, which separates
        // "not read yet" from "read before but now unavailable".
        IsAvailable = true;
        HasValue = true;
        ToolTip = null;
        Value = value.Value;
        Detail = detail;
        IsHot = hot;

        // Trimming from the front keeps the history oldest first and at most HistoryLength long;
        // with one add per call the loop removes at most one item, e.g. the 61st sample evicts the
        // first.
        Samples.Add(value.Value);
        while (Samples.Count > HistoryLength) Samples.RemoveAt(0);
    }

    [ObservableProperty] private double _value;
    [ObservableProperty] private string _unit;
    [ObservableProperty] private double _maximum;
    [ObservableProperty] private bool _isAvailable = true;
    [ObservableProperty] private bool _hasValue;
    [ObservableProperty] private bool _isHot;
    [ObservableProperty] private string _detail = "";
    [ObservableProperty] private string? _toolTip;
}
