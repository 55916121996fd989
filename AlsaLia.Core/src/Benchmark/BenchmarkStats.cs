using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Benchmark;

/// <summary>
/// The statistics shared by AlsaLia Pulse and the in-game capture, and the labels that tie a run to
/// its kind ("Before"/"After") and source.
/// </summary>
public static class BenchmarkStats
{
    /// <summary>Separates kind and game in a label, e.g. "Before · cs2" (a middle dot, U+00B7).</summary>
    private const string SourceSeparator = " · ";

    /// <summary>"Before" for an AlsaLia Pulse run (no source), "Before · cs2" for a run in a game.</summary>
    public static string MakeLabel(string kind, string? source) =>
        source is null ? kind : kind + SourceSeparator + source;

    /// <summary>Splits a label made by <see cref="MakeLabel"/>; Source is null for a Pulse run.</summary>
    public static (string Kind, string? Source) ParseLabel(string label)
    {
        int at = label.IndexOf(SourceSeparator, StringComparison.Ordinal);
        return at < 0 ? (label, null) : (label[..at], label[(at + SourceSeparator.Length)..]);
    }

    /// <summary>
    /// Average FPS, 1 % and 0.1 % lows, frame-time mean and deviation, and the frame times
    /// downsampled to at most <paramref name="maxGraphPoints"/> for the graph.
    /// </summary>
    public static BenchmarkResult Build(string label, DateTimeOffset runAt, IReadOnlyList<double> frametimesMs, int maxGraphPoints)
    {
        if (frametimesMs.Count == 0)
            throw new InvalidOperationException("No frames were captured.");

        double totalMs = frametimesMs.Sum();
        double avgMs = totalMs / frametimesMs.Count;
        // This is the population variance, divided by n rather than n - 1.
        double variance = frametimesMs.Sum(f => (f - avgMs) * (f - avgMs)) / frametimesMs.Count;

        var sorted = frametimesMs.ToArray();
        Array.Sort(sorted);

        return new BenchmarkResult(
            Label: label,
            RunAt: runAt,
            Duration: TimeSpan.FromMilliseconds(totalMs),
            AvgFps: frametimesMs.Count / (totalMs / 1000.0),
            OnePercentLowFps: 1000.0 / SlowestMean(sorted, 0.01),
            PointOnePercentLowFps: 1000.0 / SlowestMean(sorted, 0.001),
            FrametimeAvgMs: avgMs,
            FrametimeStdDevMs: Math.Sqrt(variance),
            FrametimesMs: Downsample(frametimesMs, maxGraphPoints));
    }

    /// <summary>Mean frame time over the slowest <paramref name="fraction"/> of frames (at least one frame).</summary>
    private static double SlowestMean(double[] sorted, double fraction)
    {
        // Rounding up with a minimum of one keeps tiny runs from dividing by zero.
        int take = Math.Clamp((int)Math.Ceiling(sorted.Length * fraction), 1, sorted.Length);
        double sum = 0;
        for (int i = sorted.Length - take; i < sorted.Length; i++)
            sum += sorted[i];
        return sum / take;
    }

    /// <summary>
    /// Per-bucket maximum rather than an average: a one-frame hitch shorter than the bucket has to
    /// survive the decimation, or the graph would cover up exactly what it exists to show.
    /// </summary>
    private static IReadOnlyList<double> Downsample(IReadOnlyList<double> data, int maxPoints)
    {
        if (data.Count <= maxPoints)
            return data.ToArray();
        var result = new double[maxPoints];
        // The buckets have fractional widths, so their edges are spread across the data without
        // gaps or overlap. Example: 3,000 points into 2,000 buckets gives widths of 1 or 2.
        double bucket = (double)data.Count / maxPoints;
        for (int i = 0; i < maxPoints; i++)
        {
            int from = (int)(i * bucket);
            int to = Math.Min(data.Count, (int)((i + 1) * bucket));
            // Starting at 0 is enough because frame times are never negative.
            double max = 0;
            for (int j = from; j < to; j++)
                if (data[j] > max) max = data[j];
            result[i] = Math.Round(max, 4);
        }
        return result;
    }
}
