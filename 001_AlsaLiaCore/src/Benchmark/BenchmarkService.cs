using System.Diagnostics;
using System.Threading;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Benchmark;

/// <summary>
/// Measures how smoothly the machine runs a synthetic game loop (see <see cref="PulseWorkload"/>) and
/// keeps the last <see cref="HistoryLimit"/> runs on disk, so you can compare before and after
/// tweaking. Deliberately compares runs on the same machine: the number itself isn't portable.
/// </summary>
public sealed class BenchmarkService : IBenchmarkService
{
    /// <summary>Runs beyond this many are dropped, oldest first.</summary>
    private const int HistoryLimit = 50;

    /// <summary>Most points a run keeps for its frame-time graph; longer runs are downsampled.</summary>
    private const int MaxGraphPoints = 2000;

    /// <summary>Initialisation (JIT, page faults, cold caches) is excluded from the statistics.</summary>
    private static readonly TimeSpan WarmUp = TimeSpan.FromSeconds(3);

    /// <summary>How often a live FPS sample is reported: 30 readings a second.</summary>
    private static readonly double LiveInterval = 1.0 / 30;

    private readonly string _path;
    private readonly List<BenchmarkResult> _history;
    private readonly object _gate = new();

    public BenchmarkService() : this(Path.Combine(AlsaLiaServices.DataFolder, "benchmarks.json")) { }

    public BenchmarkService(string path)
    {
        _path = path;
        // A file that is missing or won't load starts an empty history; the problem is kept so the
        // UI can show it.
        _history = JsonFile.Read<List<BenchmarkResult>>(path, () => [], out var loadProblem);
        _history.RemoveAll(r => r is null); // tolerate a hand-edited file missing a decoded entry
        LoadProblem = loadProblem is null ? null : "Your benchmark history could not be loaded: " + loadProblem;
    }

    public string? LoadProblem { get; }

    public IReadOnlyList<BenchmarkResult> History
    {
        get
        {
            lock (_gate)
                return _history.ToArray();
        }
    }

    public void Save(BenchmarkResult result)
    {
        lock (_gate)
        {
            _history.Add(result);
            // Drops the oldest runs so that at most HistoryLimit are kept, and writes under the
            // lock so two saves can't interleave on disk.
            if (_history.Count > HistoryLimit)
                _history.RemoveRange(0, _history.Count - HistoryLimit);
            JsonFile.WriteAtomic(_path, _history);
        }
    }

    public Task<BenchmarkResult> RunAsync(string label, TimeSpan duration, IProgress<BenchmarkSample>? live = null, CancellationToken ct = default)
    {
        if (duration <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(duration));

        // A dedicated thread, not Task.Run: a busy pool delays the start (and therefore every
        // frame after it), which is exactly what the measurement must not do.
        var tcs = new TaskCompletionSource<BenchmarkResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The result is set from this thread, and RunContinuationsAsynchronously keeps awaiters
        // from running their code on it.
        var thread = new Thread(() =>
        {
            try { tcs.SetResult(Run(label, duration, live, ct)); }
            catch (OperationCanceledException) { tcs.SetCanceled(ct); }
            catch (Exception ex) { tcs.SetException(ex); }
        })
        { Name = "AlsaLia Pulse game loop", IsBackground = true, Priority = ThreadPriority.Highest };
        thread.Start();
        return tcs.Task;
    }

    // The game loop proper.
    private static BenchmarkResult Run(string label, TimeSpan duration, IProgress<BenchmarkSample>? live, CancellationToken ct)
    {
        var game = new PulseWorkload();

        // Warm-up is capped at a third of the run. Example: a 6 s run warms up for 2 s, and a 30 s
        // run for 3 s.
        TimeSpan warmUp = TimeSpan.FromTicks(Math.Min(WarmUp.Ticks, duration.Ticks / 3));
        double msPerTick = 1000.0 / Stopwatch.Frequency;
        long start = Stopwatch.GetTimestamp();
        long warmUpEnd = start + (long)(warmUp.TotalSeconds * Stopwatch.Frequency);
        long end = start + (long)(duration.TotalSeconds * Stopwatch.Frequency);
        var frames = new List<double>(capacity: 200_000);

        long nextSampleAt = start;
        long windowStart = start;
        int windowFrames = 0;
        long frameStart = Stopwatch.GetTimestamp();
        long now = frameStart;

        while (now < end)
        {
            // Cancellation is checked once per frame, so stopping waits for the current Frame call
            // to finish.
            ct.ThrowIfCancellationRequested();
            game.Frame();
            now = Stopwatch.GetTimestamp();
            double dtMs = (now - frameStart) * msPerTick;
            frameStart = now;

            // Frames that end after warm-up are recorded, including the first one, which may have
            // started during warm-up.
            if (now >= warmUpEnd)
                frames.Add(dtMs);

            windowFrames++;
            // The FPS for each window covers every frame since the last sample, so the first
            // reading comes from the very first frame.
            if (live is not null && now >= nextSampleAt)
            {
                double secs = (double)(now - windowStart) / Stopwatch.Frequency;
                double fps = secs > 0 ? windowFrames / secs : 0;
                live.Report(new BenchmarkSample((double)(now - start) / Stopwatch.Frequency, dtMs, fps));
                windowStart = now;
                windowFrames = 0;
                nextSampleAt = now + (long)(LiveInterval * Stopwatch.Frequency);
            }
        }

        // Keeps the workload's result reachable so its work can't be treated as dead code and
        // dropped.
        GC.KeepAlive(game.Checksum);
        if (frames.Count == 0)
            throw new InvalidOperationException("The benchmark did not complete any frames.");

        double totalMs = frames.Sum();
        double avgMs = totalMs / frames.Count;
        // This is the population variance, divided by n rather than n - 1.
        double variance = frames.Sum(f => (f - avgMs) * (f - avgMs)) / frames.Count;

        var sorted = frames.ToArray();
        Array.Sort(sorted);

        return new BenchmarkResult(
            Label: label,
            RunAt: DateTimeOffset.Now,
            Duration: TimeSpan.FromMilliseconds(totalMs),
            AvgFps: frames.Count / (totalMs / 1000.0),
            OnePercentLowFps: 1000.0 / SlowestMean(sorted, 0.01),
            PointOnePercentLowFps: 1000.0 / SlowestMean(sorted, 0.001),
            FrametimeAvgMs: avgMs,
            FrametimeStdDevMs: Math.Sqrt(variance),
            FrametimesMs: Downsample(frames, MaxGraphPoints));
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
    private static IReadOnlyList<double> Downsample(List<double> data, int maxPoints)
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
