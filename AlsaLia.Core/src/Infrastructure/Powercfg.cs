using System.Globalization;

namespace AlsaLia.Core.Infrastructure;

/// <summary>Changes power plans through powercfg.exe.</summary>
public static class Powercfg
{
    /// <summary>Makes <paramref name="scheme"/> the active power plan.</summary>
    public static Task SetActiveAsync(Guid scheme, CancellationToken ct = default) =>
        RunAsync($"/setactive {scheme}", ct);

    /// <summary>Sets a plan's plugged-in (AC) value of one setting.</summary>
    public static Task SetAcValueAsync(Guid scheme, Guid subgroup, Guid setting, uint value, CancellationToken ct = default) =>
        RunAsync(string.Create(CultureInfo.InvariantCulture, $"/setacvalueindex {scheme} {subgroup} {setting} {value}"), ct);

    private static async Task RunAsync(string args, CancellationToken ct)
    {
        var r = await ProcessRunner.RunAsync(ProcessRunner.System32("powercfg.exe"), args, ct).ConfigureAwait(false);
        if (!r.Success)
            throw new InvalidOperationException($"powercfg {args} failed: {(r.StdErr.Trim().Length > 0 ? r.StdErr : r.StdOut).Trim()}");
    }
}
