/*
 * Loads NVML on first use, resolves its entry points as delegates, opens the first GPU, and then
 * reads that GPU's temperature and memory use on each sample. IsAvailable runs the one-time setup.
 * Read depends on that setup having stored the device handle and the two sensor delegates. If
 * setup fails, every later Read returns two nulls.
 */
using System.Runtime.InteropServices;

namespace AlsaLia.Core.Health;

/// <summary>
/// NVIDIA GPU sensors via NVML — the in-process equivalent of `nvidia-smi`.
/// nvml.dll ships with every driver and is loaded from System32 or the
/// NVSMI folder; it no-ops silently on AMD/Intel systems. Every call is
/// wrapped: sampling must never fail.
/// </summary>
internal sealed class NvmlReader
{
    private const int NvmlSuccess = 0;
    private const int NvmlTemperatureGpu = 0;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int InitFn();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GetCountFn(out uint count);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GetHandleFn(uint index, out nint device);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GetTempFn(nint device, int sensor, out uint temp);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int GetMemFn(nint device, out NvmlMemory memory);

    /// <summary>
    /// The native memory call fills these fields in the order Total, Free, Used, so reordering them
    /// would swap the values read back.
    /// </summary>
    private struct NvmlMemory { public ulong Total, Free, Used; }

    /// <summary>
    /// _initTried lets setup run at most once, even when it fails. _available becomes true only
    /// after every setup step has succeeded.
    /// </summary>
    private bool _initTried, _available;
    private nint _device;
    private GetTempFn? _getTemp;
    private GetMemFn? _getMem;

    public bool IsAvailable { get { EnsureInit(); return _available; } }

    /// <summary>(temperature °C, VRAM-used GB); nulls for what NVML won't give.</summary>
    public (double? tempC, double? vramUsedGb) Read()
    {
        if (!IsAvailable) return (null, null);
        double? temp = null, vram = null;
        try
        {
            // A reading of 0, or of 130 and above, is dropped as implausible, which leaves temp
            // null.
            if (_getTemp!(_device, NvmlTemperatureGpu, out uint t) == NvmlSuccess && t > 0 && t < 130)
                temp = t;
        }
        catch { }
        try
        {
            // A zero Total means the struct was not filled. Used bytes are converted to GiB, so
            // 4294967296 bytes reads as 4.0.
            if (_getMem!(_device, out NvmlMemory m) == NvmlSuccess && m.Total > 0)
                vram = m.Used / (1024.0 * 1024.0 * 1024.0);
        }
        catch { }
        return (temp, vram);
    }

    private void EnsureInit()
    {
        if (_initTried) return;
        // This is set before any work, so a throw or an early return below still counts as the one
        // attempt. The reader then stays unavailable for the life of the object.
        _initTried = true;
        try
        {
            nint lib = nint.Zero;
            string pf = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Candidates are tried in order, and the loop stops at the first file that exists and
            // loads. An empty ProgramFiles path falls back to the default folder.
            foreach (string path in new[]
            {
                Path.Combine(Environment.SystemDirectory, "nvml.dll"),                               // System32 (modern drivers)
                Path.Combine(string.IsNullOrEmpty(pf) ? @"C:\Program Files" : pf,
                             "NVIDIA Corporation", "NVSMI", "nvml.dll")                              // NvSmi (classic)
            })
            {
                if (File.Exists(path) && NativeLibrary.TryLoad(path, out lib)) break;
            }
            if (lib == nint.Zero) return;   // AMD/Intel: no driver library

            var init    = Get<InitFn>(lib, "nvmlInit_v2");
            var count   = Get<GetCountFn>(lib, "nvmlDeviceGetCount_v2");
            var handle  = Get<GetHandleFn>(lib, "nvmlDeviceGetHandleByIndex_v2");
            _getTemp = Get<GetTempFn>(lib, "nvmlDeviceGetTemperature");
            _getMem  = Get<GetMemFn>(lib, "nvmlDeviceGetMemoryInfo");
            // Get returns null for a missing export instead of throwing. The count export is not
            // required; only init, handle and the two sensor calls must resolve.
            if (init == null || handle == null || _getTemp == null || _getMem == null) return;
            if (init() != NvmlSuccess) return;
            // When the count call exists, it must succeed and report at least one device. Without
            // it, setup goes straight to device 0.
            if (count != null && (count(out uint n) != NvmlSuccess || n == 0)) return;
            // Only index 0 is opened, so on a machine with several GPUs, Read reports that first
            // device.
            if (handle(0, out _device) != NvmlSuccess || _device == nint.Zero) return;
            _available = true;
        }
        catch { _available = false; }
    }

    private static T? Get<T>(nint lib, string name) where T : Delegate
    {
        if (!NativeLibrary.TryGetExport(lib, name, out nint addr)) return null;
        return Marshal.GetDelegateForFunctionPointer<T>(addr);
    }
}
