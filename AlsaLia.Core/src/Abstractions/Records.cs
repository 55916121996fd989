namespace AlsaLia.Core.Abstractions;

/// <summary>
/// One app that starts with Windows. Id is "startup.&lt;Source&gt;.&lt;Name&gt;"; the name is everything
/// after the second dot.
/// </summary>
public sealed record StartupEntry(
    string Id,
    string Name,
    string Command,
    StartupSource Source,
    bool IsEnabled,
    bool RequiresAdmin,
    StartupProtection Protection = StartupProtection.None,
    string? ProtectionReason = null);

/// <summary>
/// One BIOS setting check. AutoDetected is false when the check does not apply to this PC.
/// </summary>
public sealed record BiosCheck(
    string Id,
    string Title,
    ReadinessState State,
    string StatusText,
    string Why,
    IReadOnlyList<string> Steps,
    bool AutoDetected = true);

/// <summary>The board, its BIOS and the BIOS settings checked on it.</summary>
public sealed record BiosReport(
    string BoardMaker,
    string BoardModel,
    string BiosVersion,
    DateTime? BiosDate,
    string Brand,
    bool IsLaptop,
    bool IsAmd,
    IReadOnlyList<BiosCheck> Checks);
