namespace AlsaLia.Core.Abstractions;

/// <summary>
/// Declared in ascending order of severity, from Info to Critical.
/// </summary>
public enum FindingSeverity
{
    Info,
    Warning,
    Critical
}
