using Microsoft.Win32;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Tweaks;

/// <summary>One registry value to apply by a tweak.</summary>
/// <param name="AssumedIfMissing">
/// What the value counts as when it isn't present at all. Many tweaks express their desired state
/// as "not present" (e.g. removing <c>HibernateEnabled</c>) — and crucially, on a fresh Windows
/// install almost none of those values exist by default. Treating a missing value as "unknown"
/// makes the tweak stick permanently on "Needs reapply" even after the user did apply it; supplying
/// <c>AssumedIfMissing</c> lets detection treat absent-equals-default instead.
/// </param>
public sealed record RegistrySetting(
    RegistryHive Hive,
    string Path,
    string ValueName,
    object Value,
    RegistryValueKind Kind,
    object? AssumedIfMissing = null)
{
    /// <summary>
    /// A null assumedIfMissing means an absent value never counts as applied.
    /// </summary>
    public static RegistrySetting Dword(RegistryHive hive, string path, string name, int value, int? assumedIfMissing = null) =>
        new(hive, path, name, value, RegistryValueKind.DWord, assumedIfMissing);

    public static RegistrySetting String(RegistryHive hive, string path, string name, string value, string? assumedIfMissing = null) =>
        new(hive, path, name, value, RegistryValueKind.String, assumedIfMissing);

    /// <summary>
    /// Key used to match backups to settings; comparisons elsewhere ignore case.
    /// </summary>
    public string Target => Reg.Target(Hive, Path, ValueName);
}
