/*
 * Estimates a device's polling rate from event timestamps in milliseconds and turns a rate into
 * advice text. Compute splits the timestamps into bursts, takes a mean rate and a high-percentile
 * rate over 64-gap windows, and caps both using NearestStandard. For picks a message from a rate,
 * the monitor refresh rate and the CPU thread count.
 */
namespace AlsaLia.Core.Input;

public sealed record PollingRateResult(int Events, double AverageHz, double PeakHz, int? NearestStandardHz);

public static class PollingRateMeter
{
    private static readonly int[] Standard = [125, 250, 500, 1000, 2000, 4000, 8000];
    private const int Window = 64;

    public static PollingRateResult Compute(IReadOnlyList<double> timestampsMs)
    {
        var sessions = new List<List<double>>();
        var current = new List<double>();
        for (var i = 1; i < timestampsMs.Count; i++)
        {
            var gap = timestampsMs[i] - timestampsMs[i - 1];
            // A gap over 25 ms ends the burst and is dropped, so pauses in movement do not lower
            // the rate. Negative gaps are skipped without ending the burst.
            if (gap < 0) continue;
            if (gap > 25) { if (current.Count > 0) sessions.Add(current); current = []; }
            else current.Add(gap);
        }
        if (current.Count > 0) sessions.Add(current);

        var gaps = sessions.Sum(s => s.Count);
        var total = sessions.Sum(s => s.Sum());
        if (gaps < 50 || total <= 0) return new(timestampsMs.Count, 0, 0, null);

        // For example, 100 gaps totalling 100 ms give 100 / 0.1 s = 1000 Hz. Fewer than 50 gaps
        // returns zero rates and no standard.
        var average = gaps / (total / 1000.0);
        var nearest = NearestStandard(average);
        var local = new List<double>();
        foreach (var session in sessions)
        {
            var sum = 0.0;
            for (var i = 0; i < session.Count; i++)
            {
                sum += session[i];
                // This keeps a running sum of the last 64 gaps, so a burst shorter than 64 gaps
                // adds no window rate.
                if (i >= Window) sum -= session[i - Window];
                if (i >= Window - 1 && sum > 0) local.Add(Window / (sum / 1000.0));
            }
        }
        var peak = average;
        if (local.Count > 0)
        {
            local.Sort();
            // This is the 90th percentile: with 11 sorted rates, index floor(10 × 0.9) = 9 is
            // picked.
            peak = local[(int)Math.Floor((local.Count - 1) * 0.9)];
        }
        // For example, an average of 1030 Hz snaps to 1000, so both rates become 1000. The peak
        // never falls below the capped average.
        peak = Math.Clamp(peak, Math.Min(average, nearest), nearest);
        average = Math.Min(average, nearest);
        return new(timestampsMs.Count, average, peak, nearest);
    }

    public static int NearestStandard(double hz)
    {
        if (hz <= 0) return Standard[0];
        var logHz = Math.Log2(hz);
        // Rates are compared on a log scale, so 700 Hz maps to 500 rather than 1000. OrderBy is
        // stable, so a tie keeps the lower rate.
        return Standard.OrderBy(s => Math.Abs(Math.Log2(s) - logHz)).First();
    }
}

public static class PollingAdvice
{
    public const string HowTo =
        "Change it in your mouse software: Logitech G HUB, Razer Synapse, SteelSeries GG, Corsair iCUE, " +
        "or your mouse brand's app or web driver. 4000–8000 Hz usually needs the cable or the included high-speed dongle.";

    public static string For(int rateHz, int? monitorHz, int cpuThreads) => rateHz switch
    {
        <= 125 => "Too slow for gaming. Set 1000 Hz in your mouse software: aiming feels smoother and it costs nothing.",
        <= 500 => "OK, but set 1000 Hz in your mouse software if it allows it: it is the gaming standard and costs almost no CPU.",
        1000 => "Great: 1000 Hz is the standard for gaming. Going higher only helps a little, mostly on 240 Hz+ monitors.",
        2000 => "Great. A good balance between smoothness and CPU use.",
        _ when cpuThreads < 12 || monitorHz < 240 => monitorHz < 240
            ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "Very high rate. On a {0} Hz monitor the gain over 1000–2000 Hz is small. If you notice stutter or high CPU use in games, set 2000–4000 Hz in your mouse software.", monitorHz)
            : "Very high rate. On this CPU the gain over 1000–2000 Hz is small. If you notice stutter or high CPU use in games, set 2000–4000 Hz in your mouse software.",
        _ => "Very high rate, fine on this PC. If a CPU-heavy game ever stutters, try 4000 Hz in your mouse software.",
    };
}
