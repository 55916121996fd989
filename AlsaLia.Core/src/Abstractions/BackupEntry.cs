using System.Text.Json;

namespace AlsaLia.Core.Abstractions;

/// <summary>One reversible change record. Stores the previous value so the tweak can be undone.</summary>
public sealed record BackupEntry(
    string TweakId,
    string Kind,
    string Target,
    string? OldValue,
    string? OldValueKind,
    DateTimeOffset CreatedAt);
