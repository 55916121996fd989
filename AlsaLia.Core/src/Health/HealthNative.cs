using System.Runtime.InteropServices;

namespace AlsaLia.Core.Health;

/// <summary>The kernel32 calls behind the live CPU and RAM figures.</summary>
internal static class HealthNative
{
    /// <summary>A FILETIME; Value is the 100 ns count as one number.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FileTime
    {
        public uint Low, High;
        public readonly ulong Value => (ulong)High << 32 | Low;
    }

    /// <summary>MEMORYSTATUSEX; Length must be set to the struct size before the call.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MemoryStatusEx
    {
        public uint Length, MemoryLoad;
        public ulong TotalPhys, AvailPhys, TotalPageFile, AvailPageFile, TotalVirtual, AvailVirtual, AvailExtendedVirtual;
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GetSystemTimes(out FileTime idle, out FileTime kernel, out FileTime user);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GlobalMemoryStatusEx(ref MemoryStatusEx m);
}
