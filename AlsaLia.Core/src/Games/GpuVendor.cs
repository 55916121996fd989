namespace AlsaLia.Core.Games;

/// <summary>The maker of the PC's graphics card, as far as its name tells.</summary>
public enum GpuVendor
{
    Unknown = 0,
    Nvidia,
    Amd,
    Intel,
}
