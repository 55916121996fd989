/*
 * View-model types for benchmark screens. Two small records pair a key with display text for
 * pickers. MetricRowViewModel turns an optional before and after value into observable flags, a
 * percent change and a direction-adjusted score. BenchmarkHistoryItem wraps one stored result and
 * formats it for a list in the current culture.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using AlsaLia.App.Localization;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Benchmark;

namespace AlsaLia.App.ViewModels;

public sealed record GameProcessOption(string ProcessName, string Display);
public sealed record HistorySourceOption(string Key, string Display);

public sealed partial class MetricRowViewModel : ObservableObject
{
    public MetricRowViewModel(string name, string unit, bool higherIsBetter, int decimals, string? tooltip = null)
    {
        Name = name;
        Tooltip = tooltip;
        Unit = unit;
        HigherIsBetter = higherIsBetter;
        Decimals = decimals;
    }

    public string Name { get; }
    public string? Tooltip { get; }
    public string Unit { get; }
    public bool HigherIsBetter { get; }
    public int Decimals { get; }

    [ObservableProperty] private double _beforeValue;
    [ObservableProperty] private double _afterValue;
    [ObservableProperty] private bool _hasBefore;
    [ObservableProperty] private bool _hasAfter;
    [ObservableProperty] private bool _hasDelta;
    [ObservableProperty] private double _deltaPercent;
    [ObservableProperty] private double _goodness;

    /// <summary>
    /// Call again whenever either side changes; every observable property is rewritten on each
    /// call, so stale deltas never survive.
    /// </summary>
    public void Set(double? before, double? after)
    {
        HasBefore = before is not null;
        HasAfter = after is not null;
        BeforeValue = before ?? 0;
        AfterValue = after ?? 0;
        // The lifted comparison is false for a null, zero or negative before value, so no delta is
        // shown and division by zero is avoided.
        HasDelta = before > 0 && after is not null;
        if (HasDelta)
        {
            DeltaPercent = (after!.Value - before!.Value) / before.Value * 100.0;
            // Example: before 100, after 120 gives DeltaPercent 20; with HigherIsBetter false,
            // Goodness is -20, so positive always means better.
            Goodness = HigherIsBetter ? DeltaPercent : -DeltaPercent;
        }
        else { DeltaPercent = 0; Goodness = 0; }
    }
}

public sealed class BenchmarkHistoryItem
{
    public BenchmarkHistoryItem(BenchmarkResult r, string sourceName)
    {
        Result = r;
        // The kind is parsed once from the label, so a later label change would not update it.
        Kind = BenchmarkStats.ParseLabel(r.Label).Kind;
        SourceName = sourceName;
    }

    public BenchmarkResult Result { get; }
    public string Label => Result.Label;
    public string Kind { get; }
    public string KindText => Loc.T(Kind);
    public string SourceName { get; }
    public DateTimeOffset RunAt => Result.RunAt;
    /// <summary>
    /// The cast truncates, so 59.9 seconds shows as "59 s".
    /// </summary>
    public string DurationText => $"{(int)Result.Duration.TotalSeconds} s";
    public string AvgText => Result.AvgFps.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
    public string LowText => Result.OnePercentLowFps.ToString("0", System.Globalization.CultureInfo.CurrentCulture);
    public string StdText => Result.FrametimeStdDevMs.ToString("0.00", System.Globalization.CultureInfo.CurrentCulture);
    /// <summary>
    /// Matches "after" in any letter case.
    /// </summary>
    public bool IsAfter => Kind.Equals("After", StringComparison.OrdinalIgnoreCase);
}
