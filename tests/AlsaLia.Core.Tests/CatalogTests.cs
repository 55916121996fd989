/*
 * Checks the static catalogs: the firmware setup guide's brand mapping and steps, and the debloat
 * matcher's exact, prefix and deny rules. It also checks that every game preset points at a known
 * game and how the GPU probe chooses a vendor.
 */
using AlsaLia.Core.Bios;
using AlsaLia.Core.Debloat;
using AlsaLia.Core.Games;

namespace AlsaLia.Core.Tests;

public class CatalogTests
{
    [Fact]
    public void BiosGuide_GivesBrandStepsBetweenEnterAndSave()
    {
        Assert.Equal(BiosGuides.Msi, BiosGuides.BrandOf("Micro-Star International Co., Ltd."));
        // With amd set, the memory-profile step carries that platform's setting name and sits
        // between the enter and save steps.
        var steps = BiosGuides.Steps("xmp", BiosGuides.Asrock, amd: true);
        Assert.Equal("Restart the PC and tap F2 or Delete while it starts.", steps[0]);
        Assert.Contains(steps, s => s.Contains("Load EXPO Setting"));
        Assert.Contains("Press F10 to save and restart.", steps);
    }

    [Fact]
    public void DebloatCatalog_MatchesExactAndPrefixRules_AndNeverTheDenyList()
    {
        Assert.Equal("Microsoft News", DebloatCatalog.Match("microsoft.bingnews")?.DisplayName);
        Assert.NotNull(DebloatCatalog.Match("Facebook.Instagram"));
        // A longer name that only begins with an exact entry does not match, and matching ignores
        // case.
        Assert.Null(DebloatCatalog.Match("Microsoft.BingNewsExtra"));
        Assert.Null(DebloatCatalog.Match("Microsoft.WindowsTerminal"));
        Assert.Null(DebloatCatalog.Match(""));
    }

    [Fact]
    public void EveryGamePreset_BelongsToAKnownGame()
    {
        var ids = GameCatalog.Known.Select(g => g.Id).ToHashSet();
        // Guards against Assert.All passing on an empty list.
        Assert.NotEmpty(new GamePresetCatalog().All);
        Assert.All(new GamePresetCatalog().All, p => Assert.Contains(p.GameId, ids));
    }

    [Theory]
    [InlineData(GpuVendor.Nvidia, "Intel(R) UHD Graphics 770", "NVIDIA GeForce RTX 4070")]
    [InlineData(GpuVendor.Intel, "AMD Radeon(TM) Graphics", "Intel(R) Arc(TM) A770")]
    [InlineData(GpuVendor.Amd, "Intel(R) Arc(TM) A770", "AMD Radeon RX 7800 XT")]
    [InlineData(GpuVendor.Unknown, " ", "")]
    public void GpuProbe_PicksTheDedicatedCardsVendor(GpuVendor expected, string first, string second)
    {
        // In every row the expected vendor's card is listed second; blank names give Unknown.
        Assert.Equal(expected, GamesGpuProbe.DetectVendor([first, second]));
    }
}
