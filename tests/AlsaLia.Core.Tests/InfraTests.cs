/*
 * Exercises the file-backed infrastructure in a fresh temporary folder for each test instance,
 * deleted on Dispose. It covers the backup store's persistence, recovery from a damaged JSON file,
 * a benchmark run with its saved history, and the debloat removal history. Each persistence test
 * writes through one instance and reads through a new one on the same folder, so only what reached
 * disk is seen.
 */
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Benchmark;
using AlsaLia.Core.Debloat;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Tests;

public sealed class InfraTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("alsalia-infra-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Builds a registry backup with no recorded values; only the tweak id and target differ
    /// between entries.
    /// </summary>
    private static BackupEntry Entry(string tweakId, string target) =>
        new(tweakId, "registry", target, null, null, DateTimeOffset.Now);

    [Fact]
    public void BackupStore_SurvivesRestart_AndRemoveDropsEveryEntryOfTheId()
    {
        var store = new BackupStore(_dir);
        store.Add(Entry("a", "HKCU|x|1"));
        store.Add(Entry("a", "HKCU|x|2"));
        store.Add(Entry("b", "HKCU|x|3"));

        var reopened = new BackupStore(_dir);
        Assert.Equal(2, reopened.GetFor("a").Count);
        // Remove on the reopened store must persist too, which the third instance checks.
        reopened.Remove("a");

        var after = new BackupStore(_dir);
        Assert.False(after.HasBackup("a"));
        Assert.Equal("b", Assert.Single(after.GetAll()).TweakId);
    }

    [Fact]
    public void JsonFile_DamagedFile_GivesFallbackAndIsSetAside()
    {
        var path = Path.Combine(_dir, "backups.json");
        // Truncated JSON that cannot be parsed.
        File.WriteAllText(path, "[{\"TweakId\":");

        var value = JsonFile.Read<List<BackupEntry>>(path, () => [], out var problem);

        Assert.Empty(value);
        Assert.False(File.Exists(path));
        // The damaged file is renamed within the same folder, so it is the only file left there.
        var aside = Path.GetFileName(Assert.Single(Directory.GetFiles(_dir)));
        Assert.Equal($"backups.json was damaged and has been set aside as {aside}.", problem);
    }

    [Fact]
    public async Task Benchmark_RunGivesPlausibleFigures_AndSavedRunIsReadBack()
    {
        var file = Path.Combine(_dir, "benchmarks.json");
        var service = new BenchmarkService(file);

        var r = await service.RunAsync("Before", TimeSpan.FromSeconds(1.5));

        Assert.Equal("Before", r.Label);
        Assert.InRange(r.AvgFps, 1, 1_000_000);
        Assert.InRange(r.OnePercentLowFps, 0.1, r.AvgFps);
        Assert.InRange(r.PointOnePercentLowFps, 0.1, r.OnePercentLowFps);
        // Average frame time and AvgFps must agree as reciprocals.
        Assert.Equal(1000 / r.AvgFps, r.FrametimeAvgMs, 6);
        Assert.NotEmpty(r.FrametimesMs);

        service.Save(r);
        // Save adds this same instance to History as well as writing the file.
        Assert.Same(r, Assert.Single(service.History));
        var loaded = Assert.Single(new BenchmarkService(file).History);
        Assert.Equal(r.AvgFps, loaded.AvgFps);
        Assert.Equal(r.FrametimesMs, loaded.FrametimesMs);
    }

    [Fact]
    public async Task Debloat_NewServiceReadsBackTheRemovalHistory()
    {
        if (OperatingSystem.IsWindows()) return; // would run the real PowerShell
        // Off Windows the system folder is empty, so the PowerShell path is a bare name looked up
        // on PATH; a script there that succeeds stands in for Remove-AppxPackage.
        var bin = Directory.CreateDirectory(Path.Combine(_dir, "bin")).FullName;
        // Off Windows, System32 gives a bare name, so the script file carries exactly the name the
        // service will look up.
        var shell = Path.Combine(bin, ProcessRunner.System32(@"WindowsPowerShell\v1.0\powershell.exe"));
        File.WriteAllText(shell, "#!/bin/sh\nexit 0\n");
        File.SetUnixFileMode(shell, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        // Prepending the folder makes the script win the PATH lookup; the finally block restores
        // PATH even if an assertion fails.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
        try
        {
            var app = new BloatApp("Microsoft.BingNews", "Microsoft News", "",
                "Microsoft.BingNews_4.55.62231.0_x64__8wekyb3d8bbwe", "Microsoft.BingNews_8wekyb3d8bbwe", true);
            var (removed, failed) = await new DebloatService(_dir).RemoveAsync([app]);
            Assert.Equal(1, removed);
            Assert.Empty(failed);
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        var history = Assert.Single(new DebloatService(_dir).History);
        // History keeps the package family name, not the full versioned package name.
        Assert.Equal(("Microsoft News", "Microsoft.BingNews_8wekyb3d8bbwe"), (history.DisplayName, history.PackageFamilyName));
    }
}
