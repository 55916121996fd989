namespace AlsaLia.Core.Abstractions;

/// <summary>Rapid-fire live system stats. GPU values are null when unavailable (e.g., Mac or no sensors).</summary>
public sealed record LiveStats(
    double CpuLoadPercent,
    double RamUsedGb,
    double RamTotalGb,
    double? GpuLoadPercent,
    double? GpuTempC,
    double? GpuVramUsedGb,
    double? CpuTempC);

/// <summary>Result of GPU driver auditing: installed vs latest, age, and whether it is likely outdated.</summary>
public sealed record DriverStatus(
    string Vendor,
    string GpuName,
    string InstalledVersion,
    DateTime? DriverDate,
    int? AgeDays,
    bool LikelyOutdated,
    string LatestVersion,
    string DownloadUrl,
    /// <summary>True when LatestVersion was fetched live from vendor metadata (GPUInf / LVFS) rather than a hardcoded snapshot.</summary>
    bool CheckedOnline = false,
    /// <summary>Release date of the latest driver build, when the vendor metadata provides one.</summary>
    DateTime? LatestReleaseDate = null,
    /// <summary>Short human-readable note about the online check (e.g. "Checked online via GPUInf").</summary>
    string? CheckNote = null);

/// <summary>A tweak the user applied that no longer reads as applied, identified by id and name.</summary>
public sealed record TweakDrift(string TweakId, string TweakName);

/// <summary>Round-trip ICMP statistics for one reference host.</summary>
public sealed record PingStats(string Name, string Host, int Sent, int Received, double? MinMs, double? AvgMs, double? MaxMs, double? JitterMs)
{
    /// <summary>
    /// Zero packets sent reports 0% loss rather than dividing by zero, so an unrun test looks
    /// lossless; check Sent or Reachable too. Example: Sent 10, Received 7 gives 30% loss.
    /// </summary>
    public double LossPercent => Sent == 0 ? 0 : 100.0 * (Sent - Received) / Sent;

    /// <summary>
    /// One reply is enough to count the host as reachable, however high the loss; with nothing sent
    /// this is false even though LossPercent reads 0.
    /// </summary>
    public bool Reachable => Received > 0;
}
