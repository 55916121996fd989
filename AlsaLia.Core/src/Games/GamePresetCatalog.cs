/*
 * Holds a fixed list of graphics-settings recommendations for ten competitive titles. Each preset
 * pairs an id and display name with a goal line, a list of setting tips and three GPU-vendor
 * notes. The list is built per instance from inline literals plus the private constants declared
 * after it; those constants are const and so are inlined at compile time, which is why their
 * position below the array does not matter. The goal and vendor wording is shared through those
 * constants, so one edit changes every preset that passes it.
 */
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Games;

/// <summary>
/// The class has no state besides All, so instances are interchangeable. Each construction
/// allocates a fresh array of presets and tips rather than sharing one static list.
/// </summary>
public sealed class GamePresetCatalog : IGamePresetCatalog
{
    /// <summary>
    /// As a public const, this text is copied into any assembly that references it at compile time.
    /// Such an assembly keeps the old wording until it is rebuilt.
    /// </summary>
    public const string Disclaimer = "Recommendations, not guarantees. Game updates may rename settings.";

    /// <summary>
    /// Arguments are positional: id, display name, goal, tips, then the NVIDIA, AMD and Intel
    /// notes, in the order the constants below fill those slots. Each GameSettingTip gives the
    /// setting as named in the game, the recommended value and the reason. The ids reuse the id
    /// strings from GameCatalog.Known, but dota2, gta5, roblox and minecraft have no preset here.
    /// League of Legends passes its own goal instead of CommonGoal. Counter-Strike 2 passes a
    /// literal in the AMD slot instead of AmdAntiLagNote.
    /// </summary>
    public IReadOnlyList<GamePreset> All { get; } = new[]
    {
        new GamePreset(
            "cs2", "Counter-Strike 2",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Gives the lowest input latency and the most consistent frame pacing."),
                new GameSettingTip("NVIDIA Reflex Low Latency", "Enabled (or Enabled + Boost)", "Keeps the GPU queue short so your clicks reach the screen sooner."),
                new GameSettingTip("Wait for vertical sync", "Disabled", "V-Sync adds noticeable input lag in a game where reaction time decides duels."),
                new GameSettingTip("Max frames per second", "Unlimited, or a cap your PC holds steadily", "Stable frametimes feel smoother than a higher average that keeps dipping."),
                new GameSettingTip("Boost Player Contrast", "Enabled", "Makes player models stand out from the background at a small cost."),
                new GameSettingTip("Anti-aliasing", "2x or 4x MSAA", "Cleans up edges so distant heads are easier to read, at a modest GPU cost."),
                new GameSettingTip("Shader, particle and texture filtering detail", "Low to medium", "Cuts visual clutter from smokes and effects and frees up FPS."),
                new GameSettingTip("FidelityFX Super Resolution", "Disabled (highest quality)", "Upscaling softens the image; CS2 runs fast enough at native resolution on most PCs."),
                new GameSettingTip("Ambient occlusion and depth of field", "Off", "Purely cosmetic effects that cost FPS without helping you spot enemies."),
            },
            NvidiaReflexInGame,
            "CS2 has had Anti-Lag 2 support in recent builds; use it only from the in-game menu. Driver-level Anti-Lag+ caused VAC bans in 2023, so never use it.",
            IntelNote),
        new GamePreset(
            "valorant", "Valorant",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Lowest latency and avoids desktop compositing overhead."),
                new GameSettingTip("NVIDIA Reflex Low Latency", "On + Boost", "Minimizes system latency; Valorant is usually CPU-bound, where Reflex helps most."),
                new GameSettingTip("Limit FPS", "Off, or a cap a bit above your refresh rate", "Uncapped frames lower latency; cap only if your FPS swings or the PC runs hot."),
                new GameSettingTip("V-Sync", "Off", "Adds input lag you'll feel in flicks."),
                new GameSettingTip("Material, texture and detail quality", "Low", "Valorant looks nearly identical on low and gains a lot of headroom."),
                new GameSettingTip("Anti-aliasing", "MSAA 2x", "Smooths jagged edges with little performance cost."),
                new GameSettingTip("Bloom, distortion, cast shadows and vignette", "Off", "Removes glow and screen effects that hide enemies on bright maps."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelNote),
        new GamePreset(
            "fortnite", "Fortnite",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Rendering mode", "Performance", "Highest and most stable FPS on most PCs, with simpler visuals."),
                new GameSettingTip("Window mode", "Fullscreen", "Lowest latency and most reliable frame pacing."),
                new GameSettingTip("Frame rate limit", "Your refresh rate or the next step above it", "Keeps frametimes steady without wasting power."),
                new GameSettingTip("V-Sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("NVIDIA Reflex Low Latency", "On + Boost", "Lowers click-to-photon latency in build fights."),
                new GameSettingTip("3D resolution", "100%", "Lower values blur distant players and builds."),
                new GameSettingTip("View distance", "Medium or higher", "Keeps distant structures and players visible."),
                new GameSettingTip("Shadows, effects and post processing", "Off / Low", "Big FPS gain and less visual clutter in fights."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelNote),
        new GamePreset(
            "apex", "Apex Legends",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Full screen", "Lowest input latency."),
                new GameSettingTip("V-Sync", "Disabled", "Avoids the input lag V-Sync adds."),
                new GameSettingTip("NVIDIA Reflex", "Enabled + Boost", "Keeps latency low, especially when the GPU is fully loaded."),
                new GameSettingTip("Frame rate cap", "A value your PC holds steadily (+fps_max launch option)", "Steady frametimes make tracking smoother than a fluctuating high average."),
                new GameSettingTip("Adaptive resolution FPS target", "0 (off)", "Prevents the game from dropping resolution mid-fight and blurring targets."),
                new GameSettingTip("Anti-aliasing", "TSAA, or None for maximum FPS", "TSAA hides shimmering; None is sharper and faster but noisier."),
                new GameSettingTip("Texture streaming budget", "One step below your VRAM size", "Too high a budget causes stutters when VRAM fills up."),
                new GameSettingTip("Ambient occlusion, sun shadows, volumetric lighting", "Low / Disabled", "Large FPS gains with little loss in visibility."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelNote),
        new GamePreset(
            "cod", "Call of Duty (Warzone / Black Ops 6)",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen exclusive", "Lowest latency and best frame pacing."),
                new GameSettingTip("NVIDIA Reflex Low Latency", "On + Boost", "Lowers system latency when the GPU is the bottleneck."),
                new GameSettingTip("V-Sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("Custom frame rate limit", "A cap slightly below what you hold in fights", "A steady cap avoids frametime spikes when the action heats up."),
                new GameSettingTip("Upscaling (DLSS / FSR / XeSS)", "Quality, or off at 1080p", "Frees up GPU time at 1440p and above; aggressive modes blur distant targets."),
                new GameSettingTip("Frame generation", "Off", "Generated frames add latency, which hurts in competitive play."),
                new GameSettingTip("On-demand texture streaming", "Off", "Avoids streaming textures from the internet during matches, which can cost bandwidth and cause hitches."),
                new GameSettingTip("Shadows, ambient occlusion and reflections", "Low / Off", "Big FPS gain with little loss in visibility."),
                new GameSettingTip("Motion blur, depth of field, film grain", "Off", "Keeps the image sharp while you move and aim."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelXessNote),
        new GamePreset(
            "overwatch", "Overwatch 2",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Lowest input latency."),
                new GameSettingTip("NVIDIA Reflex", "Enabled + Boost", "Keeps the render queue short for faster response."),
                new GameSettingTip("V-Sync and triple buffering", "Off", "Both add input lag."),
                new GameSettingTip("Reduce buffering", "On", "Lowers input latency further when Reflex is unavailable or off."),
                new GameSettingTip("Frame rate", "Custom cap a bit above your refresh rate", "Keeps frametimes steady while staying responsive."),
                new GameSettingTip("Render scale", "100%", "Lower values blur the image; higher costs a lot of FPS."),
                new GameSettingTip("Shadows, effects, local fog and ambient occlusion", "Low / Off", "Removes clutter in team fights and boosts FPS."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelNote),
        new GamePreset(
            "r6", "Rainbow Six Siege",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Lowest latency and best frame pacing."),
                new GameSettingTip("NVIDIA Reflex", "On + Boost", "Lowers system latency in close-range fights."),
                new GameSettingTip("V-Sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("Render scaling", "100%", "Lower scaling blurs heads at range."),
                new GameSettingTip("Texture quality", "As high as your VRAM allows", "Costs little FPS until VRAM runs out."),
                new GameSettingTip("Shadows and reflections", "Low", "Large FPS gain with little loss in visibility."),
                new GameSettingTip("Lens effects and zoom-in depth of field", "Off", "Keeps the screen clear when aiming."),
                new GameSettingTip("Ambient occlusion", "Off", "Darkens corners where opponents hide."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelNote),
        new GamePreset(
            "lol", "League of Legends",
            "Competitive: smooth, responsive and readable team fights",
            new[]
            {
                new GameSettingTip("Window mode", "Full screen", "Lowest latency and steadiest frame pacing."),
                new GameSettingTip("Frame rate cap", "Uncapped, or the step just above your refresh rate", "Higher FPS lowers input delay for clicks and skill shots."),
                new GameSettingTip("Wait for vertical sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("Character, environment and effects quality", "Low to medium", "Keeps team fights readable and FPS stable."),
                new GameSettingTip("Shadows", "Off", "Frees CPU and GPU time without hiding information."),
                new GameSettingTip("Anti-aliasing", "Off", "Small FPS gain; edges matter little in a top-down view."),
                new GameSettingTip("Hide eye candy", "On", "Removes decorative map elements that add nothing to gameplay."),
            },
            NvidiaNoReflex,
            AmdAntiLagNote, IntelNote),
        new GamePreset(
            "rocketleague", "Rocket League",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Lowest latency."),
                new GameSettingTip("Vertical sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("Max FPS", "Uncapped, or a value above refresh your PC holds", "Higher FPS makes touches and aerials more responsive."),
                new GameSettingTip("Render quality", "High Quality", "Lower render quality runs the game at reduced resolution and blurs the ball."),
                new GameSettingTip("Render detail", "Performance", "Cuts visual load while keeping the ball and cars clear."),
                new GameSettingTip("Weather effects, dynamic shadows, motion blur", "Off", "Removes clutter and frees up FPS."),
                new GameSettingTip("Anti-aliasing", "Off or FXAA Low", "Saves FPS; the cost of jagged edges is small at speed."),
            },
            NvidiaNoReflex,
            AmdAntiLagNote, IntelNote),
        new GamePreset(
            "marvelrivals", "Marvel Rivals",
            CommonGoal,
            new[]
            {
                new GameSettingTip("Display mode", "Fullscreen", "Lowest latency and best frame pacing."),
                new GameSettingTip("NVIDIA Reflex Low Latency", "On + Boost", "Lowers system latency in hectic fights."),
                new GameSettingTip("V-Sync", "Off", "Removes the input lag V-Sync adds."),
                new GameSettingTip("Frame rate limit", "A cap your PC holds steadily", "Rivals is demanding; a steady cap avoids stutters in big team fights."),
                new GameSettingTip("Upscaling (DLSS / FSR / XeSS)", "Quality mode", "A sizable FPS boost with minimal blur; avoid Performance modes."),
                new GameSettingTip("Frame generation", "Off", "Adds latency, which hurts in competitive play."),
                new GameSettingTip("Global illumination, reflections and shadows", "Low", "The heaviest settings, with little gameplay value."),
                new GameSettingTip("Effects quality", "Low", "Less visual noise from abilities in team fights."),
            },
            NvidiaReflexInGame, AmdAntiLagNote, IntelXessNote),
    };

    // Shared competitive goal wording.
    private const string CommonGoal = "Competitive: max FPS, lowest latency, clean visibility";

    /// <summary>
    /// Passed in the NVIDIA slot by the eight presets whose tips turn Reflex on: cs2, valorant,
    /// fortnite, apex, cod, overwatch, r6 and marvelrivals. Its advice to leave the driver's Low
    /// Latency Mode at default rests on Reflex being on, so it should only accompany a tip list
    /// that enables Reflex.
    /// </summary>
    private const string NvidiaReflexInGame =
        "Turn on NVIDIA Reflex in the game. While Reflex is on, the driver's Low Latency Mode is ignored, so leave it at default.";

    /// <summary>
    /// Used only by lol and rocketleague, whose tip lists have no Reflex entry. It tells the user
    /// to change the driver setting that NvidiaReflexInGame says to leave alone. If either game
    /// gains a Reflex tip, its NVIDIA slot has to switch to NvidiaReflexInGame, or the preset gives
    /// contradictory advice.
    /// </summary>
    private const string NvidiaNoReflex =
        "This game has no Reflex: setting Low Latency Mode to On for this game in the NVIDIA app can shave a little input lag.";

    /// <summary>
    /// Fills the AMD slot of nine presets. Counter-Strike 2 is the one exception: it passes its own
    /// literal that keeps the same in-game-only rule for Anti-Lag 2 and the ban on driver-level
    /// Anti-Lag+, with a game-specific remark added.
    /// </summary>
    private const string AmdAntiLagNote =
        "Use the in-game Anti-Lag 2 option only if the game offers it; never driver-level Anti-Lag+. Regular Radeon Anti-Lag is fine.";

    /// <summary>
    /// Intel slot for the eight presets that recommend no XeSS upscaling: cs2, valorant, fortnite,
    /// apex, overwatch, r6, lol and rocketleague.
    /// </summary>
    private const string IntelNote =
        "Keep your Arc driver up to date; Intel ships game-specific performance fixes often.";

    /// <summary>
    /// Used by cod and marvelrivals, the two presets whose tips include an "Upscaling (DLSS / FSR /
    /// XeSS)" entry. Its first sentence repeats IntelNote's wording, so changing that sentence
    /// means editing both constants to keep the Intel advice consistent across presets.
    /// </summary>
    private const string IntelXessNote =
        "Keep your Arc driver up to date. If you need more FPS, XeSS Quality is the cleanest upscaler on Arc.";
}
