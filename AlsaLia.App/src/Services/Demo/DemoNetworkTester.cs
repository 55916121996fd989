/*
 * Answers the network tester calls with fixed figures after short delays, and uses a real
 * NetworkTester only for its region and DNS provider lists. TestRegionsAsync walks Regions, looks
 * up a made-up latency for each one and reports each result through progress as it goes. It then
 * returns all results sorted by average latency. The DNS and connection results are fixed and do
 * not depend on those lists.
 */
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Network;

namespace AlsaLia.App.Services.Demo;

/// <summary>Stand-in for the Network page so it renders without touching the network.</summary>
internal sealed class DemoNetworkTester : INetworkTester
{
    private readonly NetworkTester _real = new();   // the real curated catalogs are fine offline

    public IReadOnlyList<GameRegion> Regions => _real.Regions;
    public IReadOnlyList<DnsProvider> DnsProviders => _real.DnsProviders;

    public async Task<ConnectionQuality> TestConnectionAsync(int count = 20, CancellationToken ct = default)
    {
        // A fixed wait; cancelling throws from Task.Delay before any result is built.
        await Task.Delay(2200, ct);
        return new ConnectionQuality(
            Router: new PingStats("Your router", "192.168.1.1", count, count, 1, 2.4, 9, 1.8),
            Internet: new PingStats("Internet (Cloudflare)", "1.1.1.1", count, count - 1, 9, 12.6, 31, 4.2),
            IsWifi: true, AdapterName: "Intel(R) Wi-Fi 6E AX211 160MHz");
    }

    public async Task<IReadOnlyList<PingStats>> TestRegionsAsync(IProgress<PingStats>? progress = null, CancellationToken ct = default)
    {
        // Keys match region names exactly, using the default case-sensitive comparer.
        var fake = new Dictionary<string, double>
        {
            ["Stockholm"] = 14, ["Frankfurt"] = 27, ["Ireland"] = 41, ["London"] = 34, ["Paris"] = 36,
            ["Virginia (US East)"] = 98, ["Ohio (US Central)"] = 108, ["Oregon (US West)"] = 163,
            ["São Paulo"] = 212, ["Bahrain (Middle East)"] = 96, ["Singapore"] = 181, ["Tokyo"] = 248, ["Sydney"] = 302,
        };

        var list = new List<PingStats>();
        foreach (var r in Regions)
        {
            await Task.Delay(Random.Shared.Next(120, 260), ct);
            // A region not in the table falls back to 120 ms.
            double avg = fake.TryGetValue(r.Name, out var v) ? v : 120;
            // Example: Frankfurt at 27 gives a minimum of 25.5 and a maximum of 30.
            var s = new PingStats(r.Name, r.Host, 4, 4, MinMs: avg - 1.5, AvgMs: avg, MaxMs: avg + 3, JitterMs: 0.9);
            list.Add(s);
            progress?.Report(s);
        }
        // Progress arrives in catalog order, but the returned list is ascending by average;
        // OrderBy is stable, so ties keep catalog order.
        return list.OrderBy(s => s.AvgMs).ToList();
    }

    public async Task<IReadOnlyList<DnsBenchmarkResult>> BenchmarkDnsAsync(CancellationToken ct = default)
    {
        // The rows are fixed and ignore the DnsProviders list.
        await Task.Delay(1800, ct);
        // A boring home DNS row plus the good public ones — including one that should be preferred.
        return new[]
        {
            new DnsBenchmarkResult("Cloudflare", "1.1.1.1", 8.4, 0, false, "cloudflare"),
            new DnsBenchmarkResult("Google", "8.8.8.8", 11.9, 0, false, "google"),
            new DnsBenchmarkResult("Quad9", "9.9.9.9", 15.2, 0, false, "quad9"),
            new DnsBenchmarkResult("Your current DNS", "192.168.1.1", 34.7, 1, true, null),
        };
    }

    /// <summary>
    /// A fixed single server, matching the home row in BenchmarkDnsAsync.
    /// </summary>
    public IReadOnlyList<string> GetCurrentDnsServers() => new[] { "192.168.1.1" };
}
