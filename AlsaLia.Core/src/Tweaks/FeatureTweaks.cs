/*
 * Builds the fixed lists of tweaks shown on each page. Each factory takes the shared IBackupStore
 * and returns a new array of tweak objects wired to it. Most entries are RegistryTweak instances
 * carrying one or more RegistrySetting values under the current-user or local-machine hive. The
 * network and GPU pages delegate to dedicated tweak classes with their own detection logic, and
 * the debloat page gets an empty list. LegacyRegistryTweak keeps a registry tweak's detection and
 * revert but refuses Apply, so values written earlier can still be undone.
 */
using Microsoft.Win32;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// Simple Windows settings plus the two NVIDIA toggles, grouped by page.
/// </summary>
public static class FeatureTweaks
{
    /// <summary>
    /// Driver setting ids and the value handed to NvidiaSettingTweak, which pairs each id with the
    /// value it should hold when applied.
    /// </summary>
    const uint PrerenderLimitId = 0x007BA09E;
    const uint PreferredPstateId = 0x1057EB71;
    const uint PreferMaxPerformance = 0x00000001;
    /// <summary>
    /// Short aliases keep the many RegistrySetting lines readable. Cu is for per-user values and Lm
    /// is for machine-wide ones.
    /// </summary>
    const RegistryHive Cu = RegistryHive.CurrentUser, Lm = RegistryHive.LocalMachine;
    /// <summary>
    /// Shared by the scheduler-priority tweak, which writes SystemResponsiveness here and three
    /// values under its Tasks\Games subkey, and by the network-throttling tweak.
    /// </summary>
    const string MmcssProfile = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Multimedia\SystemProfile";

    /// <summary>
    /// The debloat page currently contributes no tweaks, so callers enumerating it get an empty
    /// sequence.
    /// </summary>
    public static IEnumerable<ITweak> Debloat(IBackupStore backups) => Array.Empty<ITweak>();

    /// <summary>
    /// OverlayTestMode has no second value, so an absent value never counts as applied.
    /// </summary>
    public static IEnumerable<ITweak> Input(IBackupStore backups) =>
        new ITweak[]
        {
            // MPO is a windowed-game quirk on NVIDIA + multi-monitor.
            new RegistryTweak(backups, new TweakInfo("graphics.mpo-off",
                "Disable Multiplane Overlay (MPO)",
                "Turns off a Windows display feature that can cause flickering, black screens or stutter on some NVIDIA and multi-monitor setups. Only use it as a fix: without those problems it changes nothing, and on the newest Windows 11 versions it may have no effect.",
                "Fix for flicker and stutter, otherwise none",
                TweakCategory.Graphics, RiskLevel.Advanced, false, true),
                RegistrySetting.Dword(Lm, @"SOFTWARE\Microsoft\Windows\Dwm", "OverlayTestMode", 5)),
        };

    /// <summary>
    /// Each call creates a new DnsTweak, so its ProviderId starts at the default until the caller
    /// changes it on that instance.
    /// </summary>
    public static IEnumerable<ITweak> Network(IBackupStore backups) =>
        new ITweak[]
        {
            new DnsTweak(backups),
            new NicPowerSavingTweak(backups),
        };

    /// <summary>
    /// Each entry couples a TweakInfo with a driver setting id and its target value. Low latency
    /// mode is set to 1, and the power-state setting gets PreferMaxPerformance.
    /// </summary>
    public static IEnumerable<ITweak> Nvidia(IBackupStore backups) =>
        new ITweak[]
        {
            new NvidiaSettingTweak(backups, new TweakInfo("nvidia.low-latency-on",
                "NVIDIA Low Latency Mode: On",
                "Tells the NVIDIA driver to queue only one frame ahead, which lowers input lag when your GPU is the bottleneck. Games with NVIDIA Reflex ignore this setting; turn Reflex on in those games instead.",
                "Lower input lag in GPU-heavy games",
                TweakCategory.Graphics, RiskLevel.Safe, true, false), PrerenderLimitId, 1),
            new NvidiaSettingTweak(backups, new TweakInfo("nvidia.max-performance-pstate",
                "NVIDIA power: Prefer maximum performance",
                "Keeps the graphics card at high clocks instead of letting it slow down between frames, which can smooth out frame times in some games. The GPU uses more power and runs warmer at idle.",
                "Small, steadier frame times; more power use",
                TweakCategory.Graphics, RiskLevel.Advanced, true, false), PreferredPstateId, PreferMaxPerformance),
        };

    /// <summary>
    /// Where a second value is given it is what an absent value counts as, e.g. a missing
    /// SystemResponsiveness counts as 20, not the 10 it is set to.
    /// </summary>
    public static IEnumerable<ITweak> System(IBackupStore backups) =>
        new ITweak[]
        {
            new RegistryTweak(backups, new TweakInfo("gaming.mmcss-games-priority",
                "Prioritize games in the multimedia scheduler",
                "Raises the Windows multimedia scheduler (MMCSS) priority for games and lowers how much CPU time it reserves for background tasks (from 20% to 10%).",
                "Small, can steady frame times on busy PCs",
                TweakCategory.Gaming, RiskLevel.Advanced, false, true),
                RegistrySetting.Dword(Lm, MmcssProfile, "SystemResponsiveness", 10, 20),
                RegistrySetting.Dword(Lm, MmcssProfile + @"\Tasks\Games", "Priority", 6, 2),
                RegistrySetting.String(Lm, MmcssProfile + @"\Tasks\Games", "Scheduling Category", "High", "Medium"),
                RegistrySetting.String(Lm, MmcssProfile + @"\Tasks\Games", "SFIO Priority", "High", "Normal")),

            // Foreground/quantum priority separation.
            new RegistryTweak(backups, new TweakInfo("gaming.foreground-boost",
                "Give the active game more CPU time",
                "Tells the Windows scheduler to favour the app in front (your game) with longer, boosted time slices. This is the same setting as \"Adjust for best performance of: Programs\", tuned for games.",
                "Small, mostly 1% lows on busy PCs",
                TweakCategory.Gaming, RiskLevel.Advanced),
                RegistrySetting.Dword(Lm, @"SYSTEM\CurrentControlSet\Control\PriorityControl",
                    "Win32PrioritySeparation", 38, 2)),

            // An absent AutoGameModeEnabled means Game Mode is on, the Windows default.
            new RegistryTweak(backups, new TweakInfo("gaming.game-mode-on",
                "Turn on Game Mode",
                "Lets Windows prioritize the game you're playing and pause Windows Update installs and notifications while you play.",
                "Small, mostly on busy systems",
                TweakCategory.Gaming, RiskLevel.Safe),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\GameBar", "AutoGameModeEnabled", 1, 1)),

            // Both values count as on when absent: Game Bar capture is on by default.
            new RegistryTweak(backups, new TweakInfo("gaming.game-dvr-off",
                "Turn off background recording",
                "Disables Xbox Game Bar background capture, which constantly records gameplay and costs GPU and disk time.",
                "Small–medium on weaker GPUs",
                TweakCategory.Gaming, RiskLevel.Safe),
                RegistrySetting.Dword(Cu, @"System\GameConfigStore", "GameDVR_Enabled", 0, 1),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\GameDVR", "AppCaptureEnabled", 0, 1)),

            // Sticky Keys / Filter Keys / Toggle Keys shortcut flags.
            new RegistryTweak(backups, new TweakInfo("gaming.sticky-keys-shortcut-off",
                "Stop the Sticky Keys pop-up",
                "Turns off the shortcuts that open Sticky, Filter and Toggle Keys when you press Shift five times or hold it down, so the pop-up never throws you out of a game. The accessibility features themselves stay available in Settings.",
                "No FPS change, prevents interruptions",
                TweakCategory.Gaming, RiskLevel.Safe),
                RegistrySetting.String(Cu, @"Control Panel\Accessibility\StickyKeys", "Flags", "506", "510"),
                RegistrySetting.String(Cu, @"Control Panel\Accessibility\Keyboard Response", "Flags", "122", "126"),
                RegistrySetting.String(Cu, @"Control Panel\Accessibility\ToggleKeys", "Flags", "58", "62")),

            // UseNexusForGameBarEnabled is the per-user switch for routing the controller's
            // Guide button to Game Bar (1) or not (0).
            new RegistryTweak(backups, new TweakInfo("gaming.guide-button-gamebar-off",
                "Don't open Game Bar with the controller button",
                "Stops the Xbox button on a controller from opening the Game Bar overlay in the middle of a match. Game Bar still opens with Win + G.",
                "No FPS change, prevents interruptions",
                TweakCategory.Gaming, RiskLevel.Safe),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\GameBar", "UseNexusForGameBarEnabled", 0, 1)),

            // Transparency switch in Settings > Personalization.
            new RegistryTweak(backups, new TweakInfo("graphics.transparency-off",
                "Turn off transparency effects",
                "Makes the taskbar, Start and windows solid instead of see-through, so the desktop compositor does less blur work in the background.",
                "Small, mostly on weaker GPUs and iGPUs",
                TweakCategory.Graphics, RiskLevel.Safe),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "EnableTransparency", 0, 1)),

            // Power throttling lets background/minimized apps drop to slower, power-efficient
            // CPU scheduling.
            new RegistryTweak(backups, new TweakInfo("power.power-throttling-off",
                "Turn off power throttling",
                "Stops Windows from moving background and minimized apps to slow, power-saving CPU modes, so voice chat, overlays and launchers stay responsive while you play. Uses more power on laptops.",
                "Small, smoother multitasking while gaming",
                TweakCategory.Power, RiskLevel.Advanced, false, true),
                RegistrySetting.Dword(Lm, @"SYSTEM\CurrentControlSet\Control\Power\PowerThrottling",
                    "PowerThrottlingOff", 1)),

            // -1 (0xFFFFFFFF) turns network throttling off; the default is 10.
            new RegistryTweak(backups, new TweakInfo("network.throttling-off",
                "Turn off network throttling for media",
                "Removes the Windows limit on how many network packets non-media apps may process while audio or video plays, which can add delay to game traffic when Discord or music is running.",
                "Small, can lower ping spikes with voice chat on",
                TweakCategory.Network, RiskLevel.Advanced, false, true),
                RegistrySetting.Dword(Lm, MmcssProfile, "NetworkThrottlingIndex", -1, 10)),

            new RegistryTweak(backups, new TweakInfo("privacy.tips-suggestions-off",
                "Turn off Windows tips and suggestions",
                "Stops tips, \"get even more out of Windows\" screens, suggested apps and lock screen fun facts. Fewer pop-ups and less background downloading.",
                "No FPS change, fewer interruptions",
                TweakCategory.Privacy, RiskLevel.Safe),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", "SubscribedContent-338389Enabled", 0, 1),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", "SubscribedContent-310093Enabled", 0, 1),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", "SubscribedContent-338388Enabled", 0, 1),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\ContentDeliveryManager", "SilentInstalledAppsEnabled", 0, 1),
                RegistrySetting.Dword(Cu, @"Software\Microsoft\Windows\CurrentVersion\UserProfileEngagement", "ScoobeSystemSettingEnabled", 0, 1)),
        };
}

/// <summary>Retired RegistryTweak: it can only be reverted.</summary>
internal sealed class LegacyRegistryTweak : RegistryTweak
{
    /// <summary>
    /// Settings are passed through unchanged, so detection and revert look at the same registry
    /// values as the tweak this one replaces.
    /// </summary>
    public LegacyRegistryTweak(IBackupStore backups, TweakInfo info, params RegistrySetting[] settings)
        : base(backups, info, settings) { }

    /// <summary>
    /// Only the apply hook is overridden. Any attempt to apply throws, while detection and revert
    /// stay those of RegistryTweak.
    /// </summary>
    protected override Task ApplyCoreAsync(CancellationToken ct) =>
        throw new NotSupportedException("This tweak was retired and can only be undone.");
}
