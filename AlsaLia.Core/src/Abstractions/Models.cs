/*
 * Immutable value records for connection quality, game regions, DNS providers and benchmark
 * results, and app packages that are removable or were removed; being records, they compare by
 * value.
 */
namespace AlsaLia.Core.Abstractions;

public sealed record ConnectionQuality(PingStats Router, PingStats Internet, bool IsWifi, string AdapterName);

public sealed record GameRegion(string Id, string Name, string Host, string Games);

public sealed record DnsProvider(string Id, string Name, string Primary, string Secondary, string Note);

/// <summary>
/// MedianMs and ProviderId are nullable, and Reachable depends only on MedianMs, so a nonzero
/// Failures count does not make a result unreachable.
/// </summary>
public sealed record DnsBenchmarkResult(string Name, string Server, double? MedianMs, int Failures, bool CurrentSystem, string? ProviderId)
{
    /// <summary>A null median means the server never answered.</summary>
    public bool Reachable => MedianMs is not null;
}

public sealed record BloatApp(string Name, string DisplayName, string Description, string PackageFullName, string PackageFamilyName, bool Recommended);

public sealed record RemovedApp(string DisplayName, string PackageFamilyName, DateTimeOffset RemovedAt);
