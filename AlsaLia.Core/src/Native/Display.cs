/*
 * Reads the primary monitor's display modes through the user32 mode enumeration. One call fetches
 * the active mode, then the mode list is walked by index to find the highest refresh rate offered
 * at the same resolution. Every call reuses a DevMode whose Size field was set first.
 */
using System.Runtime.InteropServices;

namespace AlsaLia.Core.Native;

/// <summary>Display modes of the primary monitor (EnumDisplaySettings).</summary>
internal static class Display
{
    /// <summary>
    /// Mode index that asks for the active mode instead of an entry in the mode list.
    /// </summary>
    private const int CurrentSettings = -1;

    /// <summary>DEVMODEW, display variant.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        /// <summary>
        /// Field order and sizes must match the native structure, because it is passed by reference
        /// and filled in place.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        public ushort SpecVersion, DriverVersion, Size, DriverExtra;
        public uint Fields;
        public int PositionX, PositionY;
        public uint DisplayOrientation, DisplayFixedOutput;
        public short Color, Duplex, YResolution, TTOption, Collate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string FormName;
        public ushort LogPixels;
        public uint BitsPerPel, PelsWidth, PelsHeight, DisplayFlags, DisplayFrequency;
        public uint IcmMethod, IcmIntent, MediaType, DitherType, Reserved1, Reserved2, PanningWidth, PanningHeight;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettingsW(string? deviceName, int modeNum, ref DevMode devMode);

    /// <summary>
    /// The current resolution and refresh rate, and the highest rate the monitor offers at that
    /// resolution; all zero when the current mode cannot be read.
    /// </summary>
    public static (int Width, int Height, int CurrentHz, int MaxHz) GetPrimaryModes()
    {
        var mode = NewMode();
        if (!EnumDisplaySettingsW(null, CurrentSettings, ref mode)) return (0, 0, 0, 0);
        var (width, height, current) = (mode.PelsWidth, mode.PelsHeight, (int)mode.DisplayFrequency);

        // Starting at the current rate keeps MaxHz no lower than CurrentHz; for example, a
        // 2560x1440 mode at 60 Hz with a 144 Hz entry at the same size gives (2560, 1440, 60,
        // 144).
        int max = current;
        var m = NewMode();
        for (int i = 0; EnumDisplaySettingsW(null, i, ref m); i++)
        {
            if (m.PelsWidth == width && m.PelsHeight == height)
                max = Math.Max(max, (int)m.DisplayFrequency);
        }
        return ((int)width, (int)height, current, max);
    }

    private static DevMode NewMode() => new() { Size = (ushort)Marshal.SizeOf<DevMode>() };
}
