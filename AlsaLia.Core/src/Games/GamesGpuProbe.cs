using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace AlsaLia.Core.Games;

/// <summary>
/// Finds the graphics cards in the PC through Windows' own driver library (WMI),
/// without running the video driver control panel (nvidia-smi, radeonsoftware.exe).
/// </summary>
public static class GamesGpuProbe
{
    /// <summary>Every graphics adapter's name - excluding the "Microsoft Basic Display" placeholder.</summary>
    public static IReadOnlyList<string> GetGpuNames()
    {
        try
        {
            // Only Name is requested, so each result row carries just that one property.
            using var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_VideoController");
            using var collection = searcher.Get();
            return collection
                .Cast<ManagementBaseObject>()
                .Select(o => o["Name"] as string)
                .Select(n => n?.Trim())
                .Where(n => !string.IsNullOrEmpty(n) && !n!.Contains("Microsoft Basic", System.StringComparison.OrdinalIgnoreCase))
                .Select(n => n!)
                .ToList();
        }
        catch
        {
            // Any WMI failure yields an empty list, and DetectVendor then answers Unknown.
            return System.Array.Empty<string>();
        }
    }

    /// <summary>
    /// Which company's game-setting notes to show. Dedicated cards are checked
    /// before built-in graphics, so a gaming card wins over the processor's own.
    /// </summary>
    public static GpuVendor DetectVendor(IEnumerable<string> gpuNames)
    {
        // Blank names are dropped first, so a list of only blanks reports Unknown rather than
        // falling through every check below.
        var names = gpuNames.Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
        if (names.Count == 0) return GpuVendor.Unknown;

        // NVIDIA is checked first because an NVIDIA card is always dedicated, so it wins even next
        // to Intel or AMD built-in graphics.
        if (names.Any(IsNvidia)) return GpuVendor.Nvidia;
        // Only the "Radeon RX" and "Radeon Pro" names count here. Plain "Radeon" also covers AMD
        // built-in graphics, which must not beat an Intel Arc card.
        if (names.Any(n => Has(n, "Radeon RX") || Has(n, "Radeon Pro"))) return GpuVendor.Amd;
        // This matches any name containing "Arc" (case-insensitive), so an Arc card outranks AMD
        // built-in graphics but not a dedicated Radeon.
        if (names.Any(n => Has(n, "Arc"))) return GpuVendor.Intel;
        // This is the fallback for AMD built-in graphics, reached only when no dedicated card
        // matched above.
        if (names.Any(n => Has(n, "AMD") || Has(n, "Radeon"))) return GpuVendor.Amd;
        if (names.Any(n => Has(n, "Intel"))) return GpuVendor.Intel;
        return GpuVendor.Unknown;
    }

    private static bool IsNvidia(string n) =>
        Has(n, "NVIDIA") || Has(n, "GeForce") || Has(n, "RTX") || Has(n, "Quadro");

    private static bool Has(string n, string s) =>
        n.Contains(s, System.StringComparison.OrdinalIgnoreCase);
}
