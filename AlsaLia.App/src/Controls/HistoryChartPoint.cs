using System.Windows;

namespace AlsaLia.App.Controls;

// One plotted run: when it ran, its label, and its average and low FPS.
public sealed record HistoryChartPoint(DateTimeOffset RunAt, string Label, double AvgFps, double LowFps);
