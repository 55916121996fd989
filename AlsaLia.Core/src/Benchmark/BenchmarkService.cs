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

        return BenchmarkStats.Build(label, DateTimeOffset.Now, frames, MaxGraphPoints);
    }
}
