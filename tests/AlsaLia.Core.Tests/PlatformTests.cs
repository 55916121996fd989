/*
 * Checks platform-facing services that must answer without the network: malformed licence keys and
 * driver checks for vendors without an online lookup both finish synchronously. It also checks the
 * driver version conversion, and that the cleaner lists a running game process as blocking only
 * while it runs.
 */
using System.Diagnostics;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Cleanup;
using AlsaLia.Core.Health;
using AlsaLia.Core.Licensing;

namespace AlsaLia.Core.Tests;

public sealed class PlatformTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("alsalia-platform-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Theory]
    [InlineData("short")]
    [InlineData("ABCD-1234\u0001-EFGH")]
    public async Task LicenseActivation_RefusesMalformedKey_BeforeAnyNetworkCall(string key)
    {
        using var license = new LicenseService(_dir);

        var task = license.ActivateAsync(key);

        // Finished at once: the key was refused before the request to the licence server.
        Assert.True(task.IsCompletedSuccessfully);
        Assert.Equal(TweakResult.Fail("This doesn't look like a AlsaLia license key."), await task);
        Assert.False(license.IsPro);
    }

    [Theory]
    [InlineData("AMD", "AMD has no public update check. Use AMD Software: Adrenalin Edition → Check for updates.")]
    [InlineData("Moore Threads", "Your GPU vendor has no public update check. Use the vendor's driver app to check for updates.")]
    public async Task DriverCheck_NonNvidiaVendors_GetTheirNoteWithoutNetwork(string vendor, string note)
    {
        // The task is already complete on return, which shows no request was awaited.
        var task = DriverUpdateChecker.CheckAsync(vendor, "Some GPU", "31.0.24033.1003", CancellationToken.None);

        Assert.True(task.IsCompletedSuccessfully);
        Assert.Equal(new DriverCheckResult(false, false, "", null, note), await task);
    }

    [Fact]
    public void NvidiaDisplayVersion_TurnsWindowsVersionIntoNvidias()
    {
        // Here the last five digits of the final two groups, 59179, read as 591.79.
        Assert.Equal("591.79", SystemHealthService.NvidiaDisplayVersion("32.0.15.9179"));
    }

    [Fact]
    public void Cleaner_NamesRunningLauncherAsBlocking_UntilItEnds()
    {
        var fake = Path.Combine(_dir, "cs2");
        // A copy of the sleep binary named cs2 gives a running process with that name; this needs
        // a Unix host.
        File.Copy("/bin/sleep", fake);
        var cleanup = new CleanupService();

        using var game = Process.Start(fake, "60");
        try
        {
            Assert.Contains("Counter-Strike 2", cleanup.GetBlockingProcesses());
        }
        finally
        {
            game.Kill();
            // Waiting for exit makes sure the process is gone before the second check.
            game.WaitForExit();
        }
        Assert.DoesNotContain("Counter-Strike 2", cleanup.GetBlockingProcesses());
    }
}
