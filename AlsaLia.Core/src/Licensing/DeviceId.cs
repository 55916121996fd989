using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using AlsaLia.Core.Infrastructure;

namespace AlsaLia.Core.Licensing;

/// <summary>
/// A stable id of this PC, the same for every account on it: a hash of Windows' MachineGuid, so the
/// guid itself never leaves the PC. Without a readable MachineGuid the computer name stands in.
/// </summary>
internal static class DeviceId
{
    private static readonly Lazy<string> Cached = new(Compute);

    /// <summary>32 lowercase hex characters.</summary>
    public static string Get() => Cached.Value;

    private static string Compute()
    {
        string? machineGuid = null;
        try { machineGuid = Reg.Read(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid").Value as string; }
        catch { /* no registry (not Windows) or no access */ }
        string source = string.IsNullOrWhiteSpace(machineGuid) ? Environment.MachineName : machineGuid.Trim();
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("AlsaLia.Device|" + source));
        return Convert.ToHexStringLower(hash)[..32];
    }
}
