/*
 * Fixed list of public resolvers, each with an id, a display name, primary and secondary IPv4
 * addresses and a one-line note. The benchmark times every primary listed here.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Network;

/// <summary>Well-known public DNS resolvers the user can switch to.</summary>
public static class DnsCatalog
{
    public static readonly IReadOnlyList<DnsProvider> Providers =
    [
        new DnsProvider("cloudflare", "Cloudflare", "1.1.1.1", "1.0.0.1", "Usually the fastest. Doesn't log your IP."),
        new DnsProvider("google", "Google", "8.8.8.8", "8.8.4.4", "Fast and reliable everywhere."),
        new DnsProvider("quad9", "Quad9", "9.9.9.9", "149.112.112.112", "Blocks known malware domains."),
    ];
}
