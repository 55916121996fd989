namespace AlsaLia.Core.Abstractions;

/// <summary>One thing detected by the health scan: a vulnerability or an optimization opportunity.</summary>
public sealed record ScanFinding(
    string Id,
    string Title,
    string Detail,
    FindingSeverity Severity,
    int ScorePenalty,
    string? FixTweakId = null,                        // id of a tweak that applies the recommended change
    string? GuideUrl = null);                           // external documentation
