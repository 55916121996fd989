namespace AlsaLia.Core.Abstractions;

/// <summary>
/// A per-game optimization profile: the bundle of changes to apply while that
/// game is running.
/// </summary>
public sealed record GameProfile(
    string GameId,             // catalog id of the game
    bool Enabled,              // auto-optimize when detected
    bool HighPriority,         // raise the game process to High CPU priority
    bool HighPerformancePower, // switch Windows power plan to High Performance
    IReadOnlyList<string> AppsToClose, // background apps paused while playing
    bool AskFirst = true);     // ask before closing apps

/// <summary>A game launch or exit observed by the session watcher.</summary>
public sealed record GameSessionEvent(string GameId, string GameName, bool Started, string Summary);
