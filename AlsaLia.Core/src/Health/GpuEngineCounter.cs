using System.Runtime.InteropServices;

namespace AlsaLia.Core.Health;

/// <summary>
/// GPU load as Task Manager shows it: the "GPU Engine(*engtype_3D)\Utilization Percentage" counters,
/// read through PDH, summed over all processes per engine; the busiest 3D engine is the load.
/// Null when the counters are missing (older Windows, no WDDM 2 driver) or have no data yet.
/// </summary>
internal sealed class GpuEngineCounter
{
    private const string CounterPath = @"\GPU Engine(*engtype_3D)\Utilization Percentage";
    private const uint PdhFmtDouble = 0x00000200;
    private const uint PdhMoreData = 0x800007D2;
    /// <summary>PDH_CSTATUS_VALID_DATA (0) and PDH_CSTATUS_NEW_DATA (1); anything higher is an error.</summary>
    private const uint LastGoodStatus = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct FmtValue { public uint CStatus; public double Value; }

    [StructLayout(LayoutKind.Sequential)]
    private struct Item { public IntPtr Name; public FmtValue Value; }

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhOpenQueryW(string? dataSource, IntPtr userData, out IntPtr query);

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhAddEnglishCounterW(IntPtr query, string path, IntPtr userData, out IntPtr counter);

    [DllImport("pdh.dll")]
    private static extern uint PdhCollectQueryData(IntPtr query);

    [DllImport("pdh.dll", CharSet = CharSet.Unicode)]
    private static extern uint PdhGetFormattedCounterArrayW(IntPtr counter, uint format, ref uint bufferSize,
        out uint itemCount, IntPtr buffer);

    /// <summary>Opening is tried once; the query stays open so each read is a rate over the time since the last.</summary>
    private bool _openTried, _open;
    private IntPtr _query, _counter;

    public double? Read()
    {
        if (!EnsureOpen() || PdhCollectQueryData(_query) != 0) return null;
        uint size = 0;
        if (PdhGetFormattedCounterArrayW(_counter, PdhFmtDouble, ref size, out uint count, IntPtr.Zero) != PdhMoreData || size == 0)
            return null;

        IntPtr buffer = Marshal.AllocHGlobal((int)size);
        try
        {
            if (PdhGetFormattedCounterArrayW(_counter, PdhFmtDouble, ref size, out count, buffer) != 0) return null;
            var perEngine = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
            int stride = Marshal.SizeOf<Item>();
            for (int i = 0; i < count; i++)
            {
                var item = Marshal.PtrToStructure<Item>(buffer + i * stride);
                if (item.Value.CStatus > LastGoodStatus) continue;
                // "pid_1234_luid_0x0_0xD1E5_phys_0_eng_0_engtype_3D": from "luid_" on it names the engine.
                string name = Marshal.PtrToStringUni(item.Name) ?? "";
                int at = name.IndexOf("luid_", StringComparison.OrdinalIgnoreCase);
                string engine = at >= 0 ? name[at..] : name;
                perEngine[engine] = perEngine.GetValueOrDefault(engine) + item.Value.Value;
            }
            // The first read after opening has no rate yet, so no instance carries valid data.
            return perEngine.Count == 0 ? null : Math.Clamp(perEngine.Values.Max(), 0, 100);
        }
        finally { Marshal.FreeHGlobal(buffer); }
    }

    private bool EnsureOpen()
    {
        if (_openTried) return _open;
        _openTried = true;
        _open = PdhOpenQueryW(null, IntPtr.Zero, out _query) == 0
            && PdhAddEnglishCounterW(_query, CounterPath, IntPtr.Zero, out _counter) == 0;
        return _open;
    }
}
