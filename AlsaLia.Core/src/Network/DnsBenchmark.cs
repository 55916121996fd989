/*
 * Times DNS servers, the user's current ones plus every catalog provider not already among them,
 * by sending hand-built A queries over UDP and returning results fastest first. RunAsync builds
 * the subject list and measures all servers concurrently. MeasureAsync runs two passes over the
 * domain list and keeps the median of the second, using BuildQuery for each query.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Network;

/// <summary>Timing queries against common domains, so the fastest resolver can be shown rather than guessed at.</summary>
internal static class DnsBenchmark
{
    /// <summary>Domains that are cheap to resolve and that every user will have heard of.</summary>
    private static readonly string[] Domains =
    [
        "steampowered.com", "epicgames.com", "riotgames.com", "discord.com", "youtube.com",
        "twitch.tv", "ea.com", "battle.net", "microsoft.com", "github.com",
    ];

    /// <summary>
    /// Only the first two current servers are measured. A current server that matches a catalog
    /// primary or secondary is labelled with that provider's name and id.
    /// </summary>
    public static async Task<IReadOnlyList<DnsBenchmarkResult>> RunAsync(IReadOnlyList<string> current, CancellationToken ct)
    {
        var subjects = new List<(string Name, string Server, bool Current, string? Provider)>();
        foreach (var server in current.Take(2))
        {
            var provider = DnsCatalog.Providers.FirstOrDefault(p => p.Primary == server || p.Secondary == server);
            subjects.Add((provider is null ? "Your current DNS" : $"Your current DNS ({provider.Name})", server, true, provider?.Id));
        }

        // Catalog providers are added by primary address only, and skipped when that primary is
        // already a current server, so it is not measured twice.
        foreach (var provider in DnsCatalog.Providers)
            if (!subjects.Any(s => s.Server == provider.Primary))
                subjects.Add((provider.Name, provider.Primary, false, provider.Id));

        // All servers are measured at once, and each MeasureAsync call opens its own socket.
        var results = await Task.WhenAll(subjects.Select(s => MeasureAsync(s.Name, s.Server, s.Current, s.Provider, ct)))
                                .ConfigureAwait(false);

        // Servers with no successful reply have a null median, and double.MaxValue sorts them
        // last.
        return results.OrderBy(r => r.MedianMs ?? double.MaxValue).ToList();
    }

    private static async Task<DnsBenchmarkResult> MeasureAsync(string name, string server, bool current, string? provider, CancellationToken ct)
    {
        // Anything that doesn't parse as IPv4, such as an IPv6 server, reports no median and
        // counts every domain as a failure (10 with the current list).
        if (!System.Net.IPAddress.TryParse(server, out var address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            return new DnsBenchmarkResult(name, server, null, Domains.Length, current, provider);

        var times = new List<double>();
        var failures = 0;

        using var udp = new System.Net.Sockets.UdpClient(System.Net.Sockets.AddressFamily.InterNetwork);
        udp.Connect(address, 53);

        // Two passes per domain: the first warms any cache on the path, the second is what the user
        // will feel. Only the second is counted.
        for (var pass = 0; pass < 2; pass++)
            foreach (var domain in Domains)
            {
                ct.ThrowIfCancellationRequested();
                // Ids run from 1 to 65534, and a reply is matched to its query by this id.
                var id = (ushort)Random.Shared.Next(1, 65535);
                var query = BuildQuery(id, domain);

                // Each query gets 1.5 seconds, and the linked source still ends early if the
                // caller cancels.
                using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                timeout.CancelAfter(1500);

                try
                {
                    // The stopwatch covers the send and the wait, including any stray replies that
                    // are discarded.
                    var sw = Stopwatch.StartNew();
                    await udp.SendAsync(query, timeout.Token).ConfigureAwait(false);

                    while (true)
                    {
                        var reply = await udp.ReceiveAsync(timeout.Token).ConfigureAwait(false);
                        // Stray datagrams from other queries can arrive; only a matching id is an answer.
                        if (reply.Buffer.Length >= 12 && BinaryPrimitives.ReadUInt16BigEndian(reply.Buffer) == id)
                        {
                            if (pass == 1) times.Add(sw.Elapsed.TotalMilliseconds);
                            break;
                        }
                    }
                }
                catch (Exception ex) when ((ex is OperationCanceledException or System.Net.Sockets.SocketException) && !ct.IsCancellationRequested)
                {
                    // Timeouts and socket errors count as second-pass failures only while the
                    // caller has not cancelled; a caller cancellation propagates out.
                    if (pass == 1) failures++;
                }
            }

        double? median = null;
        if (times.Count > 0)
        {
            times.Sort();
            // For second-pass times of 12, 15, 20 and 30 ms, the median is (15 + 20) / 2 = 17.5.
            // With no successes it stays null.
            median = times.Count % 2 == 1
                ? times[times.Count / 2]
                : (times[times.Count / 2 - 1] + times[times.Count / 2]) / 2.0;
        }

        return new DnsBenchmarkResult(name, server, median, failures, current, provider);
    }

    /// <summary>A minimal recursive A query for <paramref name="domain"/> with the given message id.</summary>
    private static byte[] BuildQuery(ushort id, string domain)
    {
        var bytes = new List<byte>(64);

        Span<byte> header = stackalloc byte[12];
        BinaryPrimitives.WriteUInt16BigEndian(header, id);
        // Sets the recursion-desired flag, and offset 4 then holds a question count of 1, leaving
        // the other counts at zero.
        header[2] = 0x01;
        BinaryPrimitives.WriteUInt16BigEndian(header[4..], 1);
        bytes.AddRange(header.ToArray());

        // Each dot-separated label is written as a length byte followed by its ASCII bytes, and a
        // zero byte ends the name.
        foreach (var label in domain.Split('.'))
        {
            var raw = System.Text.Encoding.ASCII.GetBytes(label);
            bytes.Add((byte)raw.Length);
            bytes.AddRange(raw);
        }
        bytes.Add(0);

        bytes.AddRange([0, 1, 0, 1]); // QTYPE = A, QCLASS = IN
        return bytes.ToArray();
    }
}
