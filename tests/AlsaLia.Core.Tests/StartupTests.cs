/*
 * Checks how the startup service rates entries for protection, and how undo by id handles ids it
 * cannot act on.
 */
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Startup;

namespace AlsaLia.Core.Tests;

public class StartupTests
{
    [Fact]
    public void Protection_BlocksSecuritySoftware_WarnsWithReason_AndLeavesOrdinaryAppsAlone()
    {
        // The system security tray entry is blocked outright, while anti-cheat and sync clients
        // only warn, each with a reason; an ordinary app with arguments gets no protection.
        Assert.Equal(StartupProtection.Blocked,
            StartupAppsService.Protection("SecurityHealth", @"%windir%\system32\SecurityHealthSystray.exe").Level);
        Assert.Equal((StartupProtection.Warn, "Riot Vanguard: VALORANT and League may refuse to start without it."),
            StartupAppsService.Protection("Riot Vanguard", @"""C:\Program Files\Riot Vanguard\vgtray.exe"""));
        Assert.Equal((StartupProtection.Warn, "OneDrive: your files stop syncing until you open it manually."),
            StartupAppsService.Protection("OneDrive", @"""C:\Program Files\Microsoft OneDrive\OneDrive.exe"" /background"));
        Assert.Equal((StartupProtection.None, (string?)null),
            StartupAppsService.Protection("Spotify", @"""C:\Users\Me\AppData\Roaming\Spotify\Spotify.exe"" --autostart --minimized"));
    }

    [Fact]
    public async Task RestoreOriginal_RefusesOtherIds_AndReportsNothingToUndo()
    {
        var dir = Directory.CreateTempSubdirectory();
        try
        {
            // A fresh, empty store, so no startup id can have a backup.
            var service = new StartupAppsService(new BackupStore(dir.FullName));
            // An id without the startup prefix is refused before any lookup.
            Assert.Equal("Not a startup entry", (await service.RestoreOriginalAsync("power.ultimate")).Message);
            Assert.Equal("Nothing to undo", (await service.RestoreOriginalAsync("startup.HklmRun.Steam")).Message);
        }
        finally { dir.Delete(true); }
    }
}
