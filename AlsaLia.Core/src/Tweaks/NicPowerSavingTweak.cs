using Microsoft.Win32;
using AlsaLia.Core.Abstractions;

namespace AlsaLia.Core.Tweaks;

/// <summary>
/// Clears "Allow the computer to turn off this device to save power" on every physical network
/// adapter through its PnPCapabilities value; each adapter is backed up on its own. Takes effect
/// when the adapter restarts.
/// </summary>
public sealed class NicPowerSavingTweak(IBackupStore backups) : RegistryTweak(backups, new TweakInfo("network.nic-power-saving-off",
    "Turn off network adapter power saving",
    "Stops Windows from switching off your Ethernet or Wi-Fi adapter to save power, which can cause short disconnects or lag spikes after idle moments.",
    "Small, prevents rare drops",
    TweakCategory.Network, RiskLevel.Safe, false, true))
{
    /// <summary>The network adapter device class; each adapter is a numbered subkey.</summary>
    const string ClassPath = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e972-e325-11ce-bfc1-08002be10318}";
    /// <summary>NCF_PHYSICAL in an adapter's Characteristics: a real device, not a virtual one.</summary>
    const int NcfPhysical = 0x4;
    /// <summary>0x18: the device may not be turned off to save power (0 or absent: it may).</summary>
    const int NoPowerOff = 0x18;

    /// <summary>One setting per physical adapter, found when asked; none gives NotSupported.</summary>
    protected override IEnumerable<RegistrySetting> GetSettings()
    {
        using var cls = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(ClassPath);
        // Only the four-digit adapter keys; "Properties" is not readable without SYSTEM rights.
        foreach (var n in cls?.GetSubKeyNames().Where(n => n.Length == 4 && n.All(char.IsAsciiDigit)) ?? [])
        {
            using var k = cls!.OpenSubKey(n);
            if (k?.GetValue("Characteristics") is int c && (c & NcfPhysical) != 0)
                yield return RegistrySetting.Dword(RegistryHive.LocalMachine, $@"{ClassPath}\{n}", "PnPCapabilities", NoPowerOff);
        }
    }
}
