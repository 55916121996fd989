/*
 * Lists the games the application recognises, each with an id, a display name and one or more
 * process names. It answers whether a process name belongs to any of them through a
 * case-insensitive set built once from that list.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Games;

public static class GameCatalog
{
    public static IReadOnlyList<GameInfo> Known { get; } = new[]
    {
        new GameInfo("cs2", "Counter-Strike 2", new[] { "cs2" }),
        new GameInfo("valorant", "Valorant", new[] { "VALORANT-Win64-Shipping" }),
        new GameInfo("fortnite", "Fortnite", new[] { "FortniteClient-Win64-Shipping" }),
        new GameInfo("apex", "Apex Legends", new[] { "r5apex", "r5apex_dx12" }),
        new GameInfo("cod", "Call of Duty", new[] { "cod", "BlackOps6", "ModernWarfare" }),
        new GameInfo("overwatch", "Overwatch 2", new[] { "Overwatch" }),
        new GameInfo("r6", "Rainbow Six Siege", new[] { "RainbowSix", "RainbowSix_Vulkan" }),
        new GameInfo("marvelrivals", "Marvel Rivals", new[] { "Marvel-Win64-Shipping" }),
        new GameInfo("lol", "League of Legends", new[] { "League of Legends" }),
        new GameInfo("dota2", "Dota 2", new[] { "dota2" }),
        new GameInfo("rocketleague", "Rocket League", new[] { "RocketLeague" }),
        new GameInfo("gta5", "GTA V", new[] { "GTA5", "GTA5_Enhanced" }),
        new GameInfo("roblox", "Roblox", new[] { "RobloxPlayerBeta" }),
        new GameInfo("minecraft", "Minecraft (Bedrock)", new[] { "Minecraft.Windows" }),
    };

    /// <summary>
    /// Static initializers run in textual order, so this must stay below Known; placed above it,
    /// SelectMany would read a null Known and type initialization would fail. A process name listed
    /// under two games collapses to one entry.
    /// </summary>
    private static readonly HashSet<string> AllGameProcesses = new(Known.SelectMany(g => g.ProcessNames),
        StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whole-name match ignoring case only, so "R5APEX" matches but "r5apex.exe" or a padded "
    /// r5apex" returns false.
    /// </summary>
    public static bool IsGameProcess(string processName) => AllGameProcesses.Contains(processName);
}
