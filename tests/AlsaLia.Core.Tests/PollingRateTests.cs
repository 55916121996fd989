/*
 * Feeds synthetic input-event timestamps to PollingRateMeter and checks the rate, the snap to a
 * standard rate and the handling of idle gaps. It then checks the PollingAdvice text for
 * combinations of rate, monitor and CPU.
 */
using AlsaLia.Core.Input;

namespace AlsaLia.Core.Tests;

public class PollingRateTests
{
    /// <summary>
    /// Evenly spaced timestamps in milliseconds, for example 1 ms steps for a 1000 Hz device.
    /// </summary>
    private static List<double> Stream(double startMs, int events, double stepMs) =>
        Enumerable.Range(0, events).Select(i => startMs + i * stepMs).ToList();

    [Fact]
    public void SteadyThousandHzStream_ReadsAsThousandHz()
    {
        var r = PollingRateMeter.Compute(Stream(0, 500, 1.0));
        Assert.Equal(1000, r.NearestStandardHz);
        Assert.Equal(1000, r.AverageHz, 1);
        Assert.Equal(1000, r.PeakHz, 1);
    }

    [Fact]
    public void IdleGap_SplitsSessionsAndIsNotCounted()
    {
        var t = Stream(0, 100, 2.0);
        // If the 500 ms gap were counted, it would drag the average to about 222 Hz (199 intervals
        // over 896 ms).
        t.AddRange(Stream(t[^1] + 500, 100, 2.0));
        var r = PollingRateMeter.Compute(t);
        Assert.Equal(500, r.NearestStandardHz);
        Assert.Equal(500, r.AverageHz, 1);
    }

    [Fact]
    public void TooFewEvents_GiveNoRate()
    {
        var r = PollingRateMeter.Compute(Stream(0, 40, 1.0));
        Assert.Null(r.NearestStandardHz);
        Assert.Equal(0, r.AverageHz);
    }

    [Fact]
    public void Advice_FollowsRateMonitorAndCpu()
    {
        Assert.StartsWith("Too slow for gaming", PollingAdvice.For(125, 144, 16));
        Assert.StartsWith("Great: 1000 Hz", PollingAdvice.For(1000, 144, 16));
        Assert.Contains("On a 144 Hz monitor", PollingAdvice.For(8000, 144, 16));
        // The third argument changes the wording: 8 draws the CPU note where 16 does not.
        Assert.Contains("On this CPU", PollingAdvice.For(8000, 360, 8));
        Assert.StartsWith("Very high rate, fine on this PC", PollingAdvice.For(8000, 360, 16));
    }
}
