namespace AlsaLia.Core.Abstractions;

/// <summary>
/// Tri-state for a readiness question: something the machine has (Yes), something it
/// doesn't have or doesn't use (No), or something we couldn't determine (Unknown).
/// </summary>
public enum ReadinessState
{
    /// <summary>
    /// No is zero, so a default or uninitialized ReadinessState reads as No rather than Unknown.
    /// </summary>
    No = 0,
    Yes = 1,
    /// <summary>
    /// Values are explicit, so reordering members keeps their numbers; changing one alters any
    /// stored or compared integer.
    /// </summary>
    Unknown = 2,
}

/// <summary>
/// The state of the platform security components that modern kernel anti-cheats
/// require: TPM 2.0, Secure Boot, and VBS / Memory Integrity.
/// </summary>
public sealed record AntiCheatReadiness(
    ReadinessState Tpm20,
    ReadinessState SecureBoot,
    ReadinessState Vbs,
    ReadinessState MemoryIntegrity,
    bool ReadyForVanguard,
    bool ReadyForFaceit,
    string Summary);
