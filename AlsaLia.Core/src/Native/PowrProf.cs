/*
 * Reads power plans through the native power API: the active plan, every installed plan, one
 * plugged-in setting value and a plan's display name. Each call checks the returned Win32 code,
 * and Check turns any unexpected code into a Win32Exception. The two expected codes, no more items
 * and not found, end the enumeration or yield null instead.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace AlsaLia.Core.Native;

/// <summary>Reads power plans through powrprof.dll; changes go through powercfg (Infrastructure.Powercfg).</summary>
internal static class PowrProf
{
    private const uint ErrorSuccess = 0, ErrorFileNotFound = 2, ErrorNoMoreItems = 259;
    private const uint AccessScheme = 16;

    [DllImport("powrprof.dll")]
    private static extern uint PowerGetActiveScheme(IntPtr rootPowerKey, out IntPtr activePolicyGuid);

    [DllImport("powrprof.dll")]
    private static extern uint PowerEnumerate(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupGuid,
        uint accessFlags, uint index, out Guid buffer, ref uint bufferSize);

    [DllImport("powrprof.dll")]
    private static extern uint PowerReadACValueIndex(IntPtr rootPowerKey, ref Guid schemeGuid, ref Guid subGroupGuid,
        ref Guid settingGuid, out uint acValueIndex);

    [DllImport("powrprof.dll")]
    private static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, ref Guid schemeGuid, IntPtr subGroupGuid,
        IntPtr settingGuid, byte[]? buffer, ref uint bufferSize);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr mem);

    public static Guid GetActiveScheme()
    {
        Check(PowerGetActiveScheme(IntPtr.Zero, out IntPtr ptr));
        // The API allocates the GUID buffer, so the value is copied out and the buffer is then
        // released with LocalFree, even if the copy throws.
        try { return Marshal.PtrToStructure<Guid>(ptr); }
        finally { LocalFree(ptr); }
    }

    /// <summary>Every power plan installed on this PC, hidden ones included.</summary>
    public static IReadOnlyCollection<Guid> EnumerateSchemes()
    {
        var schemes = new List<Guid>();
        // Enumeration has no count; the index climbs until the API answers with no more items.
        for (uint i = 0; ; i++)
        {
            // Reset on every pass, because the call takes size by reference and may change it.
            uint size = (uint)Marshal.SizeOf<Guid>();
            uint rc = PowerEnumerate(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, AccessScheme, i, out Guid scheme, ref size);
            if (rc == ErrorNoMoreItems) return schemes;
            Check(rc);
            schemes.Add(scheme);
        }
    }

    /// <summary>The plugged-in value of a setting in a plan; null when the setting does not exist on this PC.</summary>
    public static uint? ReadAcValue(Guid scheme, Guid subgroup, Guid setting)
    {
        uint rc = PowerReadACValueIndex(IntPtr.Zero, ref scheme, ref subgroup, ref setting, out uint value);
        if (rc == ErrorFileNotFound) return null;
        Check(rc);
        return value;
    }

    /// <summary>The plan's name as Windows shows it, or null when it cannot be read.</summary>
    public static string? ReadSchemeName(Guid scheme)
    {
        uint size = 0;
        // The first call, with no buffer, only asks for the byte size; any failure or a zero size
        // gives null.
        if (PowerReadFriendlyName(IntPtr.Zero, ref scheme, IntPtr.Zero, IntPtr.Zero, null, ref size) != ErrorSuccess || size == 0)
            return null;
        var buffer = new byte[size];
        if (PowerReadFriendlyName(IntPtr.Zero, ref scheme, IntPtr.Zero, IntPtr.Zero, buffer, ref size) != ErrorSuccess)
            return null;
        // The name comes back as UTF-16 with a terminating NUL, which is trimmed.
        return Encoding.Unicode.GetString(buffer, 0, (int)size).TrimEnd('\0');
    }

    private static void Check(uint rc)
    {
        if (rc != ErrorSuccess) throw new Win32Exception((int)rc);
    }
}
