/*
 * Immutable tweak metadata that TweakBase re-exposes; its Id also keys that tweak's backups.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Tweaks;

public sealed record TweakInfo(
    string Id,
    string Name,
    string Description,
    string Impact,
    TweakCategory Category,
    RiskLevel Risk = RiskLevel.Safe,
    bool IsPro = false,
    bool RequiresReboot = false);
