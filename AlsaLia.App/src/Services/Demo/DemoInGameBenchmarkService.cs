using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Benchmark;

namespace AlsaLia.App.Services.Demo;

/// <summary>
/// Stand-in for the PresentMon reading in a game so the in-game benchmark page can be exercised
/// without a game (or PresentMon) installed. Generates a plausible ~3.5ms-frametime load with
/// some jitter and the occasional spike, scaled down a bit for the "after" run.
/// </summary>
internal sealed class DemoInGameBenchmarkService : IInGameBenchmarkService
{
    public bool IsAvailable => true;

    public string? UnavailableReason => null;

    public IReadOnlyList<string> GetCandidateProcesses() => new[] { "cs2", "VALORANT-Win64-Shipping" };

    public async Task<BenchmarkResult> CaptureAsync(string processName, string label, TimeSpan duration,
        IProgress<BenchmarkSample>? live = null, CancellationToken ct = default)
    {
        // Names are checked with the same rule used for real captures, so invalid input fails the
        // same way.
        if (!PresentMonService.IsValidProcessName(processName))
            throw new ArgumentException("That process name is not valid.", nameof(processName));

        // "After" runs a touch faster/smoother than "Before", so the comparison reads as an improvement.
        bool isAfter = label.StartsWith("After", StringComparison.OrdinalIgnoreCase);
        bool valorant = processName.StartsWith("VALORANT", StringComparison.OrdinalIgnoreCase);
        // Valorant runs near 2.55 ms per frame; the After run is 6 percent shorter, for example
        // 3.7 ms becomes about 3.48 ms.
        double baseFt = (valorant ? 2.55 : 3.7) * (isAfter ? 0.94 : 1.0);
        double jitter = (valorant ? 0.35 : 0.55) * (isAfter ? 0.75 : 1.0);
        double spikeChance = isAfter ? 0.004 : 0.011;

        var rng = new Random();
        // Brief "starting" delay.
        await Task.Delay(600, ct);

        // About 400 frames per second of duration are reserved up front; a zero or negative
        // duration falls back to 1024.
        var frames = new List<double>(capacity: duration.TotalSeconds > 0 ? (int)(duration.TotalSeconds * 400) : 1024);
        var start = DateTime.UtcNow;
        TimeSpan elapsed = TimeSpan.Zero;

        // Rolling window of the last ~500ms of samples for a live FPS estimate.
        var recent = new Queue<double>();
        double recentSum = 0;
        const double window = 500.0;

        while (elapsed < duration)
        {
            ct.ThrowIfCancellationRequested();
            // ~30 Hz progress refresh.
            await Task.Delay(33, ct);
            elapsed = DateTime.UtcNow - start;

            // Generate one batch (~33ms worth, varying frame count) so the FPS estimate updates smoothly.
            double batch = 0; double batchMax = 0;
            // Frames are generated until they add up to at least 33 ms, so each batch holds a
            // varying number of frames.
            while (batch < 33)
            {
                double drift = Math.Sin(elapsed.TotalSeconds * 0.45) * 0.35 + Math.Sin(elapsed.TotalSeconds * 1.7) * 0.12;
                double ft = baseFt * (1 + drift * 0.25) + (rng.NextDouble() - 0.5) * jitter * 2;
                if (rng.NextDouble() < spikeChance) ft += rng.NextDouble() * (isAfter ? 6 : 11) + 2; // stutter spike
                // A 1.6 ms floor keeps jitter from producing zero or negative frame times.
                ft = Math.Max(1.6, ft);
                frames.Add(ft);
                batch += ft;
                batchMax = Math.Max(batchMax, ft);

                recent.Enqueue(ft);
                recentSum += ft;
                // The oldest frames are dropped while the rest still cover 500 ms, and at least
                // one frame is always kept, so the sum never reaches zero.
                while (recent.Count > 1 && recentSum - recent.Peek() >= window)
                    recentSum -= recent.Dequeue();
            }

            // For example, 140 frames adding up to 500 ms give 280 FPS.
            double liveFps = recent.Count * 1000.0 / recentSum; // frames over the window / seconds covered
            live?.Report(new BenchmarkSample(elapsed.TotalSeconds, batchMax, liveFps));
        }

        const int maxGraphPoints = 2000;
        return BenchmarkStats.Build(label, DateTimeOffset.Now, frames, maxGraphPoints);
    }
}
