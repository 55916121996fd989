/*
 * Decides whether a process name belongs to Windows, security or anti-cheat software, the audio
 * stack, GPU and peripheral vendors, game launchers or the application itself, and answers true
 * for those. A name counts as protected if it is in a case-insensitive exact set or starts with
 * one of a short list of prefixes that catch whole families. Blank input is also protected. None
 * of the game process names in GameCatalog passes either test, so IsProtected returns false for
 * each of them.
 */
namespace AlsaLia.Core.Games;

public static class ProtectedProcesses
{
    // Lower-case process base names (no extension).
    private static readonly HashSet<string> Exact = new(StringComparer.OrdinalIgnoreCase)
    {
        // Windows core
        "idle", "system", "registry", "smss", "csrss", "wininit", "winlogon",
        "services", "lsass", "lsaiso", "svchost", "fontdrvhost", "dwm", "explorer",
        "sihost", "taskhostw", "ctfmon", "runtimebroker", "searchhost", "searchapp",
        "searchui", "searchindexer", "startmenuexperiencehost", "shellexperiencehost",
        "shellhost", "textinputhost", "applicationframehost", "systemsettings",
        "lockapp", "logonui", "userinit", "conhost", "dllhost", "taskmgr",
        "spoolsv", "wudfhost", "dashost", "wlanext", "memory compression",
        "secure system", "mmc", "msiexec", "trustedinstaller", "tiworker",
        "wuauclt", "usocoreworker", "mousocoreworker", "widgets", "widgetservice",
        "phoneexperiencehost", "gamebar", "gamebarftserver", "gamingservices",
        "gamingservicesnet", "xboxpcapp", "xboxappservices", "openconsole",
        "windowsterminal", "cmd", "powershell", "pwsh", "audiodg",
        // Audio stack
        "rtkauduservice64", "rtkaudioservice64", "rthdvcpl", "ravbg64",
        "nahimicsvc64", "nahimicsvc32", "voicemeeter", "voicemeeterpro",
        "voicemeeter8", "voicemeeter8x64",
        // Security
        "msmpeng", "nissrv", "mpdefendercoreservice", "securityhealthservice",
        "securityhealthsystray", "smartscreen", "sgrmbroker", "avp", "avpui",
        "avgui", "avgsvc", "avastui", "avastsvc", "bdagent", "bdservicehost",
        "vsserv", "mcshield", "mcuicnt", "mfemms", "ekrn", "egui",
        "nortonsecurity", "ns", "nsservice", "mbam", "mbamtray", "mbamservice",
        "csfalconservice", "sentinelagent", "cylancesvc", "wrsa", "hitmanpro",
        "zonealarm", "vgc", "vgtray", "vgk", "beservice", "beservice_x64",
        "battleye", "eaanticheat.gameservice", "eaanticheat.installer",
        "eac_launcher", "faceit", "faceitclient", "faceitservice", "ricochet",
        "nprotect", "gameguard",
        // Vendor / peripheral services
        "nvcontainer", "nvdisplay.container", "nvidia share", "nvidia app",
        "nvidia overlay", "nvsphelper64", "nvidia web helper", "nvbackend",
        "nvtelemetrycontainer", "radeonsoftware", "amdrsserv", "amdrssrcext",
        "amdow", "atieclxx", "atiesrxx", "cncmd", "amdfendrsr", "igfxem",
        "igfxhk", "igfxtray", "igfxcuiservice", "igcc", "igcctray",
        "intelgraphicssoftware", "arccontrol", "lghub", "lghub_agent",
        "lghub_updater", "lghub_system_tray", "razer synapse 3", "razer synapse service",
        "razerappengine", "razercentralservice", "icue", "corsair.service",
        "steelseriesgg", "steelseriesengine", "steelseriesprism", "wootility",
        "armourycrate", "armourycrate.service", "armourycrate.usersessionhelper",
        // Launchers
        "steam", "steamwebhelper", "steamservice", "epicgameslauncher",
        "epicwebhelper", "battle.net", "agent", "riotclientservices",
        "riotclientux", "riotclientuxrender", "riotclientcrashhandler",
        "leagueclient", "leagueclientux", "leagueclientuxrender", "eadesktop",
        "eabackgroundservice", "origin", "upc", "ubisoftconnect",
        "uplaywebcore", "ubisoftgamelauncher", "rockstarservice", "launcher",
        "socialclubhelper", "playgtav", "robloxplayerlauncher",
        "minecraftlauncher", "codhq",
        // AlsaLia itself
        "specxboost", "alsalia.app"
    };

    /// <summary>
    /// Matched with StartsWith ignoring case, so "amd" also catches names such as "amdrsserv", and
    /// "intel(r)" depends on the literal parentheses. Some entries ("faceit", "beservice",
    /// "battleye") also sit in Exact. Those names are caught by both tests with the same result.
    /// </summary>
    private static readonly string[] Prefixes =
    {
        "easyanticheat", "faceit", "beservice", "battleye", "vanguard", "sophos",
        "nahimic", "nvidia", "amd", "radeon", "igfx", "intel(r)", "kaspersky",
        "bitdefender", "eset", "norton", "mcafee", "malwarebytes", "windowsdefender"
    };

    public static bool IsProtected(string processName)
    {
        // Null, empty or whitespace-only names return true, so an entry with no usable name is
        // treated as protected rather than as a candidate.
        if (string.IsNullOrWhiteSpace(processName)) return true;

        // Only surrounding whitespace is removed and no extension is stripped, so callers must
        // pass base names. For example, " Steam " becomes "Steam" and matches "steam", but
        // "lsass.exe" misses the Exact entry "lsass". Dots inside entries such as
        // "eaanticheat.gameservice" are part of the name.
        var name = processName.Trim();
        if (Exact.Contains(name)) return true;

        // Linear scan of the 19 prefixes, returning at the first match. For example, "NVIDIA
        // Broadcast" is not in Exact but matches "nvidia" here.
        foreach (var prefix in Prefixes)
            if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) return true;

        // Names such as "cs2" or "RobloxPlayerBeta" fail both tests and end here.
        return false;
    }
}
