/*
 * Checks the tweak registry against the ids the code relies on, the handling of retired tweaks,
 * and PowerPlanTweak's dual-CCD X3D check.
 */
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Tweaks;

namespace AlsaLia.Core.Tests;

public sealed class TweakTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("alsalia-tweaks-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void EveryIdTheCodeLooksUp_Resolves_AndIdsInAllAreUnique()
    {
        var store = new BackupStore(_dir);
        var registry = new TweakRegistry(store);
        // SystemScanner's findings and GameProfileService, then everything FeatureTweaks builds.
        string[] named = ["power.high-performance", "gaming.game-mode-on", "gaming.game-dvr-off"];
        var features = FeatureTweaks.System(store).Concat(FeatureTweaks.Input(store)).Concat(FeatureTweaks.Network(store))
            .Concat(FeatureTweaks.Nvidia(store)).Concat(FeatureTweaks.Debloat(store)).Select(t => t.Id);
        // Each looked-up id must resolve to a tweak with that same id; an unknown id gives null
        // and fails the comparison.
        Assert.All(named.Concat(features), id => Assert.Equal(id, registry.Get(id)?.Id));
        Assert.IsType<PowerPlanTweak>(registry.Get("power.high-performance"));
        // Comparing the count of distinct ids with the list length catches any duplicate.
        Assert.Equal(registry.All.Count, registry.All.Select(t => t.Id).Distinct().Count());
    }

    [Fact]
    public async Task RetiredTweak_ResolvesForUndo_ButIsNotListedAndCannotBeApplied()
    {
        var registry = new TweakRegistry(new BackupStore(_dir));
        var retired = registry.Get("privacy.background-apps-off");
        Assert.Equal("Stop background apps (retired)", retired?.Name);
        Assert.DoesNotContain(retired, registry.All);
        Assert.Equal("This tweak was retired and can only be undone.", (await retired!.ApplyAsync()).Message);
    }

    /// <summary>
    /// Both conditions are needed: 8 cores with X3D and 16 cores without it are both false.
    /// </summary>
    [Theory]
    [InlineData("AMD Ryzen 9 7950X3D 16-Core Processor", 16, true)]
    [InlineData("AMD Ryzen 7 9800X3D 8-Core Processor", 8, false)]
    [InlineData("AMD Ryzen 9 7950X 16-Core Processor", 16, false)]
    public void DualCcdX3D_NeedsX3DAndMoreThanEightCores(string cpu, int cores, bool expected) =>
        Assert.Equal(expected, PowerPlanTweak.IsDualCcdX3D(cpu, cores));
}
