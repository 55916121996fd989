/*
 * Immutable records that carry hardware scan results and progress, benchmark output and live
 * samples, cleanable targets and game entries; they hold data only and validate nothing.
 */
namespace AlsaLia.Core.Abstractions;

/// <summary>
/// Findings may be empty and HealthScore accepts any int; record equality compares the Findings
/// list by reference, not by its items.
/// </summary>
public sealed record ScanReport(
    HardwareInfo                    Hardware,
    IReadOnlyList<ScanFinding>      Findings,
    int                             HealthScore,
    DateTimeOffset                  ScannedAt);

/// <summary>
/// Percent is an unchecked double, so its scale is not fixed by this type.
/// </summary>
public sealed record ScanProgress(double Percent, string Step);

/// <summary>Result of a single benchmark run.</summary>
public sealed record BenchmarkResult(
    string                     Label,
    DateTimeOffset             RunAt,
    TimeSpan                   Duration,
    double                     AvgFps,
    double                     OnePercentLowFps,
    double                     PointOnePercentLowFps,
    double                     FrametimeAvgMs,
    double                     FrametimeStdDevMs,
    IReadOnlyList<double>      FrametimesMs);

/// <summary>
/// One sample emitted by an in-progress benchmark session.
/// </summary>
public sealed record BenchmarkSample(
    double   ElapsedSeconds,
    double   FrametimeMs,
    double   CurrentFps);

/// <summary>
/// SizeBytes is a long so totals beyond 2 GB fit.
/// </summary>
public sealed record CleanTarget(
    string Id,
    string Name,
    string Description,
    long   SizeBytes,
    int    FileCount);

/// <summary>
/// ProcessNames compares by list reference under record equality.
/// </summary>
public sealed record GameInfo(
    string                    Id,
    string                    Name,
    IReadOnlyList<string>     ProcessNames);
