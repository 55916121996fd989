/*
 * Points each adapter that has an IPv4 default gateway at the selected provider's primary and
 * secondary DNS servers through the WMI SetDNSServerSearchOrder method. It reads each adapter's
 * current static list from its Tcpip Interfaces registry key. Apply first saves each adapter's
 * previous list as a "dns|{guid}" backup, but only when none exists, so repeated applies keep the
 * earliest list. Detection counts as applied when every such adapter's first static server equals
 * one catalog provider's primary. Revert writes each saved list back through the same WMI call and
 * then drops every backup stored for this tweak.
 */
using System.Net;
using System.Net.Sockets;
using AlsaLia.Core.Abstractions;
using AlsaLia.Core.Infrastructure;
using AlsaLia.Core.Network;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// Switches the active adapters to a chosen public DNS provider through WMI static DNS.
/// Revert restores each adapter's previous static list.
/// </summary>
public sealed class DnsTweak : TweakBase
{
    /// <summary>
    /// Kind stamped on the backups Apply creates; Revert replays only backups that carry this kind.
    /// </summary>
    public const string BackupKind = "dns";
    /// <summary>
    /// Path under HKLM whose per-adapter subkey, named by the adapter GUID, holds the static
    /// NameServer value read by ReadStaticDns.
    /// </summary>
    const string InterfacesPath = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces";

    /// <summary>Provider to apply; Cloudflare is the default.</summary>
    public string ProviderId { get; set; } = "cloudflare";

    public DnsTweak(IBackupStore backups) : base(backups, new TweakInfo
    (
        "network.fast-dns",
        "Use a faster DNS",
        "Switches your DNS to a fast public resolver (Cloudflare by default; pick another on the Network page). Launchers, stores and browsers look up servers faster. It does not lower your in-game ping.",
        "Faster lookups, no change to ping",
        TweakCategory.Network, RiskLevel.Safe
    )) { }

    /// <summary>
    /// An unknown ProviderId falls back to the first catalog entry instead of failing, so Apply
    /// always has servers to write.
    /// </summary>
    DnsProvider Provider => DnsCatalog.Providers.FirstOrDefault(p => p.Id == ProviderId)
        ?? DnsCatalog.Providers[0];

    /// <summary>Id of the provider currently set on the active adapters, or null for other/unknown.</summary>
    public string? CurrentProviderId()
    {
        // Materialised once so the count check and the per-provider All checks work on the same
        // snapshot.
        var adapters = ActiveAdapters().ToList();
        // With no gateway-backed adapter nothing can match, so the result is null rather than a
        // vacuous All over an empty list.
        if (adapters.Count == 0) return null;
        // Only the first static server is compared, and only with Primary. Every adapter must
        // match the same provider. An adapter left on automatic DNS reads as an empty list, so its
        // FirstOrDefault is null and no provider matches.
        foreach (var p in DnsCatalog.Providers)
            if (adapters.All(a => ReadStaticDns(a.Guid).FirstOrDefault() == p.Primary))
                return p.Id;
        return null;
    }

    static IEnumerable<Adapter> ActiveAdapters()
    {
        // Only IP-enabled adapter configurations are queried. The three selected properties are
        // the only ones read below.
        using var s = new System.Management.ManagementObjectSearcher(
            "SELECT SettingID, Description, DefaultIPGateway FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE");
        foreach (System.Management.ManagementObject mo in s.Get())
        using (mo)
        {
            // Only adapters with a real IPv4 default gateway = a connection that reaches the internet.
            var gw = mo["DefaultIPGateway"] as string[] ?? Array.Empty<string>();
            // SettingID is later joined into a registry path and a WMI query, so entries whose id
            // does not parse as a GUID are skipped.
            var guid = mo["SettingID"] as string;
            if (guid == null || !Guid.TryParse(guid, out _)) continue;
            if (!gw.Any(IsIPv4)) continue;
            yield return new Adapter(guid, mo["Description"] as string ?? "");
        }
    }

    static string[] ReadStaticDns(string guid)
    {
        // The second tuple item is ignored. A missing or non-string NameServer becomes an empty
        // string and so an empty array.
        var (v, _) = Reg.Read(Microsoft.Win32.RegistryHive.LocalMachine, $@"{InterfacesPath}\{guid}", "NameServer");
        // Entries may be split by commas or spaces. Blanks are trimmed away and anything that is
        // not dotted IPv4 is dropped.
        return (v as string ?? "")
            .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(IsIPv4).ToArray();
    }

    static void SetDns(string guid, string[] servers)
    {
        // The id is reparsed and formatted as a braced upper-case GUID so the WQL equality matches
        // the SettingID form WMI reports, whatever form the caller passed.
        if (!Guid.TryParse(guid, out var g)) throw new ArgumentException("Bad adapter id");
        var settingId = g.ToString("B").ToUpperInvariant();
        using var s = new System.Management.ManagementObjectSearcher(
            $"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE SettingID = '{settingId}'");
        foreach (System.Management.ManagementObject mo in s.Get())
        using (mo)
        {
            using var p = mo.GetMethodParameters("SetDNSServerSearchOrder");
            // An empty array is sent as null, which clears the static list and returns the adapter
            // to automatic DNS.
            p["DNSServerSearchOrder"] = servers.Length == 0 ? null : servers;
            using var r = mo.InvokeMethod("SetDNSServerSearchOrder", p, null);
            // A missing result object counts as 0. Return code 1 from this WMI method means
            // success with a reboot needed, so both 0 and 1 are accepted.
            uint code = Convert.ToUInt32(r?["ReturnValue"] ?? 0);
            if (code is not (0 or 1))
                throw new InvalidOperationException($"Windows refused the DNS change (code {code}).");
        }
    }

    /// <summary>
    /// IPAddress.TryParse accepts short forms, for example "1" parses as 0.0.0.1. Requiring exactly
    /// three dots rejects those and keeps only full dotted quads.
    /// </summary>
    static bool IsIPv4(string s) =>
        IPAddress.TryParse(s, out var ip) && ip.AddressFamily == AddressFamily.InterNetwork && s.Count(c => c == '.') == 3;

    protected override Task<TweakState> DetectCoreAsync(CancellationToken ct)
    {
        // Machines without a gateway-backed adapter report NotSupported instead of NotApplied.
        if (ActiveAdapters().ToList().Count == 0) return Task.FromResult(TweakState.NotSupported);
        return Task.FromResult(CurrentProviderId() != null ? TweakState.Applied : TweakState.NotApplied);
    }

    sealed record Adapter(string Guid, string Description);

    protected override Task ApplyCoreAsync(CancellationToken ct)
    {
        var adapters = ActiveAdapters().ToList();
        if (adapters.Count == 0) throw new NotSupportedException("No active network adapter was found.");
        // Targets that already have a backup are collected case-insensitively so a retried or
        // repeated Apply does not overwrite the original list with the provider's servers.
        var already = Backups.GetFor(Id).Select(b => b.Target).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var p = Provider;
        foreach (var a in adapters)
        {
            ct.ThrowIfCancellationRequested();
            var target = $"dns|{a.Guid}";
            if (!already.Contains(target))
                Backups.Add(NewBackup(BackupKind, target, string.Join(",", ReadStaticDns(a.Guid)), null));
            // Both servers are written in order, replacing any existing static list.
            SetDns(a.Guid, new[] { p.Primary, p.Secondary });
        }
        return Task.CompletedTask;
    }

    protected override Task RevertCoreAsync(CancellationToken ct)
    {
        foreach (var b in Backups.GetFor(Id).Where(b => b.Kind == BackupKind))
        {
            if (!b.Target.StartsWith("dns|", StringComparison.Ordinal)) continue;
            // Characters after the four-character "dns|" prefix must parse as a GUID, otherwise
            // the backup is ignored.
            if (!Guid.TryParse(b.Target[4..], out var g)) continue;
            var old = (b.OldValue ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A single non-IPv4 entry skips that adapter entirely. An empty list passes All
            // vacuously, so it is written back and clears static DNS.
            if (old.All(IsIPv4))
                SetDns(g.ToString("B").ToUpperInvariant(), old); // empty => back to DHCP/automatic
        }
        // All of this tweak's backups are removed after the loop, including ones skipped above, so
        // a later Apply records fresh backups.
        Backups.Remove(Id);
        return Task.CompletedTask;
    }
}
