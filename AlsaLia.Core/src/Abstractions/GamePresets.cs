namespace AlsaLia.Core.Abstractions;

/// <summary>
/// One concrete setting the player can change, with the number or mode to set it
/// to and a one-line reason.
/// </summary>
public sealed record GameSettingTip(string Setting, string Recommended, string Why);

/// <summary>
/// A per-game settings recommendation: a list of concrete settings a player can
/// enter in a settings menu, plus vendor-specific notes.
/// </summary>
public sealed record GamePreset(
    string GameId,               // catalog id of the game
    string GameName,             // display name
    string Goal,                 // what the player is trying to achieve, e.g. "higher FPS"
    IReadOnlyList<GameSettingTip> Tips,
    string NvidiaNote,           // vendor-specific angle, empty when none
    string AmdNote,
    string IntelNote);
