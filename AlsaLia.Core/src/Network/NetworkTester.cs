using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Network;

/// <summary>
/// Ping, jitter and loss to the router and the internet, round trips to the game-server regions,
/// and the DNS benchmark. Constructing one touches nothing; only the tests use the network.
/// </summary>
public sealed class NetworkTester : INetworkTester
{
    /// <summary>Cloudflare's resolver, which answers ping from almost every network.</summary>
    private const string InternetHost = "1.1.1.1";

    /// <summary>A ping with no reply within this time counts as lost.</summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The AWS regions where many games host their servers; each is pinged at its EC2 endpoint.
    /// Names and game lines are localization keys.
    /// </summary>
    private static readonly IReadOnlyList<GameRegion> AwsRegions =
    [
        Aws("eu-north-1", "Stockholm", "Fortnite, Apex, Rust, many EU games"),
        Aws("eu-central-1", "Frankfurt", "Fortnite (EU), PUBG, many EU games"),
        Aws("eu-west-1", "Ireland", "Fortnite, Rocket League, many EU games"),
        Aws("eu-west-2", "London", "Many EU games"),
        Aws("eu-west-3", "Paris", "Many EU games"),
        Aws("us-east-1", "Virginia (US East)", "Fortnite (NA East), most NA games"),
        Aws("us-east-2", "Ohio (US Central)", "Fortnite (NA Central)"),
        Aws("us-west-2", "Oregon (US West)", "Fortnite (NA West)"),
        Aws("sa-east-1", "São Paulo", "Brazil servers"),
        Aws("me-south-1", "Bahrain (Middle East)", "Middle East servers"),
        Aws("ap-southeast-1", "Singapore", "Asia servers"),
        Aws("ap-northeast-1", "Tokyo", "Asia servers"),
        Aws("ap-southeast-2", "Sydney", "Oceania servers"),
    ];

    public IReadOnlyList<GameRegion> Regions => AwsRegions;

    public IReadOnlyList<DnsProvider> DnsProviders => DnsCatalog.Providers;

    public async Task<ConnectionQuality> TestConnectionAsync(int count = 20, CancellationToken ct = default)
    {
        var adapter = ActiveAdapters().FirstOrDefault();
        var gateway = adapter is null ? null : Gateway(adapter);

        // Router and internet are pinged side by side, 200 ms apart, so 20 pings take about five
        // seconds. A PC without a gateway gets a router row with nothing sent.
        var router = gateway is null
            ? Task.FromResult(new PingStats("Your router", "", 0, 0, null, null, null, null))
            : PingAsync("Your router", gateway.ToString(), count, 200, ct);
        var internet = PingAsync("Internet (Cloudflare)", InternetHost, count, 200, ct);

        return new ConnectionQuality(await router.ConfigureAwait(false), await internet.ConfigureAwait(false),
            adapter?.NetworkInterfaceType == NetworkInterfaceType.Wireless80211, adapter?.Description ?? "");
    }

    public async Task<IReadOnlyList<PingStats>> TestRegionsAsync(IProgress<PingStats>? progress = null, CancellationToken ct = default)
    {
        // Every region is pinged at once and reported the moment its four pings are done.
        var results = await Task.WhenAll(AwsRegions.Select(async r =>
        {
            var stats = await PingAsync(r.Name, r.Host, 4, 100, ct).ConfigureAwait(false);
            progress?.Report(stats);
            return stats;
        })).ConfigureAwait(false);

        // Fastest first; regions that never answered have no average and sort last.
        return results.OrderBy(s => s.AvgMs ?? double.MaxValue).ToList();
    }

    public Task<IReadOnlyList<DnsBenchmarkResult>> BenchmarkDnsAsync(CancellationToken ct = default) =>
        DnsBenchmark.RunAsync(GetCurrentDnsServers(), ct);

    /// <summary>The IPv4 DNS servers of the active adapters, those of the adapter with the gateway first.</summary>
    public IReadOnlyList<string> GetCurrentDnsServers() =>
        ActiveAdapters().SelectMany(n => n.GetIPProperties().DnsAddresses)
            .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
            .Select(a => a.ToString()).Distinct().ToList();

    private static GameRegion Aws(string id, string name, string games) => new(id, name, $"ec2.{id}.amazonaws.com", games);

    /// <summary>Adapters that are up, loopback aside; those with an IPv4 gateway, which carry the traffic, come first.</summary>
    private static List<NetworkInterface> ActiveAdapters() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .OrderBy(n => Gateway(n) is null)
            .ToList();

    private static IPAddress? Gateway(NetworkInterface adapter) =>
        adapter.GetIPProperties().GatewayAddresses.Select(g => g.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(IPAddress.Any));

    /// <summary>
    /// Pings <paramref name="host"/> <paramref name="count"/> times, <paramref name="gapMs"/> apart.
    /// Jitter is the mean change between consecutive replies, e.g. 10, 14, 12 ms gives 3 ms.
    /// </summary>
    private static async Task<PingStats> PingAsync(string name, string host, int count, int gapMs, CancellationToken ct)
    {
        using var ping = new Ping();
        var times = new List<double>();
        for (var i = 0; i < count; i++)
        {
            if (i > 0) await Task.Delay(gapMs, ct).ConfigureAwait(false);
            try
            {
                var reply = await ping.SendPingAsync(host, Timeout, cancellationToken: ct).ConfigureAwait(false);
                if (reply.Status == IPStatus.Success) times.Add(reply.RoundtripTime);
            }
            catch (PingException)
            {
                // A name that does not resolve or a network that is down counts as a lost ping.
            }
        }

        if (times.Count == 0) return new PingStats(name, host, count, 0, null, null, null, null);
        var jitter = times.Zip(times.Skip(1), (a, b) => Math.Abs(b - a)).DefaultIfEmpty(0).Average();
        return new PingStats(name, host, count, times.Count, times.Min(), times.Average(), times.Max(), jitter);
    }
}
