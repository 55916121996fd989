namespace AlsaLia.Core.Abstractions;

/// <summary>
/// Declared in ascending order of severity, from Good to Critical.
/// </summary>
public enum FindingSeverity
{
    Good,
    Info,
    Warning,
    Critical
}
